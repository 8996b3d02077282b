/*
 * Shows the child devices of one device as a list and opens a page for whichever child is tapped.
 * On first appearance the page asks ApiClient for the children of the device id it was built with,
 * maps each IotDevice into a DeviceBaseModel and binds the list. A status of -2 ends the session
 * and returns to the root page; other failures only raise a short alert. The m_disposed flag,
 * checked under a lock, lets either back path leave the page once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkDevicePage : ContentPage
    {
        /// <summary>
        /// Set by whichever back path runs first, so a later back press is swallowed instead of
        /// popping a second page.
        /// </summary>
        private bool m_disposed;
        private readonly int m_deviceId;
        private readonly string m_path = string.Empty;
        private readonly string m_name = string.Empty;
        private readonly string m_lineName = string.Empty;
        /// <summary>
        /// Stays 0 until the first load completes, so coming back from a child page does not fetch
        /// the list again.
        /// </summary>
        private int m_dataLoad;

        public LinkDevicePage(int linedeviceId, string deviceName)
        {
            InitializeComponent();
            m_deviceId = linedeviceId;
            m_lineName = deviceName;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            lblTitle.Text = m_lineName;
            // The flag is written only after the await, so if the page appears again while the
            // first load is still running, a second load starts.
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                await InitalizeAsync(m_deviceId);
                Volatile.Write(ref m_dataLoad, 1);
            }
        }

        private async Task InitalizeAsync(int devId)
        {
            List<DeviceBaseModel> lsts = new List<DeviceBaseModel>();
            try
            {
                PageResult<IotDevice> mResult = await ApiClient.GetInstance().GetDeviceChildrenAsync(devId, 1, 1000, "");
                // Status 0 means success, -2 an expired login, and any other value an error whose
                // Msg is shown.
                if (mResult.Status == 0)
                {
                    if (mResult.Result != null)
                    {
                        foreach (IotDevice item in mResult.Result)
                        {
                            DateTime lastTime;
                            // When LastTime cannot be parsed, LastDate gets fixed fallback text
                            // instead of a reformatted time.
                            var model = new DeviceBaseModel
                            {
                                Id = item.Id,
                                ComCode = item.ComCode,
                                Name = item.Name,
                                DeviceType =item.DeviceType,
                                TypeId=item.TypeId,
                                LastDate = (DateTime.TryParse(item.LastTime, out lastTime))? lastTime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                Status = item.Status,                                
                                DevImage = item.Image,
                                Power =item.Power,
                                Signal=item.Signal,
                                PComCode = item.PComCode
                            };
                            lsts.Add(model);
                        }
                    }
                    // Clearing the source first makes the view drop the old items before a new
                    // copy of the list is bound.
                    lvw_devices.ItemsSource = null;
                    lvw_devices.ItemsSource = lsts.ToList();
                    // Each row gets 50 units, so 12 children give a height of 600.
                    lvw_devices.HeightRequest = lsts.Count * 50;
                }
                else if (mResult.Status == -2)
                {
                    await ResultTokenInvalid();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(mResult.Msg);
                }               
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void IbtnBack_Click(Object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    // PopAsync is not awaited, so the flag is set as soon as the pop starts.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    m_disposed = true;
                    // Only the first hardware back press reaches the base handler. Later presses
                    // return true, which marks them handled.
                    return base.OnBackButtonPressed();
                }
                else
                {
                    return true;
                }
            }
        }

        private void IbtnMore_Click(Object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// 登录超时
        /// </summary>
        private async Task ResultTokenInvalid()
        {
            await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
            // The login flag is cleared before popping to the root page.
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopToRootAsync();
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceBaseModel item)
            {
                JumpPageByDeviceType(item);
            }
            // Resetting the selection lets the same row be tapped again. The null this raises
            // fails the type check above.
            lvw_devices.SelectedItem = null;
        }
        public async void JumpPageByDeviceType(DeviceBaseModel device)
        {
            // A child with TypeId 0 opens another page of this kind, so the nesting goes as deep
            // as the data does. Any other child opens DeviceInfoPage, where Status 0 counts as
            // online.
            if (device.TypeId == 0)
            {
                await Navigation.PushAsync(new LinkDevicePage(device.Id,device.Name));
            }
            else
            {
                bool bIsOnline = false;
                if (device.Status == 0)
                {
                    bIsOnline = true;
                }                
                await Navigation.PushAsync(new DeviceInfoPage(device.Name, device.Id, device.TypeId, bIsOnline));
            }
        }
    }
}
