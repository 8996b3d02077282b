/*
 * Pairs a point name with its Identifier string.
 */
namespace AgriIot.Api.Models
{
    public class PointIdentifier
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
    }
}
