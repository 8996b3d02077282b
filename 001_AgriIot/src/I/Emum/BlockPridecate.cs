/*
 * Internal list of program trigger modes: timing, or a humidity, light, temperature or water
 * reading.
 */
namespace AgriIot.Emum
{
    enum DRANOROProgramTriggerMode
    {
        Timing = 0,
        Humidity = 1,
        Illumination = 2,
        Temperature = 3,
        Water = 4,
    }
}
