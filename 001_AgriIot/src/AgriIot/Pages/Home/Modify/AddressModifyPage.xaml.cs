/*
 * Lets the user move a device's installation location on a map and save it together with an edited
 * address. On appearing, the page loads the device's stored coordinates, or cached ones when none
 * are stored. It reverse-geocodes them into the address editor and places the device on the map.
 * Map taps repeat the geocode for the tapped point. The shared m_item holds the coordinates that
 * saving sends along with the address text. Leaving by the back button, the back icon or a
 * successful save runs Delete once, guarded by m_disposed under a lock.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Serve;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Modify
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddressModifyPage : ContentPage
    {
        /// <summary>
        /// Device snapshot shown on the map; its lat/lng are the coordinates BtnSave_Click sends to
        /// the server.
        /// </summary>
        private readonly MapItem m_item;
        private IotDevice m_deviceInfo;
        /// <summary>
        /// Set once map teardown has run, so Delete runs at most once across the three exit paths.
        /// </summary>
        private bool m_disposed;

        private List<MapItem> m_deviceItems = new List<MapItem>();

        public AddressModifyPage(IotDevice device)
        {
            InitializeComponent();

            m_deviceInfo = device;

            edtValue.TextChanged += EdtValue_TextChanged;
            // lat/lng are left unset here; RequestDeviceLocation fills them before the map shows
            // the device.
            m_item = new MapItem
            {
                id = m_deviceInfo.Id,
                name = m_deviceInfo.Name,
                code = m_deviceInfo.ComCode,
                status = m_deviceInfo.Status,
                devtype = m_deviceInfo.TypeId
            };
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Awaited first, so the map layout and click handler are set only after coordinates
            // and address are loaded.
            await RequestDeviceLocation();

            mapView.MainMapLayout(false);

            mapView.MapClicked += MapView_MapClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        private async Task RequestDeviceLocation()
        {
            try
            {
                EntityResult<IotMapLocation> result = await ApiClient.GetInstance().GetDeviceLocationAsync(m_deviceInfo.Id);
                // Status 0 is treated as success; any other status only shows the server message
                // and leaves the coordinates unset.
                if (result.Status == 0)
                {
                    IotMapLocation location = result.Result;
                    if (location != null)
                    {
                        m_item.lat = location.Lat;
                        m_item.lng = location.Lng;
                    }
                    else
                    {
                        // No stored location, so the coordinates cached in CommonCache are used
                        // instead.
                        m_item.lat = CommonCache.GetInstance().Lat;
                        m_item.lng = CommonCache.GetInstance().Lng;
                    }
                    lbl_lat.Text = Convert.ToString(m_item.lat);
                    lbl_lng.Text = Convert.ToString(m_item.lng);

                    lblAddress.Text = $"{m_item.lat}, {m_item.lng}";

                    // Reverse geocoding runs only after coordinates are known, inside the success
                    // branch.
                    await RequestAMapLocation();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestAMapLocation()
        {
            try
            {
                GaodeMapLocationResult<RegeocodeModel> result = await ApiClient.GetInstance().GetGaodeMapLocationAsync(m_item.lat,m_item.lng);
                // Status "1" is treated as a hit; otherwise the editor gets a not-found
                // placeholder, and the device is still placed on the map at m_item.
                if (result.Status == "1")
                {
                    edtValue.Text = result.Regeocode.Formatted_address;
                }
                else
                {
                    edtValue.Text = "未找到详细地址";
                }

                mapView.MapSettingDeviceUpdate(m_item);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Shares the m_disposed check with the back-button and save paths, so a second tap
            // neither tears down again nor pops again.
            lock (this)
            {
                if (!m_disposed)
                {
                    Delete();
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void Delete()
        {
            mapView.MapClicked -= MapView_MapClicked;

            // When B_Location is 1, location is switched off with OnLocationStartOrNot(0), the
            // inverse of the call in Button_Clicked.
            if (mapView.B_Location == 1)
            {
                mapView.OnLocationStartOrNot(0);
            }

            mapView.IsDeleteMapView = true;
        }

        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Delete();
                    m_disposed = true;
                }
                else
                {
                    // Teardown already done: returning true consumes the back press instead of
                    // letting the base class navigate.
                    return true;
                }
            }

            return base.OnBackButtonPressed();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change enables Save, including the text set by geocoding.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {

            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "没有输入设备安装地址，请重新填写", "确定");
                return;
            }

            // The trimmed text is sent with the coordinates in m_item, which come from the
            // device's location or the last tap that geocoded successfully.
            string address = edtValue.Text.Trim();
            try
            {
                Result result = await ApiClient.GetInstance().ModifyDevicePositionAsync(m_deviceInfo.Id, m_item.lng, m_item.lat, address);
                if(result.Status == 0)
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            Delete();
                            m_disposed = true;
                        }
                    }
                    await Navigation.PopAsync();
                }
                else
                {
                    await DisplayAlert(string.Empty, result.Msg, "确定");
                }
            }
            catch(Exception )
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            finally
            {
                // Runs on every outcome, so Save stays disabled until the text changes again.
                btnSave.IsEnabled = false;
                btnSave.BackgroundColor = Color.LightGray;
            }
        }

        private async void MapView_MapClicked(object sender, MapClickedEventArgs e)
        {
            try
            {
                // The label shows the tapped point at once, even if geocoding then fails.
                lblAddress.Text = $"{e.Lat}, {e.Lng}";

                GaodeMapLocationResult < RegeocodeModel > result = await ApiClient.GetInstance().GetGaodeMapLocationAsync(e.Lat,e.Lng);
                if (result.Status == "1")
                {
                    // m_item moves to the tapped point only on a geocode hit; on a miss or an
                    // exception the label shows the tapped point while the saved coordinates stay
                    // at the previous ones.
                    m_item.lat = e.Lat;
                    m_item.lng = e.Lng;
                    edtValue.Text = result.Regeocode.Formatted_address;
                }
                else
                {
                    edtValue.Text = "未找到详细地址";
                }
            }
            catch (Exception )
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void MapView_MarkerClicked(object sender, MarkerClickedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            // A status of 0 is passed to the device info page as true, any other status as false.
            Navigation.PushAsync(new DeviceInfoPage(e.Item.name, e.Item.id, e.Item.devtype, (e.Item.status==0)?true:false));
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Switches location on in the map view; Delete switches it off again when the page is
            // left.
            mapView.OnLocationStartOrNot(1);
        }
    }
}
