/*
 * Display model for a device that turns raw status, battery and signal numbers into flags, image
 * file names and short labels as they are assigned. Status decodes bit flags into IsOnline and
 * IsWorking, which the DevImage getter then uses for one device type. Power and Signal each set an
 * image and title pair. The class implements no change notification.
 */
using AgriIot.Api.Models;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    public class DeviceBaseModel
    {
        #region 变量
        private int m_power;
        private int m_signal;
        private string m_devImg;
        private int m_status;

        #endregion
        #region 属性  
        /// <summary>
        /// 电量文本
        /// </summary>
        public string PowerTitle { get; set; }
        /// <summary>
        ///电量图片
        /// </summary>
        public string PowerImage { get; set; }
        /// <summary>
        ///信号图片
        /// </summary>
        public string SignalImage { get; set; }
        /// <summary>
        /// 信号文本
        /// </summary>
        public string SignalTitle { get; set; }

        #endregion
        /// <summary>
        /// 设备ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        public int TypeId { get; set; }

        /// <summary>
        /// 设备图片
        /// </summary>
        public string DevImage
        {
            get
            {
                // The first read with no image set stores a name built from TypeId, e.g. TypeId 5
                // gives dt5.png. Because the name is stored, a later TypeId change does not alter
                // it.
                m_devImg = string.IsNullOrEmpty(m_devImg) ? "dt" + TypeId.ToString() + ".png" : m_devImg;
                // Type 28 switches to an off animation unless the device is both online and
                // working, e.g. an offline TypeId 28 returns dt28_off.gif.
                if (TypeId == 28)
                {                    
                    if (IsOnline && IsWorking)
                        return m_devImg;
                    else
                        return "dt" + TypeId.ToString() + "_off.gif";
                }
                else
                {
                    return m_devImg;
                }

            }
            set 
            { 
                m_devImg = value;               
            }
        }
        /// <summary>
        /// 设备状态
        /// </summary>
        public int Status
        {
            get => m_status;
            // Assigning Status is the only way to update IsOnline and IsWorking, since both have
            // private setters.
            set
            {
                m_status = value;
                //是否故障
                bool bFault = (value & 0x01) == 1 ? true : false;
                //是否工作
                bool bWork = (value >> 2 & 0x01) == 1 ? true : false;
                // Bit 0 marks a fault and bit 2 marks working. For example, Status 4 (binary 100)
                // gives online and working, while 5 (binary 101) gives offline but still working.
                IsOnline = !bFault;
                IsWorking = bWork;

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
        /// 通讯地址
        /// </summary>
        public string ComCode { get; set; }
        /// <summary>
        /// 最后通讯时间
        /// </summary>
        public string LastDate { get; set; }
        /// <summary>
        /// 电量
        /// </summary>
        public int Power
        {
            get => m_power; set
            {
                m_power = value;
                // Only 0, 1 and 2 are mapped. Any other value leaves PowerImage and PowerTitle as
                // they were, which is null if they were never set.
                switch (m_power)
                {
                    case 0:
                        this.PowerImage = "BatteryN.png";
                        PowerTitle = "低";
                        break;
                    case 1:
                        this.PowerImage = "BatteryW.png";
                        PowerTitle = "正常";
                        break;
                    case 2:
                        this.PowerImage = "BatteryF.png";
                        PowerTitle = "充足";
                        break;
                }
            }
        }
        /// <summary>
        /// 信号强度
        /// </summary>
        public int Signal
        {
            get => m_signal; set
            {
                m_signal = value;
                // Thresholds are checked in descending order: above -90 is strong, -90 down to
                // -120 inclusive is normal, and below -120 is weak. For example, -95 falls into
                // the middle branch.
                if (m_signal > -90)
                {
                    this.SignalImage = "signalF.png";
                    this.SignalTitle = "强";
                }
                else if (m_signal >= -120)
                {
                    this.SignalImage = "signalW.png";
                    this.SignalTitle = "正常";
                }
                else
                {
                    this.SignalImage = "signalN.png";
                    this.SignalTitle = "弱";
                }
            }
        }
        /// <summary>
        /// 型号
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// 链接地址
        /// </summary>
        public string LinkUrl { get; set; }
        /// <summary>
        /// 设备协议
        /// </summary>
        public string Protocol { get; set; }
        /// <summary>
        /// 上级设备
        /// </summary>
        public string PComCode { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int OrderNo { get; set; }

    }
}
