namespace AgriIot.Api.Models
{
    /// <summary>
    /// 当前登录用户
    /// </summary>
    public class User
    {
        public int Id { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 用户级别(见 UserLevelCodeEnum)
        /// </summary>
        public int Level { get; set; }

        public string NickName { get; set; }
        public string RealName { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Wechat { get; set; }

        /// <summary>
        /// 个性签名
        /// </summary>
        public string Sign { get; set; }

        /// <summary>
        /// 头像地址
        /// </summary>
        public string HeadPath { get; set; }
    }
}
