/*
 * Holds an array of IotLandConverRegion entries under landData.
 */
namespace AgriIot.Api.Models
{
    public class IotLandConverData
    {
        public IotLandConverRegion[] landData { get; set; }
    }
}
