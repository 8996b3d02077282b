// Stands in for the namespace Plugin.Segmented.Enumerations, which the app imports but calls nothing from.
namespace Plugin.Segmented.Enumerations
{
    internal static class NamespaceAnchor
    {
    }
}
