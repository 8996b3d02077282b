// Stands in for Plugin.Permissions.Abstractions.IPermissions, the interface of the plugin's implementation;
// the app only imports this namespace, it calls none of its members.
namespace Plugin.Permissions.Abstractions
{
    public interface IPermissions
    {
    }
}
