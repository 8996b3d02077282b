/*
 * Request body for editing a profile. It carries the same editable fields as User, without Id,
 * Account or Level.
 */
namespace AgriIot.Api.Models
{
    /// <summary>
    /// 修改用户信息
    /// </summary>
    public class UserInput
    {
        public string NickName { get; set; }
        public string RealName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Wechat { get; set; }
        public string Sign { get; set; }
        public string HeadPath { get; set; }
    }
}
