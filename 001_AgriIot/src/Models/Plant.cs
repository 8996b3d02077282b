/*
 * Plain data holder for a planting record; its fields have no validation or derived values.
 */
namespace AgriIot.Api.Models
{
    public class Plant
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CropId { get; set; }
        public string ModelId { get; set; }
        public string Model { get; set; }
        public string Variety { get; set; }
        /// <summary>
        /// PredictYield is a string while Area is a float; nothing here converts between them.
        /// </summary>
        public string PredictYield { get; set; }
        public float Area { get; set; }
        public string PlantDate { get; set; }
        public int BearPeriod { get; set; }
        public int Status { get; set; }
    }
}
