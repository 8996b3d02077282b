using GalaSoft.MvvmLight.Ioc;
using AgriIot.Models;
using AgriIot.Pages.Common;
using AgriIot.ViewModels;
using Xamarin.Forms;

namespace AgriIot.Pages
{
    public partial class FouPesRoadPage : ContentPage
    {
        public FouPesRoadPage()
        {
            InitializeComponent();
            
        }
        
        private void IbtnBack_Click(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
