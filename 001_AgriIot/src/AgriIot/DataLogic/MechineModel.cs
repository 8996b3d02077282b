/*
 * Plain data for one farm machine, with its position and status. Only Status 1 counts as online;
 * StrStatus and StatusColor derive their text and color from it on each read. No change events are
 * raised, so a bound view does not pick up later updates.
 */
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 农机
    /// </summary>
    public class MechineModel
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// 车牌号
        /// </summary>
        public string PlateNumber { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }

        /// <summary>
        /// 所在位置
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 状态 1 在线
        /// </summary>
        public int Status { get; set; }

        public string StrStatus
        {
            get { return Status == 1 ? "在线" : "离线"; }
        }

        public Color StatusColor
        {
            get { return Status == 1 ? Color.FromHex("#23AC38") : Color.Gray; }
        }
    }
}
