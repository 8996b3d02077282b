/*
 * Xamarin.Forms page that creates its own view model from itself and forwards clicks on the text
 * control to that view model's TextClick.
 */
using AgriIot.Models;
using GalaSoft.MvvmLight.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangKZPage : ContentPage
    {
        public BengFangKZPage()
        {
            InitializeComponent();
            BindingContext = new BengFangKZPageVM(this);
        }

        /// <summary>
        /// The cast assumes BindingContext is still a BengFangKZPageVM; any other context throws
        /// InvalidCastException.
        /// </summary>
        private void text_Click(object sender, System.EventArgs e)
        {
            ((BengFangKZPageVM)BindingContext).TextClick(sender,e);
        }
    }
}
