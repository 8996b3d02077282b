/*
 * Holds four integer values, frePoint1 to frePoint4, with no logic.
 */
namespace AgriIot.DataLogic
{
    public class IotFrePoints
    {
        public int frePoint1 { get; set; }
        public int frePoint2 { get; set; }
        public int frePoint3 { get; set; }
        public int frePoint4 { get; set; }

    }
}
