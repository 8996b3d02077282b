/*
 * Lists the valve points of one gateway device and lets the user rename or re-rate a point, or
 * delete it. The first appearance loads the list. EditPoin_Tapped opens the popup and remembers
 * the point. Entry_Confirm_Clicked validates the input and sends the change, then reloads.
 * RemovePoin_Tapped checks the user level and asks for confirmation before it deletes and reloads.
 * The back button and the back image button share m_disposed, so the page is popped at most once.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Gateway
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GatewaySubDeviceValvesPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// This flag turns true as soon as leaving starts. It is guarded by lock(this) in both back
        /// handlers.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// The value is 0 until the first load attempt returns. It is set only after the await, so
        /// appearing again mid-request starts a second load. RequestDevices swallows its errors, so
        /// a failed load still sets it and is not retried on a later appearance.
        /// </summary>
        private int m_dataLoad = 0;

        public bool IsDataReUpdate { get; set; }
        private ObservableCollection<DeviceBaseModel> m_devicesList = new ObservableCollection<DeviceBaseModel>();
        private readonly ConcurrentDictionary<int, DeviceBaseModel> m_dictionary = new ConcurrentDictionary<int, DeviceBaseModel>();
        private int m_deviceId = 0;
        /// <summary>
        /// EditPoin_Tapped sets this. Entry_Confirm_Clicked refuses to submit while it is null, and
        /// it keeps the last edited point after the popup closes.
        /// </summary>
        DRANOROValvePoint m_currentValvePoint = null;

        public GatewaySubDeviceValvesPage(DeviceBaseModel device)
        {
            InitializeComponent();

            // Black at 0.7 alpha dims the page behind the popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            // Only the gateway's Id is kept; every load asks for the valve points under this Id.
            m_deviceId = device.Id;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDevices();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async Task RequestDevices()
        {
            try
            {
                var rst = await ApiClient.GetInstance().GetWaterFertilizerDeviceValvePointsAsync(m_deviceId);

                // On a non-zero status or a null result nothing changes, and the indicator keeps
                // showing.
                if (rst.Status == 0 && null != rst.Result)
                {
                    var arr = rst.Result;

                    if (m_dictionary.Keys != null)
                    {
                        // Clearing the source first makes the ListView drop its old rows before it
                        // binds the new result.
                        lvw_devices.ItemsSource = null;
                        lvw_devices.ItemsSource = arr;
                    }
                    else
                    {
                        lvw_devices.ItemsSource = null;
                    }
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                }
            }
            catch (Exception)
            {
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                // Any exception, network or otherwise, hides the indicator and shows the same
                // weak-network alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            device_popview.IsVisible = false;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag stop a double tap, or a tap combined with the hardware back
            // key, from popping two pages.
            lock (this)
            {
                if (!m_disposed)
                {
                    // PopAsync is not awaited, so the flag is set right away and a second tap
                    // finds it true.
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
                    // The first press is passed to the base handler, so the normal back navigation
                    // happens.
                    return base.OnBackButtonPressed();
                }
            }
            // Returning true marks later presses as handled, so nothing more is popped.
            return true;
        }

        private void ShowPopAddDevice(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            device_popview.IsVisible = bShow;
        }

        private async void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // The popup is hidden before validation, so on bad input the user has to reopen it
            // from the edit button.
            ShowPopAddDevice(false);

            var devName = device_name.Text;

            if (string.IsNullOrEmpty(devName))
            {
                DependencyService.Get<IMessage>().ShortAlert("设备名称输入有误，请重新输入");
                return;
            }

            var devFlow = device_flow.Text;
            float fValue = 0;
            if (string.IsNullOrEmpty(devFlow))
            {
                DependencyService.Get<IMessage>().ShortAlert("设备MAC输入有误，请重新输入");
                return;
            }
            // Flow text that isn't numeric leaves fValue at 0. For example, "abc" is sent as Flow
            // 0, and "12.5" is sent as 12.5f.
            if (BitUtils.IsNumeric(devFlow))
            {
                fValue = Convert.ToSingle(devFlow);
            }

            if (null == m_currentValvePoint)
            {
                DependencyService.Get<IMessage>().ShortAlert("请重新选择阀门测点");
                return;
            }

            DRANOROValvePointInput valvePoint = new DRANOROValvePointInput()
            {
                Name = devName,
                Flow = fValue
            };

            // The update targets the selected valve point's Id, not the gateway's m_deviceId.
            await RequestPostValvePoints(m_currentValvePoint.Id, valvePoint);
        }

        private async Task RequestPostValvePoints(int devId, DRANOROValvePointInput valvepoint)
        {
            try
            {
                var rstObj = await ApiClient.GetInstance().PutWaterFertilizerValvePointsAsync(devId, valvepoint);

                if (rstObj.Status == 0)
                {
                    ShowPopAddDevice(false);
                    // The list is reloaded before the success toast, so the new name and flow are
                    // already shown when the toast appears.
                    await RequestDevices();
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    return;
                }
                // On a non-zero status the server's own message is shown, and the list is not
                // reloaded.
                DependencyService.Get<IMessage>().ShortAlert(rstObj.Msg);
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            ShowPopAddDevice(false);
        }

        private void EditPoin_Tapped(object sender, EventArgs e)
        {
            // The popup opens before the sender is checked. If the tapped button's context is not
            // a valve point, the popup keeps its previous binding context and m_currentValvePoint
            // is unchanged.
            ShowPopAddDevice(true);

            var model = sender as ImageButton;
            if(null != model)
            {
                var point = model.BindingContext as DRANOROValvePoint;
                if(null != point)
                {
                    m_currentValvePoint = point;

                    device_popview.BindingContext = point;
                }
            }
        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Levels above 3 are refused. Level 4 sees the no-permission alert, and level 3 goes
            // on.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            var model = sender as ImageButton;
            // The point is found through the ViewCell two parents up, so the button must sit
            // inside a layout that is the cell's View, or the cast throws.
            ViewCell p = (ViewCell)model.Parent.Parent;
            if (null != p)
            {
                var device = p.BindingContext as DRANOROValvePoint;

                if (await DisplayAlert(string.Empty, "是否要删除设备?", "是", "否"))
                {
                    try
                    {
                        // The delete is keyed by the valve point's Id, and a success reloads the
                        // list before the toast.
                        var rstObj = await ApiClient.GetInstance().DeleteDevicesAsync(device.Id);
                        if (rstObj.Status == 0)
                        {
                            await RequestDevices();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                            return;
                        }
                        DependencyService.Get<IMessage>().ShortAlert(rstObj.Msg);
                    }
                    catch
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }
                }
            }
        }
    }
}
