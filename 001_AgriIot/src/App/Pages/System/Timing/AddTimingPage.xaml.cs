/*
 * Page code that loads its compiled XAML layout when constructed, and whose click handler closes
 * the topmost modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Views;
using AgriIot.Pages;

namespace AgriIot.Pages.System.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTimingPage : ContentPage
    {
        public AddTimingPage()
        {
            InitializeComponent();
        }
        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The pop task is not awaited, so the handler returns before the modal page finishes
            // closing.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
        

    }
}
