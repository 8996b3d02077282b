/*
 * Code-behind for the help centre page, which only loads its XAML layout and pops itself off the
 * navigation stack when back is clicked.
 */
using System;
using GalaSoft.MvvmLight.Ioc;
using AgriIot.Pages.Home;
using AgriIot.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpCenterPage : ContentPage
    {
        public HelpCenterPage()
        {
            InitializeComponent();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
