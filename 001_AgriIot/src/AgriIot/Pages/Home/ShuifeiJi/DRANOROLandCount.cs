using System;
using System.Timers;

namespace AgriIot.Pages.Home.ShuifeiJi
{
    /// <summary>
    /// Holds one device's configured counts of irrigation, dry and over-watered zones, stored
    /// without checks.
    /// </summary>
    public class DRANOROLandCount
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public long DeviceId { get; set; }
        /// <summary>
        /// 喷灌机设定灌溉区数量
        /// </summary>
        public Int32 IrriCount { get; set; }
        /// <summary>
        /// 设定干旱区数量
        /// </summary>
        public Int32 DampLowCount { get; set; }
        /// <summary>
        /// 设定过水地数量
        /// </summary>
        public Int32 DampHighCount { get; set; }
    }
}
