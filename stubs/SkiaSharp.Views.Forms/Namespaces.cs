// Stands in for the namespace SkiaSharp.Views.Forms (SkiaSharp's Forms views), which the app imports but calls nothing from.
namespace SkiaSharp.Views.Forms
{
    internal static class NamespaceAnchor
    {
    }
}
