using AgriIot.DataLogic;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestControlPage : ContentPage
    {
        private bool m_disposed = false;
        private int m_deviceId;

        private Dictionary<long,PointDataModel> m_pointTionary = new Dictionary<long, PointDataModel>();
        public TestControlPage(int id)
        {
            InitializeComponent();
            m_deviceId = id;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            PointInit();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_disposed == false)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void Switch_Tapped(object sender, EventArgs e)
        {

        }

        private void LvwPoints_ItemSelected(object sender,SelectedItemChangedEventArgs e)
        {
        }

        private async void PointInit()
        {

        }
    }
}
