// Stands in for Plugin.Permissions.PermissionsImplementation: on the stand-in phone every permission is granted,
// so the results the activity passes on need no handling.
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public class PermissionsImplementation : IPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, object grantResults)
        {
        }
    }
}
