/*
 * Holds the view state for one greenhouse device page: a list of point data models, nine
 * individually named point data models and four image path strings. Only the four image strings
 * raise PropertyChanged when set. A bound view therefore refreshes when an image changes, but not
 * when the list or a point model property is reassigned.
 */
using AgriIot.DataLogic;
using System.Collections.Generic;

namespace AgriIot.Pages.Home.Device
{
    public class WenshiDapeng1Model: global::System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These are plain auto-properties with no notification, so assigning a new object after
        /// binding raises no PropertyChanged.
        /// </summary>
        public List<PointDataModel> NormalModel { get; set; }
        public PointDataModel OneFengjiZzControlModel { get; set; }
        public PointDataModel OneFengjiFzControlModel { get; set; }
        public PointDataModel TwoFengjiZzControlModel { get; set; }
        public PointDataModel TwoFengjiFzControlModel { get; set; }
        public PointDataModel OneFengjiWaifanZzControlModel { get; set; }
        public PointDataModel OneFengjiWaifanFzControlModel { get; set; }
        public PointDataModel TwoFengjiWaifanZzControlModel { get; set; }
        public PointDataModel TwoFengjiWaifanFzControlModel { get; set; }
        public PointDataModel AutoHandleControl { get; set; }
        private string m_onefjImg;
        public string OneFengjiImg
        {
            get { return m_onefjImg; }
            set
            {
                m_onefjImg = value;
                // Raises the event on every set, even when the value is unchanged. The string must
                // match the property name exactly, or bindings will not update.
                PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs("OneFengjiImg"));
            }
        }
        private string m_twofjImg;
        public string TwoFengjiImg
        {
            get { return m_twofjImg; }
            set
            {
                m_twofjImg = value;
                PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs("TwoFengjiImg"));
            }
        }
        private string m_threefjImg;
        public string ThreeFengjiImg
        {
            get { return m_threefjImg; }
            set
            {
                m_threefjImg = value;
                PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs("ThreeFengjiImg"));
            }
        }
        private string m_fourfjImg;
        public string FourFengjiImg
        {
            get { return m_fourfjImg; }
            set
            {
                m_fourfjImg = value;
                PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs("FourFengjiImg"));
            }
        }

        /// <summary>
        /// Only the four image setters fire this event. The null-conditional invoke skips it when
        /// no handler is subscribed.
        /// </summary>
        public   event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
