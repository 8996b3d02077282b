/*
 * Two reverse-geocoding reply shapes: AmapLocationResult carries full address parts through
 * AmapLocationModel and an integer Status, while GaodeMapLocationResult keeps a string Status and
 * only the formatted address through RegeocodeModel.
 */
namespace AgriIot.Api.Models
{
    public class AmapLocationModel
    {
        public AmapAddress AddressComponent { get; set; }
        public string Formatted_address { get; set; }
    }

    public class AmapLocationResult<T>
    {
        public int Status { get; set; }
        public AmapLocationModel Regeocode { get; set; }
        public string Info { get; set; }
        public string Infocode { get; set; }
    }

    public class GaodeMapLocationResult<T>
    {
        public string Status { get; set; }
        public string Info { get; set; }
        public string Infocode { get; set; }
        public RegeocodeModel Regeocode { get; set; }
    }
    public class RegeocodeModel
    {
        public string Formatted_address { get; set; }
    }
}
