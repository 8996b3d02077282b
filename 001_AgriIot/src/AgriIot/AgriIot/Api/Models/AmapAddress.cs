/*
 * Holds the address parts of a reverse-geocoding reply as settable strings, with the street number
 * kept as a nested LocatonStreet object.
 */
namespace AgriIot.Api.Models
{
    public class AmapAddress
    {
        public string City { get; set; }
        public string Province { get; set; }
        public string Adcode { get; set; }
        public string District { get; set; }
        public string Towncode { get; set; }
        public LocatonStreet StreetNumber { get; set; }
        public string Country { get; set; }
        public string Township { get; set; }
    }
}
