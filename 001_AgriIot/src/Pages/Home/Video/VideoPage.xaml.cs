/*
 * Holds one settable text value, Name, as a plain data object.
 */
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Video
{
    public class ShowName
    {
        /// <summary>
        /// Stays null until assigned, and any string is accepted without checks.
        /// </summary>
        public string Name { get; set; }
    }
}
