/*
 * System settings: a name, a logo URI, and integer IfpDelay and IfpAdvance values.
 */
namespace AgriIot.Api.Models
{
    public class SystemConfig
    {
        public string Name { get; set; }
        public string LogoUri { get; set; }
        public int IfpDelay { get; set; }
        public int IfpAdvance { get; set; }
    }
}
