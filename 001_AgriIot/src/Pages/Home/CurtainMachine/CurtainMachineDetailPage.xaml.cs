/*
 * Code-behind for a detail page that shows its navigation bar and highlights the tapped chip in
 * mystack green while turning the rest white.
 */
using System;

using Xamarin.Forms;

namespace AgriIot.Pages.Home.CurtainMachine
{
    public partial class CurtainMachineDetailPage : ContentPage
    {
        public CurtainMachineDetailPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, true);
        }


             void OnChipClicked(object sender, EventArgs e)
        {
            ImageButton chip = sender as ImageButton;
            // This assumes every child of mystack is an ImageButton; any other child casts to null
            // and throws when its colour is set.
            foreach (var child in mystack.Children)
                (child as ImageButton).BackgroundColor = Color.White;
            // This is set after the reset loop, so the tapped chip ends up as the only green one.
            chip.BackgroundColor = Color.FromHex("#FF56C428");
        }
    }
}
