// Stands in for the namespace of Plugin.Badge.Droid (the plugin's Android tab renderer), which the Android head
// imports but calls nothing from; the badge values stay on the pages through TabBadge.
namespace Plugin.Badge.Droid
{
    internal static class NamespaceAnchor
    {
    }
}
