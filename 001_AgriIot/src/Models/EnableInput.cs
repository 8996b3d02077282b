/*
 * Request body holding one Enabled flag.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 启用/停用
    /// </summary>
    public class EnableInput
    {
        public bool Enabled { get; set; }
    }
}
