/*
 * Holds one shared, mutable record of settings for an LED display device: identity, location,
 * installer contact, power and offline-alarm options, and display parameters such as regions,
 * screens, switch time, font color and brightness. Callers reach it only through GetInstance, so
 * every reader and writer works on the same object.
 */
namespace AgriIot.Pages.System.LED
{
    public class LEDSetting
    {
        #region 高级设置

        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public string Model { get; set; }
        public string Producer { get; set; }
        public int Lng { get; set; }
        public int Lat { get; set; }
        public string Address { get; set; }
        public string Indtaller { get; set; }
        public string InstallTime { get; set; }
        public string Principal { get; set; }
        public string Phone { get; set; }
        public int SupplyType { get; set; }
        public bool OffAlm { get; set; }
        public int OffAlmLmt { get; set; }
        public string AcqTime { get; set; }
        public string Protocol { get; set; }
        public int RegionCount { get; set; }
        public int ScreenCount { get; set; }
        public int SwitchTime { get; set; }
        public int FontColor { get; set; }
        public bool ShowName { get; set; }
        public int Brightness { get; set; }
        public string Group { get; set; }
        public string Image { get; set; }
        public string Description { get; set; }
        public string CreateTime { get; set; }

        #endregion
        #region 单例

        /// <summary>
        /// Being private, this stops outside code from creating a second copy.
        /// </summary>
        private LEDSetting()
        {

        }

        /// <summary>
        /// Built once when the type initializes; readonly fixes the reference, but its properties
        /// stay writable.
        /// </summary>
        private readonly static LEDSetting s_instance = new LEDSetting();

        public static LEDSetting GetInstance()
        {
            return s_instance;
        }

        #endregion
    }
}
