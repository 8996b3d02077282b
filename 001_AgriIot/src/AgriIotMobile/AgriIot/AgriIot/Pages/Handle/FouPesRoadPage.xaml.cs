/*
 * Code-behind for a page whose only behaviour is returning to the previous page when the back
 * control is clicked.
 */
using GalaSoft.MvvmLight.Ioc;
using System;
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
        
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the handler returns before the pop animation finishes.
            Navigation.PopAsync();
        }
    }
}
