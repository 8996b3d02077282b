/*
 * Data holder for one camera as returned in lists. VideoInfoPage binds it directly, plays Url when
 * one is present, and then swaps in the server's detail.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 摄像机
    /// </summary>
    public class IotVideo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ComCode { get; set; }

        /// <summary>
        /// 枪机 / 球机
        /// </summary>
        public string DeviceType { get; set; }

        public string Protocol { get; set; }

        public string Url { get; set; }

        public string AppKey { get; set; }

        public string AppSecret { get; set; }

        public string Serial { get; set; }

        public int Channel { get; set; }

        public string LastDate { get; set; }

        public string DevImage { get; set; }
    }
}
