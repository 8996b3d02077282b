/*
 * Platform service that reads the current culture and sets the app's locale.
 */
using System.Globalization;

namespace AgriIot.PlatServe
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
    }
}
