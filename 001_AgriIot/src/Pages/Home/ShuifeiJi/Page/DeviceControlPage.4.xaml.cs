/*
 * Control page for one device that sends commands through a SignalR hub. The constructor builds
 * the connection. Each appearance reads the device from the binding context, starts the connection
 * once, and rejoins the hub group for that device. The open-control button then publishes Base64
 * command frames for that device id. Nothing is sent while the connection is not in the Connected
 * state.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Segmented;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;

using AgriIot.Pages.Base.Model;
using AgriIot.Pages.Base.View;
using AgriIot.Domains.Helpers;
using AgriIot.Pages.Http;
using AgriIot.Pages.Home.ShuifeiJi.Model;
using AgriIot.Pages.Services;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Device record taken from the BindingContext. LoadData refreshes it on every appearance.
        /// </summary>
        private voSuiFeiJiAll _deviceControlPage;
        /// <summary>
        /// Set only after StartAsync succeeds, so a failed start is tried again on the next
        /// appearance.
        /// </summary>
        private bool _isLoaded = false;
        private HubConnection _connection;
        /// <summary>
        /// When non-null, the start action sends these bytes instead of the default five-byte
        /// frame.
        /// </summary>
        private Byte[] _switchCommand;
        private Byte[] _rotationCommand;
        private Byte[] _goCommand;
        private Byte[] _backCommand;
        private Byte[] _upCommand;
        private Byte[] _downCommand;
        private Byte[] _pgCommand;
        private Byte[] _openMailboxCommand;
        /// <summary>
        /// Device id used as the hub group name and as the target of every published command.
        /// </summary>
        private string _deviceId;
        public DeviceControlPage()
        {
            InitializeComponent();
            _connection = new HubConnectionBuilder().WithUrl(Constants.baseSignalR + "Push").Build();
            // Runs once per close: it waits three seconds and tries one restart. If the restart
            // throws, the exception text is shown in an alert on the current main page.
            _connection.Closed += async (error) =>
            {
                await Task.Delay(3000);
                try
                {
                    await _connection.StartAsync();
                }
                catch (Exception e)
                {
                    await Application.Current.MainPage.DisplayAlert("提示", e.ToString(), "ok");//弹框提醒
                }
            };
            _connection.On<string, string>("receiveWeatherInfo", (FunName, Device_id) =>
            {
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadData();//主要用于显示数据
        }
        private async void LoadData()
        {
            // If the binding context is not this model, nothing below runs and the page stays
            // inert.
            _deviceControlPage = this.BindingContext as voSuiFeiJiAll;
            if (_deviceControlPage != null)
            {
                // Pairs each segment label with the view it shows.
                BtnSingleChoice.Initial(new object[,] { { "左边", this.leftView }, { "右边", this.rightView }, { "伸缩", this.expandView } });
                _deviceId = _deviceControlPage.dev.Id;
                if (!_isLoaded)
                {
                    try
                    {
                        await _connection.StartAsync();
                        _isLoaded = true;
                    }
                    catch (Exception e)
                    {
                        await DisplayAlert("提示", e.ToString(), "ok");//弹框提醒
                    }
                }

                // Leaves the device's group and joins it again on each appearance, but only after
                // a successful start.
                if (_connection.State == HubConnectionState.Connected)
                {
                    await _connection.InvokeAsync("GroupOut", _deviceControlPage.dev.Id);
                    await _connection.InvokeAsync("GroupIn", _deviceControlPage.dev.Id);
                }
            }
        }
        async void OnOpenControlClicked(object sender, EventArgs e)
        {
            // The label text decides the action: the start label publishes a frame, and any other
            // text sends the fixed stop payload.
            if (OpenControl.Text == "启动")
            {
                // Byte 0xFA (250) followed by four zero bytes. Its Base64 form is "+gAAAAA=".
                var command = Convert.ToByte("FA", 16);
                var mode = Convert.ToByte("00", 16);
                var r = Convert.ToByte("00", 16);
                var g = Convert.ToByte("00", 16);
                var b = Convert.ToByte("00", 16);
                byte[] item = { command, mode, r, g, b };

                if (_switchCommand == null)
                {
                    if (_connection.State == HubConnectionState.Connected)
                    {
                        await _connection.InvokeAsync("PublishCommand", _deviceId, Convert.ToBase64String(item), "xinghuan");
                    }
                }
                else
                {
                    if (_connection.State == HubConnectionState.Connected)
                    {
                        await _connection.InvokeAsync("PublishCommand", _deviceId, Convert.ToBase64String(_switchCommand), "xinghuan");
                    }
                }
            }
            else
            {
                if (_connection.State == HubConnectionState.Connected)
                {
                    // A fixed, already encoded payload sent as is.
                    await _connection.InvokeAsync("PublishCommand", _deviceId, "xdsaybA==", "xinghuan");//关闭水肥机
                }
            }
        }
        void FunBtnTouchShow(object sender, EventArgs e)
        {
            // The cast throws if the sender is not a Button, so bind this handler only to buttons.
            Button btn = (Button)sender;
            btn.TextColor = Color.FromHex("#2DBFFE");
        }
        void FunBtnTouchHide(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            btn.TextColor = Color.FromHex("#464D57");
        }
        private void ChangeWeatherInfo(string funName, string device_id)
        {
            // Events for other devices are ignored. The "switch" action replays the open-control
            // handler with null arguments, so it follows the current label text.
            if (device_id == _deviceId)
            {
                switch (funName)
                {
                    case "switch": OnOpenControlClicked(null, null); break;
                    default: break;
                }
            }
        }
    }
}
