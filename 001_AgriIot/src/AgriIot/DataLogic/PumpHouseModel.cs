/*
 * Bindable model for a pump house device whose status code drives its online and working flags,
 * background colour and image. The Status setter decodes the bits, chooses the colour and image,
 * then raises PropertyChanged for IsOnline, DevImage and SelBgColor. SelTextColor raises its own
 * event when set.
 */
using System.ComponentModel;

namespace AgriIot.DataLogic
{
    public class PumpHouseModel : INotifyPropertyChanged
    {
        private int m_status;
        private string m_textColor;

        /// <summary>
        /// 设备id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 设备状态
        /// </summary>
        public int Status
        {
            get => m_status;
            set
            {
                m_status = value;
                //是否故障
                bool bFault = (value & 0x01) == 1 ? true : false;
                //是否工作
                bool bWork = (value >> 2 & 0x01) == 1 ? true : false;
                // Uses the same bit layout as DeviceBaseModel: bit 0 is fault and bit 2 is
                // working.
                IsOnline = !bFault;
                IsWorking = bWork;

                // The background depends only on the working flag, so a faulted but working unit
                // (Status 5) still gets the working colour.
                if (IsWorking)
                {
                    SelBgColor = "#90C31F";
                }
                else
                {
                    SelBgColor = "#FFFFFF";
                }
                // The image needs both flags: Status 4 gives shoubu_on.png, while Status 5 or 0
                // gives shoubu_off.png.
                if (IsOnline && IsWorking)
                {
                    DevImage = "shoubu_on.png";
                }
                else
                {
                    DevImage = "shoubu_off.png";
                }

                // Events fire after all the updates, so listeners read the new values. IsWorking
                // gets no event of its own here.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOnline"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DevImage"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelBgColor"));
            }
        }
        /// <summary>
        /// 是否在线
        /// </summary>
        public bool IsOnline { get; private set; }
        /// <summary>
        /// 是否工作
        /// </summary>
        public bool IsWorking { get; private set; }
        /// <summary>
        /// 灌溉面积
        /// </summary>
        public float Area { get; set; }
        /// <summary>
        /// 设备分组
        /// </summary>
        public string GroupPath { get; set; }
        /// <summary>
        /// 设备协议
        /// </summary>
        public string Protocol { get; set; }
        /// <summary>
        /// 文本颜色
        /// </summary>
        public string SelTextColor { get=>m_textColor; 
            set {
                m_textColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelTextColor"));
            } }
        /// <summary>
        /// 背景颜色
        /// </summary>
        public string SelBgColor { get; set; }
        /// <summary>
        /// 设备image
        /// </summary>
        public string DevImage { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
