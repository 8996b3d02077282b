/*
 * Bit flags for a land plot's state: low humidity, high humidity and irrigating.
 */
namespace AgriIot.Common
{
    public enum IotLandStatus
    {
        /// <summary>
        /// Normal takes the value 0, meaning no flag is set.
        /// </summary>
        Normal,
        LowHumi = 0x01,
        HighHumi = 0x02,
        Irrigating = 0x04
    }
}
