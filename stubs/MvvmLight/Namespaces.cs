// Stands in for the namespaces GalaSoft.MvvmLight.Ioc and GalaSoft.MvvmLight.Messaging (SimpleIoc, Messenger),
// which the app imports but calls nothing from.
namespace GalaSoft.MvvmLight.Ioc
{
    internal static class NamespaceAnchor
    {
    }
}

namespace GalaSoft.MvvmLight.Messaging
{
    internal static class NamespaceAnchor
    {
    }
}
