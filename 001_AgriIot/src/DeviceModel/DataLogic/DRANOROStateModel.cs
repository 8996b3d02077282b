/*
 * Pairs a device type with a background color string that records its state.
 */
using AgriIot.Api.Models;
using System.ComponentModel;

namespace AgriIot.DataLogic
{
    public class DRANORODeviceTypeState : INotifyPropertyChanged
    {
        public DeviceType DeviceType { set; get; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// 背景颜色，记录状态
        /// </summary>
        private string bgColor;
        /// <summary>
        /// Only this property raises PropertyChanged; a new DeviceType is not announced to bound
        /// views.
        /// </summary>
        public string BgkColor
        {
            set {
                bgColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BgkColor"));
            }
            get
            {
                return bgColor;
            }
        }
    }
}
