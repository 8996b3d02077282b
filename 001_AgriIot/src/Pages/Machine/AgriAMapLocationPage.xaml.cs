/*
 * Shows a list of machines on a map. The constructor keeps the list it is given, and each time the
 * page appears that list is turned into map items and pushed to the map view. The back button pops
 * the page.
 */
using AgriIot.DataLogic;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Machine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgriAMapLocationPage : ContentPage
    {
        List<MechineModel> m_allMechines;
        public AgriAMapLocationPage(List<MechineModel> models)
        {
            InitializeComponent();
            m_allMechines = models;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // These items are rebuilt on every appearance, so later changes to the kept list show
            // up the next time. Each machine's plate number becomes the item code.
            List<MapItem> mapDatas = new List<MapItem>();
            foreach (var one in m_allMechines)
            {
                mapDatas.Add(new MapItem() { id = one.Id, code = one.PlateNumber, name = one.Name, lat = one.Lat, lng = one.Lng, image = "mechine_default" });
            }
            mapView.MainMapLayout(true);
            mapView.MapDeviceUpdate(mapDatas);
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
