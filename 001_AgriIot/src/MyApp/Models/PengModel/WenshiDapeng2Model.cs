/*
 * Groups the point models of one greenhouse page: a list of ordinary points, named control points,
 * and three image paths. The image paths raise PropertyChanged when set, so the view can refresh
 * them.
 */
using AgriIot.DataLogic;
using System.Collections.Generic;

namespace AgriIot.Pages.Home.Device
{
    public class WenshiDapeng2Model: global::System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The point properties are plain auto-properties that raise no change notification, so a
        /// bound view sees a replaced point only if it rebinds. Only the three image properties
        /// notify.
        /// </summary>
        public List<PointDataModel> NormalModel { get; set; }
        public PointDataModel OneMianBeiZzControlModel { get; set; }
        public PointDataModel OneMianBeiFzControlModel { get; set; }
        public PointDataModel TwoMianBeiZzControlModel { get; set; }
        public PointDataModel TwoMianBeiFzControlModel { get; set; }
        public PointDataModel ThreeMianBeiZzControlModel { get; set; }
        public PointDataModel ThreeMianBeiFzControlModel { get; set; }
        public PointDataModel BuguangHandleControl { get; set; }
        public PointDataModel XunzhengHandleControl { get; set; }
        private string m_oneMianBeiImg;
        public string OneMianBeiImg
        {
            get { return m_oneMianBeiImg; }
            set
            {
                m_oneMianBeiImg = value;
                // The property name is passed as a literal and must match the property exactly, or
                // bindings to it will not update.
                PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs("OneMianBeiImg"));
            }
        }
        private string m_twoMianBeiImg;
        public string TwoMianBeiImg
        {
            get { return m_twoMianBeiImg; }
            set
            {
                m_twoMianBeiImg = value;
                PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs("TwoMianBeiImg"));
            }
        }
        private string m_threeMianBeiImg;
        public string ThreeMianBeiImg
        {
            get { return m_threeMianBeiImg; }
            set
            {
                m_threeMianBeiImg = value;
                PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs("ThreeMianBeiImg"));
            }
        }

        public   event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
