/*
 * Street number part of an address, holding only Location as a string.
 */
namespace AgriIot.Api.Models
{
    public class LocatonStreet
    {
        public string Location { get; set; }
    }
}
