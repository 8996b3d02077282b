/*
 * Code-behind for a page that shows one device's readings in two lists of rows, one for
 * above-ground values and one for soil values, plus separate labels and a photo for the tree view.
 * The constructor adds the rows to two XAML resource groups and tags each row with a PropertyName
 * key. It also subscribes to MessagingCenter and binds the page to the MainViewModel singleton.
 * Incoming DeviceData messages find rows by that key and overwrite their values. The current tab
 * (Ground or Tree) is stored in MainViewModel and restored on every appearance. DeviceControl
 * messages pass a feature gate, an app-version check and a user confirmation before a control
 * command is sent.
 */
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Lib.Model;
using AgriIot.Lib.Common;
using AgriIot.Lib.WebApi;
using GalaSoft.MvvmLight.Messaging;
using AgriIot.Lib.ViewModel;
using AgriIot.Pages.Fruits;
using AgriIot.Lib.Log;
using AgriIot.Lib.Util;
using AgriIot.Lib.ViewModel.Home;
using AgriIot.Lib.ViewModel.Fruits.Camera;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceInfoPage : ContentPage
    {
        /// <summary>
        /// Holds the image path from the last tree photo data received, and is handed to
        /// FruitDetailPage when the photo is tapped. It stays null until RcvDevicecData handles an
        /// Other message, or an Auto or Manual message that carries image data, while the Tree tab
        /// is active.
        /// </summary>
        private string photoFileName;

        public DeviceInfoPage()
        {
            // Must run first, because the resource groups and named controls used below are
            // created by the XAML.
            InitializeComponent();

            // The first row of the above-ground group comes from XAML and gets the device name, so
            // the group must already hold at least one row. Rows added later start as Blank until
            // the first DeviceData message arrives.
            DeviceInfoGroup group = (DeviceInfoGroup)Resources["HeadLabelInfo"];
            var device = LoginUser.Device;
            group.Infos[0].Value = device.Name;
            // The point-3 row exists only when PointSetting is 3 or more. With PointSetting 2 no
            // row is added, and the point-3 update in RcvDevicecData then matches nothing.
            if (device.PointSetting >= 3)
            {
                group.Infos.Add(new DeviceInfo { Name = device.PointName3, Value = device.PointValue3, PropertyName = AppDef.HEADLABEL_PROPERTY_POINT3 });
            }
            group.Infos.Add(new DeviceInfo { Name = $"{Lang.Resource.DeviceOutsideGround}{Lang.Resource.Temperature}", Value = Lang.Resource.Blank, PropertyName = AppDef.HEADLABEL_PROPERTY_TEMPERATURE });
            group.Infos.Add(new DeviceInfo { Name = $"{Lang.Resource.DeviceOutsideGround}{Lang.Resource.Humidity}", Value = Lang.Resource.Blank, PropertyName = AppDef.HEADLABEL_PROPERTY_HUMIDITY });
            group.Infos.Add(new DeviceInfo { Name = $"{Lang.Resource.DeviceOutsideGround}{Lang.Resource.Illuminance}", Value = Lang.Resource.Blank, PropertyName = AppDef.HEADLABEL_PROPERTY_ILLUMINANCE });

            // The soil group reuses the same PropertyName keys for temperature and humidity.
            // Because the two groups are updated separately, these rows get inner values while the
            // matching above-ground rows get outer values.
            DeviceInfoGroup soil = (DeviceInfoGroup)Resources["HeadSoilInfo"];
            if (device.PointSetting >= 3)
            {
                soil.Infos.Add(new DeviceInfo { Name = device.PointName3, Value = device.PointValue3, PropertyName = AppDef.HEADLABEL_PROPERTY_POINT3 });
            }
            soil.Infos.Add(new DeviceInfo { Name = $"{Lang.Resource.DeviceInsideGround}{Lang.Resource.Temperature}", Value = Lang.Resource.Blank, PropertyName = AppDef.HEADLABEL_PROPERTY_TEMPERATURE });
            soil.Infos.Add(new DeviceInfo { Name = $"{Lang.Resource.DeviceInsideGround}{Lang.Resource.Humidity}", Value = Lang.Resource.Blank, PropertyName = AppDef.HEADLABEL_PROPERTY_HUMIDITY });
            soil.Infos.Add(new DeviceInfo { Name = $"{Lang.Resource.DeviceInsideGround}EC（25℃）", Value = Lang.Resource.Blank, PropertyName = AppDef.HEADLABEL_PROPERTY_EC });
            soil.Infos.Add(new DeviceInfo { Name = $"{Lang.Resource.DeviceInsideGround}pH", Value = Lang.Resource.Blank, PropertyName = AppDef.HEADLABEL_PROPERTY_PH });

            // The type arguments limit each subscription to messages whose sender is DeviceData or
            // DeviceControl, and each is routed to the matching handler below.
            MessagingCenter.Subscribe<DeviceData>(this, AppDef.MessageRcvDeviceData, RcvDevicecData);
            MessagingCenter.Subscribe<DeviceControl>(this, AppDef.MessageRcvDeviceControl, RcvDevicecControl);

            // The return value is discarded and every exception is swallowed, so a failed request
            // still lets the page build. In that case the stored password and update time keep
            // their earlier values.
            if (MainViewModel.IsNeedPwd)
            {
                try
                {
                    _ = WebApiClient.GetPwd(LoginUser.Iccid, out string value, out string updateTime);
                    MainViewModel.BluetoothPassward = value;
                    MainViewModel.UpdateTime = updateTime;
                }
                catch { }
            }
            // 圖片存在的話就另外設置
            bool exists = !string.IsNullOrEmpty(LoginUser.Device.BlueToothImgBase64);
            // The base64 text is decoded inside the stream factory, so decoding happens whenever
            // the image opens its stream, not at this point.
            if (exists)
            {
                view_pwd_unit.Content = new Image
                {
                    Aspect = Aspect.Fill,
                    Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(LoginUser.Device.BlueToothImgBase64))),
                    BackgroundColor = new Color(0.952),
                };
            }
            else
            {
                view_pwd_unit.Content = new Image
                {
                    Source = "BlueToothPassword.png",
                };
            }

            // XAML bindings on this page read from the shared MainViewModel instance, so values
            // set on it elsewhere show up here.
            this.BindingContext = MainViewModel.Instance;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Reapplies the saved tab on each appearance. Ground turns on delayed EC calculation
            // and clears Calc_EC_Resister; Tree turns it off. Neither handler reads its sender, so
            // the arguments passed here make no difference.
            switch (MainViewModel.Instance.DataTabType)
            {
                case DataTabTypeEnum.Ground:
                    MainViewModel.IsCalc_EC = true;  // 可開啟延時計算功能
                    MainViewModel.Calc_EC_Resister = false;
                    Swichground_Tapped(sender_switchground, null);
                    break;
                case DataTabTypeEnum.Tree:
                    MainViewModel.IsCalc_EC = false; // 關閉延時計算功能
                    btn_switchtree_Tapped(null, null);
                    break;
            }

            BluetoothReceive();

            // One-shot flag: it is cleared before the alert, so the forgotten-password warning
            // appears once. The alert is not awaited.
            if (MainViewModel.IsSha256Success)
            {
                MainViewModel.IsSha256Success = false;
                _ = DisplayAlert(Lang.Resource.AlertTitleWarning, Lang.Resource.AlertMessageForgetPassword, Lang.Resource.AlertButtonCancel);
            }

            // Rechecked on every appearance, so a calibration file created on another page is
            // picked up when the user returns.
            MainViewModel.ChkFlashControl = System.IO.File.Exists(TemperatureHumidityCalibrationPage.CalibrationFileName);
        }

        /// <summary>
        /// Selects the Ground tab: its controls turn green and the Tree controls turn grey. When
        /// the password button has no text, the password area goes back to the default image and
        /// its panel is hidden. The EC flags are not changed here; OnAppearing sets them for
        /// Ground.
        /// </summary>
        void Swichground_Tapped(object sender, EventArgs e)
        {
            MainViewModel.Instance.DataTabType = DataTabTypeEnum.Ground;

            sender_switchground.BackgroundColor = Color.FromHex("#23ac38");
            line_switchground.BackgroundColor = Color.FromHex("#23ac38");
            image_switchground.Source = "switch_ground_click.png";
            title.Source = "ground_title_green.png";
            label_switchground.TextColor = Color.FromHex("#23ac38");
            label_switchtree.TextColor = Color.FromHex("#333333");
            sender_switchtree.BackgroundColor = Color.FromHex("#eeeeee");
            line_switchtree.BackgroundColor = Color.FromHex("#eeeeee");
            image_switchtree.Source = "switch_plants.png";
            if (string.IsNullOrWhiteSpace(btn_pwd_unit.Text))
            {
                view_pwd_unit.Content = new Image
                {
                    Source = "BlueToothPassword.png",
                };

                view_Blue_PWD.IsVisible = false;
                btn_pwd_unit.TextColor = Color.FromHex("#666666");
            }
        }

        /// <summary>
        /// A tap on the tree tab turns off delayed EC calculation first, because
        /// btn_switchtree_Tapped itself leaves the flag alone.
        /// </summary>
        void sender_switchtree_Tapped(object sender, EventArgs e)
        {
            MainViewModel.IsCalc_EC = false; // 關閉延時計算功能
            btn_switchtree_Tapped(sender, e);
        }

        /// <summary>
        /// Mirror of Swichground_Tapped: it stores Tree as the current tab and swaps which controls
        /// are highlighted.
        /// </summary>
        void btn_switchtree_Tapped(object sender, EventArgs e)
        {
            MainViewModel.Instance.DataTabType = DataTabTypeEnum.Tree;

            sender_switchtree.BackgroundColor = Color.FromHex("#23ac38");
            line_switchtree.BackgroundColor = Color.FromHex("#23ac38");
            image_switchtree.Source = "switch_plants_click.png";
            title.Source = "tree_title_green.png";
            label_switchtree.TextColor = Color.FromHex("#23ac38");
            label_switchground.TextColor = Color.FromHex("#333333");
            sender_switchground.BackgroundColor = Color.FromHex("#e3f2fd");
            line_switchground.BackgroundColor = Color.FromHex("#e3f2fd");
            image_switchground.Source = "switch_ground.png";
            if (string.IsNullOrWhiteSpace(btn_pwd_unit.Text))
            {
                view_pwd_unit.Content = new Image
                {
                    Source = "BlueToothPassword.png",
                };

                view_Blue_PWD.IsVisible = false;
                btn_pwd_unit.TextColor = Color.FromHex("#666666");
            }
        }

        /// <summary>
        /// The "== true" test treats anything other than true as false. In that case the command is
        /// sent without awaiting it and the alert is shown at once, so no reply is waited for.
        /// </summary>
        private void Connnect_Btn_Clicked(object sender, EventArgs e)
        {
            if (LoginUser.Device.SupportOutsideSwitch == true) // 有啟動水位閥門遙控器功能
            {
                Navigation.PushAsync(new ConnectControlPage());
            }
            else
            {
                _ = DeviceControl.ControlDevice(LoginUser.Iccid, LoginUser.Device.IP, ControlDevice.CtrlWaterEnable, true, null);
                _ = DisplayAlert(Lang.Resource.AlertTitleWarning, Lang.Resource.AlertMessageConnectingControl, Lang.Resource.AlertButtonCancel);
            }
        }

        /// <summary>
        /// Each row whose PropertyName matches a key gets its value from the message; if several
        /// rows share a key, all of them are updated. The null-conditional operator skips a group
        /// that is missing from the resources.
        /// </summary>
        private void RcvDevicecData(DeviceData data)
        {
            DeviceInfoGroup groupdata1 = (DeviceInfoGroup)Resources["HeadLabelInfo"];
            DeviceInfoGroup groupdata2 = (DeviceInfoGroup)Resources["HeadSoilInfo"];
            groupdata1?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_POINT3).ForEach(info => info.Value = data.PointValue3);
            groupdata1?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_TEMPERATURE).ForEach(info => info.Value = data.OuterTemperature);
            groupdata1?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_HUMIDITY).ForEach(info => info.Value = data.OuterHumidity);
            groupdata1?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_ILLUMINANCE).ForEach(info => info.Value = data.Illuminance);
            groupdata2?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_POINT3).ForEach(info => info.Value = data.PointValue3);
            groupdata2?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_TEMPERATURE).ForEach(info => info.Value = data.InnerTemperature);
            groupdata2?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_HUMIDITY).ForEach(info => info.Value = data.InnerHumidity);
            groupdata2?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_EC).ForEach(info => info.Value = data.ECValue);
            groupdata2?.Infos.Where(info => info.PropertyName == AppDef.HEADLABEL_PROPERTY_PH).ForEach(info => info.Value = data.PHValue);

            // The tree labels change only while the Tree tab is active. Other fills the plain
            // labels and records CHT; Auto and Manual fill the _auto labels and record CHT_Auto.
            // Any other Type value leaves the labels unchanged.
            if (MainViewModel.Instance.DataTabType == DataTabTypeEnum.Tree)
            {
                switch (data.Type)
                {
                    case (int)DeviceData.SaveType.Other:
                        photoFileName = data.TreePic.ImgFullPath;
                        Label_TempValue.Text = data.OuterTemperature;
                        Label_HumidityValue.Text = data.OuterHumidity;
                        Label_IlluminanceValue.Text = data.Illuminance;
                        Label_GroundHumidityValue.Text = data.SoilHumidity;
                        Label_GroundHumidityValue2.Text = data.SoilHumidity;
                        Label_ECValue.Text = data.ECValue;
                        LoginUser.Device.CHT = data.TreePic.Date;
                        dt_time.Text = Functions.FormatDateString(data.TreePic.Date);
                        break;
                    case (int)DeviceData.SaveType.Auto:
                    case (int)DeviceData.SaveType.Manual:
                        Label_TempValue_auto.Text = data.OuterTemperature;
                        Label_HumidityValue_auto.Text = data.OuterHumidity;
                        Label_IlluminanceValue_auto.Text = data.Illuminance;
                        Label_GroundHumidityValue_auto.Text = data.SoilHumidity;
                        Label_GroundHumidityValue2_auto.Text = data.SoilHumidity;
                        Label_ECValue_auto.Text = data.ECValue;
                        LoginUser.Device.CHT_Auto = data.TreePic.Date;
                        dt_time.Text = Functions.FormatDateString(data.TreePic.Date);
                        // Without image data the photo is cleared and photoFileName keeps its
                        // previous value. Otherwise the data is decoded here, so invalid base64
                        // throws inside this handler.
                        if (data.TreePic.MeasurementData == null)
                        {
                            image.Source = null;
                        }
                        else
                        {
                            byte[] bytes = Convert.FromBase64String(data.TreePic.MeasurementData);
                            var stream = new MemoryStream(bytes);
                            photoFileName = data.TreePic.ImgFullPath;
                            image.Source = ImageSource.FromStream(() => stream);
                        }
                        break;
                }
            }
        }

        void image_Tapped(object sender, EventArgs e)
        {
            // Opens the detail page for the most recently received photo path, which may be null
            // if no tree photo has arrived.
            Navigation.PushAsync(new FruitDetailPage(photoFileName));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops audio from the shared player whenever the page is hidden, including when
            // another page is pushed on top.
            AudioPlayerViewModel.Instance.Stop();
        }

        /// <summary>
        /// Any exception after an await cannot be caught by the caller, because this handler is
        /// async void. If the IsAncestor feature is disabled, every control message is ignored.
        /// </summary>
        private async void RcvDevicecControl(DeviceControl data)
        {
            var control_value = data.CtrlValue;
            var phone_version = Xamarin.Essentials.AppInfo.VersionString;
            bool is_version_ok = true;

            if (!FunctionList.IsEnable(FunctionList.IsAncestor))
            {
                return;
            }
            // Only the two resend commands need a minimum app version. All other control values
            // skip straight to sending.
            if (control_value == ControlDevice.NewFriend_DataResend || control_value == ControlDevice.NewFriend_GPSResend)
            {
                switch (Xamarin.Forms.Device.RuntimePlatform)
                {
                    case Xamarin.Forms.Device.Android:
                        string adr_ver = phone_version + ".0"; // 2.0.035 --> 2.0.035.0
                        char[] delimiters = new char[] { '.' };
                        string[] first_version = ControlDevice.ANDROID_FIRST_VERSION.Split(delimiters);
                        string[] cur_version = adr_ver.Split(delimiters);
                        for (int i = 0; i < first_version.Length; i++)
                        {
                            if (Convert.ToInt32(first_version[i]) > Convert.ToInt32(cur_version[i]))
                            {
                                is_version_ok = false;
                                break;
                            }
                            else if (Convert.ToInt32(first_version[i]) < Convert.ToInt32(cur_version[i]))
                            {
                                break;
                            }
                        }
                        break;
                    case Xamarin.Forms.Device.iOS:
                        // iOS compares only the major number. The three-element array is replaced
                        // by the Split result at once.
                        string[] app_ver = new string[3];
                        app_ver = phone_version.Split(new char[] { '.' });
                        if (Convert.ToInt32(ControlDevice.IOS_FRIST_VERSION) > Convert.ToInt32(app_ver[0]))
                        {
                            is_version_ok = false;
                        }
                        break;
                    default:
                        break;
                }

                // When the app is too old, a warning is shown and nothing is sent.
                if (!is_version_ok)
                {
                    await DisplayAlert(Lang.Resource.AlertTitleWarning, ControlDevice.ANDROID_FIRST_VERSION + Lang.Resource.AlertMessageVersionCtlTips, Lang.Resource.ButtonOK);
                    return;
                }
            }
            if (control_value == ControlDevice.NewFriend_DataResend)
            {
                // DisplayAlert returns true only when the accept button (ButtonNgWords) is
                // pressed. Cancel ends the handler without sending.
                if (!await DisplayAlert(Lang.Resource.AlertTitleWarning, Lang.Resource.AlertMessageDataResendTips, Lang.Resource.ButtonNgWords, Lang.Resource.AlertButtonCancel))
                {
                    return;
                }
            }
            if (control_value == ControlDevice.NewFriend_GPSResend)
            {
                if (!await DisplayAlert(Lang.Resource.AlertTitleWarning, Lang.Resource.AlertMessageGpsResendTips, Lang.Resource.ButtonNgWords, Lang.Resource.AlertButtonCancel))
                {
                    return;
                }
            }
            // Sends the command without awaiting it and with null for the last two arguments.
            // Resend commands reach this line only after passing both the version check and the
            // confirmation.
            _ = DeviceControl.ControlDevice(LoginUser.Iccid, LoginUser.Device.IP, control_value, null, null);
        }
        void Blue_PWD_Focused(object sender, FocusEventArgs e)
        {
            // Copies the current Bluetooth password into the temporary ground password when the
            // field gains focus.
            MainViewModel.Temp_Ground_Password = MainViewModel.BluetoothPassward;
        }
        void Btn_Blue_PWD_Clicked(object sender, EventArgs e)
        {
            // XOR with true flips the visibility. The button turns green while the panel is shown
            // and grey while it is hidden.
            view_Blue_PWD.IsVisible ^= true;
            btn_pwd_unit.TextColor = (view_Blue_PWD.IsVisible ? Color.FromHex("#23ac38") : Color.FromHex("#666666"));

            if (view_Blue_PWD.IsVisible)
            {
                // 圖片存在的話就另外設置
                bool exists = !string.IsNullOrEmpty(LoginUser.Device.BlueToothImgBase64);
                // When the panel is shown, the device's own base64 image is used if present;
                // otherwise the green unit image is shown. Hiding the panel always brings back the
                // default password image.
                if (exists)
                {
                    view_pwd_unit.Content = new Image
                    {
                        Aspect = Aspect.Fill,
                        Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(LoginUser.Device.BlueToothImgBase64))),
                        BackgroundColor = new Color(0.952),
                    };
                }
                else
                {
                    view_pwd_unit.Content = new Image
                    {
                        Aspect = Aspect.Fill,
                        Source = "pwd_unit_green.png"
                    };
                }
            }
            else
            {
                view_pwd_unit.Content = new Image
                {
                    Source = "BlueToothPassword.png",
                };
            }
        }
    }
}
