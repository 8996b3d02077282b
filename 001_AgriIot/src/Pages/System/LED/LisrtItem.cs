/*
 * Holds display data for one LED list item: read-only text properties format switch time and
 * brightness, and the Status setter keeps the online flag in step.
 */
using Plugin.Segmented.Enumerations;

namespace AgriIot.Pages.System.LED
{
    public class LEDLisrtItemModel
    {
        public bool ShowTime { get; set; }
        public int RegionCount { get; set; }
        private bool m_isVisible;

        public bool IsVisible
        {
            get { return m_isVisible; }
            set { m_isVisible = value; }
        }
        public bool ShowName { get; set; }
        public int Brightness { get; set; }
        private int m_switchTime;

        public int SwitchTime
        {
            get { return m_switchTime; }
            set { m_switchTime = value; }
        }

        public string Duration
        {
            // Appends a minutes unit, so SwitchTime 5 reads "5 分钟".
            get { return SwitchTime.ToString()+" 分钟"; }
        }
        public string Bright
        {
            // Prefixes the brightness label, so Brightness 80 reads "亮度 80".
            get { return "亮度 " + Brightness.ToString(); }
        }
        public int Id { get; set; }
        public string ComCode { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Only the Status setter changes this, so it stays false until Status is first assigned.
        /// </summary>
        public bool IsOnline { get; private set; }

        public string LastDate { get; set; }
        public int PointId { get; set; }
        public string DevImage { get; set; }

        public string IsState { get; set; }
        private int m_status;

        public int Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                // Status 0 means online; any other value, such as 1 or -1, sets IsOnline to false.
                IsOnline = value == 0 ? true : false;
            }
        }
        public int ShowModel { get; set; }
        public string Model { get; set; }
    }
}
