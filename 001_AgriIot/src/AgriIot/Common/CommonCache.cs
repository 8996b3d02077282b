/*
 * Keeps process-wide state in one eagerly created instance. The login flag lives in device
 * preferences through IUserPreferences, so it outlasts the process; advanced mode and the current
 * latitude and longitude are plain properties held only in memory.
 */
using AgriIot.PlatServe;
using Xamarin.Forms;

namespace AgriIot.Common
{
    /// <summary>
    /// 运行期间的公共缓存(登录状态、高级模式、当前位置)
    /// </summary>
    public sealed class CommonCache
    {
        private static readonly CommonCache m_instance = new CommonCache();

        private CommonCache()
        {
        }

        public static CommonCache GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// 是否已登录(退出登录或登录超时置 false)；保存在本机，记住密码时下次启动据此自动登录
        /// </summary>
        public bool Islogin
        {
            // Each get and each set resolves the service again and uses the "islogin" key; nothing
            // is cached in this class.
            get => DependencyService.Get<IUserPreferences>().GetBoolean("islogin");
            set => DependencyService.Get<IUserPreferences>().SetBoolean("islogin", value);
        }

        /// <summary>
        /// 高级模式
        /// </summary>
        public bool IsAdvancedMode { get; set; }

        /// <summary>
        /// 当前位置
        /// </summary>
        public double Lat { get; set; }

        public double Lng { get; set; }
    }
}
