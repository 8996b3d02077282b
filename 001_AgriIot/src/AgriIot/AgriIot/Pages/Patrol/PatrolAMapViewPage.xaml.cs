/*
 * Shows a list of land plots as regions on a map. The constructor keeps the list, and each time
 * the page appears it turns every plot into a map item, lays out the map and draws those regions.
 * The back button pops the page from the navigation stack.
 */
using System;
using System.Collections.Generic;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolAMapViewPage : ContentPage
    {
        List<Api.Models.IotLandDetail> m_currentLands;

        public PatrolAMapViewPage(List<Api.Models.IotLandDetail> iotLands)
        {
            InitializeComponent();
            m_currentLands = iotLands;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This list is rebuilt on each appearance, so coming back to the page redraws the map
            // from the stored plots.
            var lands = new List<CustomAMapLandItem>();
            foreach (var landItem in m_currentLands)
            {
                // Only the name and region of each plot reach the map.
                lands.Add(new CustomAMapLandItem() {Name = landItem.Name, Region = landItem.Region});
            }
            
            //地图
            mapView.MainMapLayout(true);
            mapView.MapViewDrawRegions(lands);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
