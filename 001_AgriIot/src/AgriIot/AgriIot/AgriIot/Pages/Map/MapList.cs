/*
 * Holds a map point's coordinates, address and a numbered label derived from its count.
 */
namespace AgriIot.Pages.Map
{
    public class Maplist
    {
        private int m_count = 1;
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string Address { get; set; }
        /// <summary>
        /// Setting Count to 3 makes CountString "坐标 3"; until Count is set, CountString stays null.
        /// </summary>
        public int Count { get => m_count; set { m_count = value; CountString = "坐标 " + m_count.ToString(); } }

        public string CountString { get; set; }
    }
}
