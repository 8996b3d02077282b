/*
 * Checks a runtime permission through Plugin.Permissions and, if it is not yet granted, asks the
 * user. The camera and storage helpers both go through the generic CheckPermission.
 */
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace AgriIot.Utils
{
    /// <summary>
    /// 运行时权限检查:未授权时向用户申请
    /// </summary>
    public static class LocalPermission
    {
        /// <summary>
        /// 相机权限
        /// </summary>
        public static Task<bool> CheckPermissionCammer()
        {
            return CheckPermission<CameraPermission>();
        }

        /// <summary>
        /// 读取相册(存储)权限
        /// </summary>
        public static Task<bool> CheckPermissionImg()
        {
            return CheckPermission<StoragePermission>();
        }

        private static async Task<bool> CheckPermission<T>() where T : BasePermission, new()
        {
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<T>();
            if (status != PermissionStatus.Granted)
            {
                // The prompt is shown only when the current status is not Granted. Its answer
                // decides the return value, so a denial gives false.
                status = await CrossPermissions.Current.RequestPermissionAsync<T>();
            }
            return status == PermissionStatus.Granted;
        }
    }
}
