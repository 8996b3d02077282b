/*
 * Data holder for one alarm contact; TriggerInput sends an array of these.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 报警联系人
    /// </summary>
    public class IotLiaisons
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }
    }
}
