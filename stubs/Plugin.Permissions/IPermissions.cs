// Stands in for Plugin.Permissions.Abstractions: the interface of the plugin's implementation and the status of a permission.
using System.Threading.Tasks;
using Plugin.Permissions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }
}
