// Stands in for Plugin.Permissions.PermissionsImplementation: on the stand-in phone every permission is granted,
// so a check or request answers Granted and the results the activity passes on need no handling.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
