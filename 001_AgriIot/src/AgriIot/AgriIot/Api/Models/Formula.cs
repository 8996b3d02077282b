/*
 * Formula holding EC and pH values as doubles, plus integer StirTime and Bucket.
 */
namespace AgriIot.Api.Models
{
    public class Formula
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double EcValue { get; set; }
        public double PhValue { get; set; }
        public int StirTime { get; set; }
        public int Bucket { get; set; }
    }
}
