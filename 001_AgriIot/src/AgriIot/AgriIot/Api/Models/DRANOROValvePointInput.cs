/*
 * Input carrying a valve point name and its float flow.
 */
namespace AgriIot.Api.Models
{
    public class DRANOROValvePointInput
    {
        public string Name { get; set; }
        public float Flow { get; set; }
    }
}
