// Stands in for Plugin.Permissions: CrossPermissions (the phone's permissions) and the permissions the app asks for.
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current => PermissionsImplementation.Current;
    }

    public abstract class BasePermission
    {
    }

    public class CameraPermission : BasePermission
    {
    }

    public class StoragePermission : BasePermission
    {
    }
}
