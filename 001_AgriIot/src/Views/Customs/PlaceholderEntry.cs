using Xamarin.Forms;

namespace AgriIot.Views
{
    /// <summary>
    ///     带placeholder 的text
    /// </summary>
    public sealed class PlaceholderEntry : Entry
    {
    }
}
