/*
 * Backs a Xamarin.Forms page whose layout is compiled from XAML; it only builds that layout.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManyHisDataPage : ContentPage
    {
        public ManyHisDataPage()
        {
            // Creates the controls declared in the page's XAML; without this call the page shows
            // nothing.
            InitializeComponent();
        }
    }
}
