/*
 * Shows the devices of a land and opens a control page for the device the user taps. OnAppearing
 * registers the page with Device_Update and binds the page to the result of
 * TempService.Init_LandDevices; OnDisappearing unregisters it, so Update is only reached through
 * the IDataUpdatable contract while the page is registered. A type picked in the type list becomes
 * the ItemsSource of lvw_devices, and tapping a device opens a page chosen from its DeviceType
 * string. Swipe actions either open land information or delete a station and then reload the land
 * devices.
 */
using AgriIot.APIs.Bins;
using AgriIot.APIs.Home;
using AgriIot.APIs.Map;
using AgriIot.Auxiliary;
using AgriIot.Entitys.Light;
using AgriIot.Entitys.Map;
using AgriIot.Pages.Home.Temperature;
using AgriIot.Services.Light;
using AgriIot.Services.Temperature;
using AgriIot.Tools;

using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDevicesPage : ContentPage, Serve.IDataUpdatable
    {
        public LandDevicesPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Registration comes before the await, so the page is already listed with
            // Device_Update while the first load is still running.
            Tools.Device_Update.Current.AddPage(this);

            // BindingContext is set only after Init_LandDevices completes, so bindings stay empty
            // until the load finishes.
            this.BindingContext = await TempService.Current.Init_LandDevices();
        }

        protected override void OnDisappearing()
        {
            // Pairs with AddPage in OnAppearing.
            Tools.Device_Update.Current.RemvePage(this);
        }

        /// <summary>
        /// Part of IDataUpdatable; it calls Init_LandDevices again and neither awaits the call nor
        /// uses its result.
        /// </summary>
        public void Update()
        {
            TempService.Current.Init_LandDevices();
        }

        /// <summary>
        /// Feeds the selected device type into lvw_devices.
        /// </summary>
        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var currentSelection = sender as CollectionView;
            // The selected type is read before the selection is cleared below, so it is still the
            // value that is assigned to ItemsSource.
            var type = currentSelection.SelectedItem as deviceType;

            var currentList = e.CurrentSelection;
            // An entry in CurrentSelection that matches the selected type on both TypeId and
            // TypeName clears SelectedItem. Once it is cleared, a later tap on the same type
            // raises SelectionChanged again.
            foreach (var item in currentList)
            {
                var data = item as deviceType;
                if (data.TypeId == type.TypeId && data.TypeName == type.TypeName)
                    currentSelection.SelectedItem = null;
            }

            // The deviceType object itself is used as the list's ItemsSource.
            this.lvw_devices.ItemsSource = type;
        }

        /// <summary>
        /// Handles a tap on a device cell and also a swipe that opens land information. The sender
        /// decides the path: a Grid or a Frame whose BindingContext is a station, or a SwipeItem
        /// whose CommandParameter is a string array.
        /// </summary>
        private async void CollectionView_Selection_Grid(object sender, EventArgs e)
        {
            // The Grid check is a separate if, not part of the chain below, so a Grid sender still
            // goes on to the Frame and SwipeItem tests, where it matches neither.
            if (sender is Grid grid && (grid.BindingContext is station station))
            {
                // The exact DeviceType string picks the page, and each page receives the station's
                // Name and DeviceId. Several strings lead to the same page type: two open FanPage,
                // two open PumpPage and three open TemperaturePage.
                switch (station.DeviceType)
                {
                    case "裕廊电灯开关":
                        await Navigation.PushAsync(new Lights.AeroponiceLigthPage(station.Name, station.DeviceId));
                        break;
                    case "裕廊风机":
                        await Navigation.PushAsync(new FanPage(station.Name, station.DeviceId));
                        break;
                    case "裕廊气网泵":
                        await Navigation.PushAsync(new PumpPage(station.Name, station.DeviceId));
                        break;
                    case "亚控键盘":
                        await Navigation.PushAsync(new DevicePages.KeyBoardPage(station.Name, station.DeviceId));
                        break;
                    case "亚控空调":
                        await Navigation.PushAsync(new DevicePages.AirBoyaPage(station.Name, station.DeviceId));
                        break;
                    case "亚控光照":
                        await Navigation.PushAsync(new Lights.BoyaLigthPage(station.Name, station.DeviceId));
                        break;
                    case "亚控风机":
                        await Navigation.PushAsync(new FanPage(station.Name, station.DeviceId));
                        break;
                    case "亚控喷药机":
                        await Navigation.PushAsync(new DevicePages.SprayerPage(station.Name, station.DeviceId));
                        break;
                    case "亚控喷灌机":
                        await Navigation.PushAsync(new DevicePages.SpryPage(station.Name, station.DeviceId));
                        break;
                    case "亚控水泵":
                        await Navigation.PushAsync(new PumpPage(station.Name, station.DeviceId));
                        break;
                    case "亚控水肥机":
                        await Navigation.PushAsync(new DevicePages.FertilizerPage(station.Name, station.DeviceId));
                        break;
                    case "亚控卷膜机":
                        await Navigation.PushAsync(new DevicePages.FilmPage(station.Name, station.DeviceId));
                        break;
                    case "亚控遮阳机":
                        await Navigation.PushAsync(new DevicePages.ShadingPage(station.Name, station.DeviceId));
                        break;
                    case "亚控风扇":
                        await Navigation.PushAsync(new TemperaturePage(station.Name, station.DeviceId));
                        break;
                    case "亚控加热器":
                        await Navigation.PushAsync(new TemperaturePage(station.Name, station.DeviceId));
                        break;
                    case "亚控风机水帘":
                        await Navigation.PushAsync(new TemperaturePage(station.Name, station.DeviceId));
                        break;
                    // A DeviceType with no matching case opens no page and calls
                    // PageToDeviceNotProperties instead.
                    default:
                        AuxiliaryHelper.PageToDeviceNotProperties();
                        break;
                }
            }

            // Uses the same mapping as the Grid branch, applied to a station bound to a Frame.
            if (sender is Frame frame && (frame.BindingContext is station sta))
            {
                switch (sta.DeviceType)
                {
                    case "裕廊电灯开关":
                        await Navigation.PushAsync(new Lights.AeroponiceLigthPage(sta.Name, sta.DeviceId));
                        break;
                    case "裕廊风机":
                        await Navigation.PushAsync(new FanPage(sta.Name, sta.DeviceId));
                        break;
                    case "裕廊气网泵":
                        await Navigation.PushAsync(new PumpPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控键盘":
                        await Navigation.PushAsync(new DevicePages.KeyBoardPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控空调":
                        await Navigation.PushAsync(new DevicePages.AirBoyaPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控光照":
                        await Navigation.PushAsync(new Lights.BoyaLigthPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控风机":
                        await Navigation.PushAsync(new FanPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控喷药机":
                        await Navigation.PushAsync(new DevicePages.SprayerPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控喷灌机":
                        await Navigation.PushAsync(new DevicePages.SpryPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控水泵":
                        await Navigation.PushAsync(new PumpPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控水肥机":
                        await Navigation.PushAsync(new DevicePages.FertilizerPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控卷膜机":
                        await Navigation.PushAsync(new DevicePages.FilmPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控遮阳机":
                        await Navigation.PushAsync(new DevicePages.ShadingPage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控风扇":
                        await Navigation.PushAsync(new TemperaturePage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控加热器":
                        await Navigation.PushAsync(new TemperaturePage(sta.Name, sta.DeviceId));
                        break;
                    case "亚控风机水帘":
                        await Navigation.PushAsync(new TemperaturePage(sta.Name, sta.DeviceId));
                        break;
                    default:
                        AuxiliaryHelper.PageToDeviceNotProperties();
                        break;
                }
            }
            else if (sender is SwipeItem swipeItem && swipeItem.CommandParameter is string[] parameter)
            {
                // Only elements 1 and 2 of the parameter array are used, so the array must have at
                // least three entries; element 0 is ignored here.
                await Navigation.PushAsync(new Home.Lands.LandInformationPage(parameter[1], parameter[2]));
            }
        }

        /// <summary>
        /// Deletes the station whose id is held in the swipe item's CommandParameter, then reloads
        /// the land devices.
        /// </summary>
        private async void SwipeItem_Invoked(object sender, EventArgs e)
        {
            var item = sender as SwipeItem;
            // CommandParameter is turned into a string with ToString, so any non-null parameter
            // yields an id string.
            string DeviceId = item.CommandParameter.ToString();

            // The delete is awaited so that the reload below starts only after DelStation has
            // finished.
            await MapDevice.Current.DelStation(DeviceId);

            // The reload is not awaited, and its result is not assigned to BindingContext here.
            TempService.Current.Init_LandDevices();
        }
    }
}
