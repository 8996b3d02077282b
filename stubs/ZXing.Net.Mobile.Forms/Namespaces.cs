// Stands in for the namespace ZXing.Net.Mobile.Forms (the plugin's Forms views), which the app imports but calls nothing from.
namespace ZXing.Net.Mobile.Forms
{
    internal static class NamespaceAnchor
    {
    }
}
