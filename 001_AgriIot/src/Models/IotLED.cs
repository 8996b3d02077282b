/*
 * Data holder for an LED screen device, covering its location, status, display options and title
 * colour. Setting FontColor also fills FontColorString with a colour name for codes 1 to 7, so one
 * assignment sets both the code and its text. All other properties are plain, with no checks or
 * derived values.
 */
namespace AgriIot.Api.Models
{
    public class IotLED
    {
        public int Id { get; set; }

        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }

        public string ComCode { get; set; }

        /// <summary>
        /// 设备类型标识
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Lng and Lat are plain doubles with no range checks here.
        /// </summary>
        public double Lng { get; set; }

        public double Lat { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 屏幕状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 开关机时长(小时)
        /// </summary>
        public int SwitchTime { get; set; }

        /// <summary>
        /// 上次更新时间
        /// </summary>
        public string AcqTime { get; set; }
        /// <summary>
        /// 协议
        /// </summary>
        public string Protocol { get; set; }

        /// <summary>
        /// 区域
        /// </summary>
        public int RegionCount { get; set; }

        /// <summary>
        /// 设备屏幕
        /// </summary>
        public int ScreenCount { get; set; }

        /// <summary>
        /// 农场标题颜色
        /// </summary>
        public int NameColor { get; set; }

        /// <summary>
        /// 标题字体色变
        /// </summary>
        private int m_fontColor;

        /// <summary>
        /// 标题字体色变
        /// </summary>
        public int FontColor
        {
            get { return m_fontColor; }
            // FontColorString also has its own public setter, so whichever of the two is assigned
            // last decides its text.
            set
            {
                // The code is stored before the switch, so the getter returns it even when no name
                // matches.
                m_fontColor = value;
                // Maps each code to its name; for example, FontColor = 4 gives FontColorString 蓝色.
                switch (m_fontColor)
                {
                    case 1:
                        FontColorString = "红色";
                        break;
                    case 2:
                        FontColorString = "绿色";
                        break;
                    case 3:
                        FontColorString = "黄色";
                        break;
                    case 4:
                        FontColorString = "蓝色";
                        break;
                    case 5:
                        FontColorString = "紫色";
                        break;
                    case 6:
                        FontColorString = "青色";
                        break;
                    case 7:
                        FontColorString = "白色";
                        break;
                    // Codes outside 1 to 7, including 0, leave FontColorString as it was, which is
                    // null if never set. Setting 3 and then 9 makes the getter return 9 while the
                    // text stays 黄色.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 显示标题
        /// </summary>
        public bool ShowName { get; set; }

        /// <summary>
        /// 显示时间
        /// </summary>
        public bool ShowTime { get; set; }

        /// <summary>
        /// 显示位置
        /// </summary>
        public int ShowModel { get; set; }

        public int Brightness { get; set; }

        public string Image { get; set; }

        public string CreateTime { get; set; }

        /// <summary>
        /// 标题字体色变
        /// </summary>
        public string FontColorString { get; set; }
    }
}
