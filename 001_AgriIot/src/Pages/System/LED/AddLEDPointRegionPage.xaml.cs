/*
 * Lets the user name an entry, pick a device and then one of that device's data points, and post
 * the point into the LED region given to the constructor under the page id. Devices and points are
 * listed in one shared popup overlay, which shows one list at a time. Tapping or focusing the
 * device and point fields opens the popup. Picking an item stores it in m_currentDevice or
 * m_currentPoint and closes the popup. A device must be chosen before points can load, because
 * PointInit needs its id. Save checks the user's level and the inputs, posts the point, and flags
 * the parent page to reload.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLEDPointRegionPage : ContentPage
    {

        //定义返回标志
        private bool m_disposed = false;
        //定义设备
        private DeviceBaseModel m_currentDevice = null;
        /// <summary>
        /// Backing list for the device popup, reused across loads: it is cleared and refilled, so
        /// it always holds the latest server reply in server order.
        /// </summary>
        private readonly List<DeviceBaseModel> m_dataList = new List<DeviceBaseModel>();

        //定义数据测点
        private readonly int m_id = 0;
        /// <summary>
        /// Set only by lvw_points_ItemSelected, and Save will not post while it is null; choosing
        /// another device does not reset it.
        /// </summary>
        private PointDataModel m_currentPoint = null;
        private RegionsGroup m_currentRegion = null;
        private ObservableCollection<RegionsGroup> m_regionGroup = new ObservableCollection<RegionsGroup>();
        /// <summary>
        /// The parent is told about changes through its IsDataReUpdate flag, not a callback, so it
        /// must read that flag when it reappears.
        /// </summary>
        private IDataUpdatable m_parentReload = null;

        /// <summary>
        /// group must not be null, since its Name is read below to fill the region label.
        /// </summary>
        public AddLEDPointRegionPage(int id, RegionsGroup group, ObservableCollection<RegionsGroup> regions, IDataUpdatable dataReload)
        {
            InitializeComponent();
            this.m_id = id;
            this.m_currentRegion = group;
            this.m_regionGroup = regions;
            this.m_parentReload = dataReload;
            this.lbl_region_name.Text = group.Name;

        }

        //设备列表
        public async Task GetDeviceGroupData()
        {
            try
            {
                ArrayResult<DeviceBrif> result = await ApiClient.GetInstance().GetDevicesCategoriesAsync(3);
                // Only status 0 with a non-null result refreshes the list; any other reply leaves
                // the previous devices shown.
                if (result.Status == 0 && result.Result != null)
                {
                    m_dataList.Clear();
                    foreach (var item in result.Result)
                    {
                        // Parsed times are rewritten in the 24-hour yyyy-MM-dd HH:mm:ss form so
                        // every row reads alike; a time that fails to parse shows the fixed
                        // fallback text instead.
                        bool bResult = DateTime.TryParse(item.Time, out DateTime dtRead);
                        var model = new DeviceBaseModel
                        {
                            Id = item.Id,
                            ComCode = item.ComCode,
                            Name = item.Name,
                            DeviceType = item.DeviceType,
                            LastDate = bResult ? dtRead.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                            Status = item.Status,
                            TypeId = item.TypeId,
                            DevImage = string.IsNullOrEmpty(item.Image) ? string.Empty : item.Image
                        };
                        m_dataList.Add(model);
                    }
                    // The same list instance is assigned again, so clearing ItemsSource first
                    // makes the ListView rebind; assigning an equal reference to a bindable
                    // property raises no change.
                    lvw_devices.ItemsSource = null;
                    lvw_devices.ItemsSource = m_dataList;
                }
                // Status -2 is treated as an expired login: the login flag is cleared and the
                // stack returns to the root page.
                if (result.Status == -2)
                {
                    //登出,回到首页
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including one from the alert or navigation, ends in the same
                // network message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //保存
        private async void SaveTimeDevice_Clicked(object sender, EventArgs e)
        {
            //应该等级为系统管理员
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // Checks run in the order name, device, point; the first failure shows its message and
            // returns without posting.
            string strName = entry_name.Text;
            if (string.IsNullOrEmpty(strName))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");
                return;
            }
            if (m_currentDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }
            if (m_currentPoint == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备数据点");
                return;
            }
            //直接添加测点到区域中
            try
            {
                // Only the name and point id are sent; the chosen device is not part of the
                // request.
                LedPointInput input = new LedPointInput
                {
                    Name = strName,
                    PointId = m_currentPoint.Id
                };
                Result result = await ApiClient.GetInstance().PostLEDRegionPoints(m_id, m_currentRegion.Id, input);
                if (result.Status == 0)
                {
                    // The flag is set before popping, so the parent sees it when it comes back
                    // into view.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    // A non-zero status still closes the page and then shows the server's message.
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception ex)
            {
                // On an exception the page stays open, so the user can try again with the same
                // input.
                DependencyService.Get<IMessage>().ShortAlert("网络信号差，请检查网络");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // m_disposed makes repeated back taps pop the page only once.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited: callers return at once and the list fills when
        /// the request finishes.
        /// </summary>
        private async void PointInit(int deviceId)
        {
            try
            {
                //重载数据，---清除以前设备信息
                ConcurrentDictionary<long, PointDataModel> pointDictionary = new ConcurrentDictionary<long, PointDataModel>();
                ArrayResult<IotPoint> result = await ApiClient.GetInstance().GetDevicePointsAsync(deviceId);
                if (result.Status == 0)
                {
                    var dataArray = result.Result;
                    if (dataArray != null)
                    {
                        pointDictionary.Clear();
                        // OrderNo keeps the server's order, because dictionary enumeration order
                        // is not guaranteed; three returned points get 1, 2 and 3 and are sorted
                        // back by that number below.
                        int i = 1;
                        foreach (var item in dataArray)
                        {
                            var model = new PointDataModel()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                SignalType = item.SignalType,
                                DataType = item.DataType,
                                RwMode = item.RwMode,
                                Value = item.Value,
                                Unit = item.Unit,
                                UpdateTime = item.UpdateTime,
                                DeviceTypeId = 18,
                                OrderNo=i++//测点按返回顺序排序显示
                            };
                            // TryAdd keeps the first point for a repeated Id and drops later ones,
                            // though the counter has already moved past them.
                            pointDictionary.TryAdd(model.Id, model);
                        }
                        lvw_points.ItemsSource = pointDictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Tapping the dimmed background closes whichever popup is open.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowDevicePopView(false);
            ShowPointPopView(false);
        }

        //设备
        private async void ShowDevicePopView(bool bShow)
        {
            // When showing, the device list is loaded before the overlay appears, so the popup
            // opens only after the request returns.
            if (bShow)
            {
                await GetDeviceGroupData();
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
                lvw_devices.IsVisible = true;
            }
            else 
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                lvw_devices.IsVisible = false;

            }
            // The points list is hidden in both branches, so the two lists never show together.
            lvw_points.IsVisible = false;
        }

        //测点
        private void ShowPointPopView(bool bShow)
        {
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
                lvw_points.IsVisible = true;
                // The overlay is made visible before the device check, so without a device the
                // popup still opens next to the prompt message.
                if (m_currentDevice != null)
                {
                    PointInit(m_currentDevice.Id);
                }
                else 
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                }
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                lvw_points.IsVisible = false;

            }
            // The devices list is hidden in both branches, so only the points list can show in
            // this popup.
            lvw_devices.IsVisible = false;
           
        }

        private void Device_Tapped(object sender, EventArgs e)
        {
            ShowDevicePopView(true);
        }
        private void Point_Tapped(object sender, EventArgs e)
        {
            ShowPointPopView(true);
        }

        /// <summary>
        /// The popup closes even when the selected item is not a device, for example a null
        /// selection.
        /// </summary>
        private void lvw_devices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceBaseModel model)
            {
                m_currentDevice = model;
                // The field shows the name followed by the device code in brackets, e.g.
                // Pump(0012).
                entry_device_name.Text = model.Name + "(" + model.ComCode + ")";
            }
            ShowDevicePopView(false);
        }

        private void lvw_points_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel model)
            {
                m_currentPoint = model;
                entry_point_name.Text = model.Name;
            }
            ShowPointPopView(false);
        }

        //设备选择
        private void CustomEntry_Focused_device(object sender, FocusEventArgs e)
        {
            //隐藏键盘
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Only CustomEntry senders open the popup; the keyboard is hidden because the field
            // acts as a picker, not a text input.
            if (sender is CustomEntry)
            {
                ShowDevicePopView(true);
            }
        }

        private void CustomEntry_Focused_point(object sender, FocusEventArgs e)
        {
            //隐藏键盘
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is CustomEntry)
            {
                ShowPointPopView(true);
            }
        }
    }
}
