/*
 * Models for map video devices, device messages, monitoring stations, devices with their control
 * points, and pest trap images with recognition counts. These are plain property bags with no
 * logic, except that Messagees.Content starts as an empty string rather than null. Two pest image
 * shapes exist: PestImage carries image URLs with a PestResult, while PestImage1 carries a URL
 * with a numeric photoTime and a Time string. CQResultArray wraps arrays under lower-case code,
 * msg and data, so it matches replies whose fields use those names.
 */
using Xamarin.Forms;

namespace AgriIot.Api.Models
{
    public class IotMapVideo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public double Lng { get; set; }
        public double Lat { get; set; }
        public string DeviceType { get; set; }
        public string Protocol { get; set; }
        public string Url { get; set; }
        public string AppKey { get; set; }
        public string AppSecret { get; set; }
        public string Serial { get; set; }
        public int Channel { get; set; }
    }

    public class Messagees
    {
        public string Name { get; set; }
        string m_content = string.Empty;
        /// <summary>
        /// Backed by a field that starts empty, so Content is never null until null is assigned.
        /// </summary>
        public string Content { get => m_content; set => m_content = value; }
        public int Status { get; set; }
        public int DeviceId { get; set; }
        public string CreateTime { get; set; }
        public string Color { get; set; }
    }

    /// <summary>
    /// 四情监测站
    /// </summary>
    public class MonitorStation
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class MonitorStationVideo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public string Url { get; set; }
        public string DeviceType { get; set; }
    }

    public class IotPointDevice
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string ComCode { get; set; }
        public string PComCode { get; set; }
        public string DeviceTYpe { get; set; }
        public int TypeId { get; set; }
        public int Status { get; set; }
        public string LastTime { get; set; }
        public int Power { get; set; }
        public int Signal { get; set; }
        /// <summary>
        /// Each device can carry the control points attached to it.
        /// </summary>
        public IotPoint[] Points { get; set; }  //设备关联的控制点
    }
    public class PestImage
    {
        public string Imei { get; set; }
        public string Image { get; set; }
        public string ResultImage { get; set; }
        public string DataTime { get; set; }
        public PestResult Result { get; set; }
    }

    public class PestResult
    {
        /// <summary>
        /// kind and total are whole-image counts, and the three other fields hold per-species
        /// counts; their names are used as they stand.
        /// </summary>
        public int kind { get; set; }
        public int total { get; set; }
        public int xiechun { get; set; }
        public int tanglang { get; set; }
        public int huangchong { get; set; }
    }
    public class CQResultArray<T>
    {
        public int code { get; set; }
        public string msg { get; set; }
        public T[] data { get; set; }
    }
    public class PestImage1
    {
        public string imei { get; set; }
        public string picUrl { get; set; }
        /// <summary>
        /// The photo time is held as a number, while Time holds a text form filled separately.
        /// </summary>
        public long photoTime { get; set; }
        public string upDown { get; set; }
        public string Time { get; set; }
    }
}
