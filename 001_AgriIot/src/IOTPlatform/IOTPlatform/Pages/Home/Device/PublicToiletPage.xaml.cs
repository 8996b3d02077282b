/*
 * Shows a device's detail page: the constructor puts the device name in the title, binds a view
 * model built from the device id and hides the busy indicator. Tapping a data point row opens its
 * history page, and the back button leaves the page once.
 */
using AgriIot.DataLogic;
using AgriIot.Pages.Home;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PublicToiletPage : ContentPage
    {
        /// <summary>
		/// 释放标志
		/// </summary>
        private bool m_disposed;

        /// <summary>
        /// 设备ID
        /// </summary>
        private readonly int m_deviceId;

        /// <summary>
        /// 设备名称
        /// </summary>
        private readonly string m_deviceName;

        public PublicToiletPage(DeviceBaseModel model)
        {
            InitializeComponent();

            m_deviceName = model.Name;
            lblTitle.Text = m_deviceName;
            m_deviceId = model.Id;
            BindingContext = new PublicToileViewModel(m_deviceId);
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void Alarms_Tapped(object sender, EventArgs e)
        {
        }



        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag lets only the first back tap pop the page, so fast repeat taps can't
                // pop the page beneath as well.
                if (m_disposed == false)
                {
                    // The pop is not awaited, so the flag is set at once, before the animation
                    // ends.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Only a Grid whose binding context is a point row opens history; other senders and
            // contexts are ignored.
            var view = sender as Grid;
            if (view != null)
            {
                var model = view.BindingContext as PointDataModel;
                if (model != null)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }
    }
}
