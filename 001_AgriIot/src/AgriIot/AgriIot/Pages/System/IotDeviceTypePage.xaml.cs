/*
 * Loads the list of IoT device types from the API and opens the devices page for the type the user
 * taps. OnAppearing runs RequestDeviceType once, guarded by m_dataLoad; the request fills
 * m_dataModels and binds it to lvwDevices. The back button pops the page at most once, using
 * m_disposed under a lock.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Home;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IotDeviceTypePage : ContentPage
	{
        /// <summary>
        /// Set once the back navigation has been requested, so repeated taps pop only one page.
        /// </summary>
        bool m_disposed = false;
        /// <summary>
        /// A running counter for DeviceNumber that is never reset, so three types loaded get the
        /// numbers 0, 1 and 2.
        /// </summary>
        int Number = 0;
        int m_dataLoad = 0;
        List<DeviceTypeModel> m_dataModels = new List<DeviceTypeModel>();
        List<DevGroup> m_root = new List<DevGroup>();
        string m_groupsPath = null;
		public IotDeviceTypePage ()
		{
			InitializeComponent ();
		}

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Stays 0 until the first load has finished, so later appearances skip the fetch.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceType();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        async Task RequestDeviceType()
        {
            try
            {
                m_dataModels.Clear();

                ArrayResult<IotDeviceType> arrayResult = await ApiClient.GetInstance().GetDeviceTypeAsync();

                // The busy indicator is hidden as soon as the call returns, whatever its status.
                indicator.IsRunning = false;
                indicator.IsVisible = false;

                // Only a zero status rebinds the list, and a null result binds an empty list.
                if (arrayResult.Status == 0)
                {
                    if (arrayResult.Result != null)
                    {
                        foreach (IotDeviceType deviceType in arrayResult.Result)
                        {
                            m_dataModels.Add(new DeviceTypeModel
                            {
                                Id = deviceType.Id,
                                Name = deviceType.Name,
                                DevImage = deviceType.Image,
                                DeviceType = deviceType.Description,
                                DeviceNumber = Number++
                            });
                        }
                    }

                    // Setting null first makes the ListView rebind, because the same list instance
                    // is assigned again.
                    lvwDevices.ItemsSource = null;
                    lvwDevices.ItemsSource = m_dataModels;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by the API call itself, ends in this short
                // network alert.
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();

                    m_disposed = true;
                }
            }
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DeviceTypeModel device = (e.SelectedItem as DeviceTypeModel);

            if (device != null)
            {
                Navigation.PushAsync(new DevicesPage(device.Id, null));

                // Clearing the selection lets the same row be tapped again; the resulting event
                // with a null item is ignored by the check above.
                lvwDevices.SelectedItem = null;
            }
        }
    }
}
