/*
 * Edit page for one LED region point. It loads the device list and the chosen device's data points
 * from the API, and preselects the device, point and region that match the LedRegionPoint it was
 * given. The user can change each one through pop-up lists. On appearing, GetDeviceGroupData fills
 * m_dataList and m_deviceDict, and the point's DeviceCode then picks m_currentDevice, whose points
 * come from PointInit and are matched by name. The selection handlers overwrite m_currentDevice,
 * m_currentPoint and m_currentRegion, which SaveTimeDevice_Clicked checks and sends through
 * PutLEDRegionPoints. The three Show*PopView methods share one overlay (bgStack, groupStack,
 * groupView) and each toggles its own list inside it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LEDPointRegionDetailPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so repeated taps call PopAsync only once.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// LED id, sent as the first argument of PutLEDRegionPoints.
        /// </summary>
        private readonly int m_id;
        private DeviceBaseModel m_currentDevice;
        private PointDataModel m_currentPoint;
        /// <summary>
        /// Device list bound to lvw_devices; when it is empty, ShowDevicePopView reloads it before
        /// opening the picker.
        /// </summary>
        private readonly List<DeviceBaseModel> m_dataList = new List<DeviceBaseModel>();
        private RegionsGroup m_currentRegion;
        private ObservableCollection<RegionsGroup> m_regionGroup = new ObservableCollection<RegionsGroup>();
        /// <summary>
        /// Devices keyed by ComCode for the lookup in OnAppearing; TryAdd keeps the first device
        /// when two share a code.
        /// </summary>
        private Dictionary<string, DeviceBaseModel> m_deviceDict = new Dictionary<string, DeviceBaseModel>();
        /// <summary>
        /// Its IsDataReUpdate is set to true only after a successful save.
        /// </summary>
        private IDataUpdatable m_parentReload;

        /// <summary>
        /// The point being edited; its Id, DeviceCode, PointName, Region and names seed the form
        /// and the save call.
        /// </summary>
        private LedRegionPoint m_point;

        /// <summary>
        /// Only stores its arguments; nothing is fetched until OnAppearing. regionGroups is kept as
        /// the caller's own collection reference.
        /// </summary>
        public LEDPointRegionDetailPage(int ledId, LedRegionPoint point,
            ObservableCollection<RegionsGroup> regionGroups, IDataUpdatable dataReload)
        {
            InitializeComponent();

            m_id = ledId;
            m_point = point;
            m_regionGroup = regionGroups;
            m_parentReload = dataReload;
        }

        /// <summary>
        /// Runs on every appearance, so the lists reload and the entry texts are reset to m_point's
        /// values each time.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();


            // Must finish first, because the device lookup below reads m_deviceDict, which this
            // call fills.
            await GetDeviceGroupData();


            // If no device has this code, m_currentDevice keeps its earlier value (null on first
            // show) and no points are loaded, so saving stops at the device check.
            if( m_deviceDict.TryGetValue(m_point.DeviceCode, out var v))
            {
                m_currentDevice = v;

                var pointList = await PointInit(m_currentDevice.Id);
                lvw_points.ItemsSource = pointList;
                foreach (var p in pointList)
                {
                    // Picks the first point whose Name equals the stored PointName; with no match
                    // m_currentPoint is left unchanged.
                    if (p.Name.Equals(m_point.PointName))
                    {
                        m_currentPoint = p;
                        break;
                    }
                }
            }

            // Linear search for the group whose Id equals the point's region number.
            foreach (var t in m_regionGroup)
            {
                if (m_point.Region == t.Id)
                {
                    m_currentRegion = t;
                    break;
                }
            }

            entry_name.Text = m_point.Name;
            entry_device_name.Text = m_point.DeviceName;
            entry_point_name.Text = m_point.PointName;
            // The label is built from the region number here, whereas picking a region later shows
            // the group's Name instead.
            entry_region_name.Text ="第" + m_point.Region.ToString() + "行";
        }

        public async Task GetDeviceGroupData()
        {
            try
            {
                // The dictionary is cleared before the request, but m_dataList only once a
                // non-null result arrives, so a failed call leaves the dictionary empty while the
                // list keeps old devices.
                m_deviceDict.Clear();

                var deviceC = await ApiClient.GetInstance().GetDevicesCategoriesAsync(3);
                // Status 0 means success, and -2 means the session expired, which marks the user
                // logged out and returns to the root page; any other status leaves the lists as
                // they were.
                if (deviceC.Status == 0)
                {
                    if (deviceC.Result != null)
                    {
                        m_dataList.Clear();
                        foreach (var t in deviceC.Result)
                        {
                            // Time is reformatted as yyyy-MM-dd HH:mm:ss when it parses, otherwise
                            // a fixed fallback string is used; a null or empty Image becomes
                            // string.Empty.
                            var deviceModel = new DeviceBaseModel
                            {
                                Id = t.Id,
                                ComCode = t.ComCode,
                                Name = t.Name,
                                DeviceType = t.DeviceType,
                                LastDate = DateTime.TryParse(t.Time, out var lastTime) ? lastTime.ToString("yyyy-MM-dd HH:mm:ss") : "1975-01-01 00:00:00",
                                Status = t.Status,
                                TypeId = t.TypeId,
                                DevImage = string.IsNullOrEmpty(t.Image) ? string.Empty : t.Image
                            };

                            m_dataList.Add(deviceModel);
                            m_deviceDict.TryAdd(t.ComCode, deviceModel);
                        }

                        // Setting null first forces the ListView to rebind, since the same List
                        // instance is reassigned and List raises no change events.
                        lvw_devices.ItemsSource = null;
                        lvw_devices.ItemsSource = m_dataList;
                    }
                }
                else if (deviceC.Status == -2)
                {
                    await DisplayAlert("", "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }


            }
            catch (Exception e)
            {

                // Any exception, network or otherwise, ends in this short toast and the method
                // returns normally.
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取设备数据点
        /// </summary>
        /// <returns></returns>
        private async Task<List<PointDataModel>> PointInit(int deviceId)
        {
            // The result is never null: a failed call, a non-zero status or a null result all
            // return this empty list.
            var pointList = new List<PointDataModel>();
            try
            {
                // Points are keyed by Id, so a repeated Id keeps its first entry. OrderNo is
                // assigned before TryAdd, so a dropped duplicate still uses up a number: ids 5, 5,
                // 7 get orders 1 and 3.
                var pointDictionary = new ConcurrentDictionary<long, PointDataModel>();
                var pointResult = await ApiClient.GetInstance().GetDevicePointsAsync(deviceId);
                if (pointResult.Status == 0)
                {
                    if (pointResult.Result != null)
                    {
                        pointDictionary.Clear();
                        int no = 1;
                        foreach (var t in pointResult.Result)
                        {
                            var model = new PointDataModel
                            {
                                Id = t.Id,
                                Name = t.Name,
                                SignalType = t.SignalType,
                                DataType = t.DataType,
                                RwMode = t.RwMode,
                                Value = t.Value,
                                Unit = t.Unit,
                                UpdateTime = t.UpdateTime,
                                DeviceTypeId = 18,
                                OrderNo = no++
                            };

                            pointDictionary.TryAdd(model.Id, model);
                        }


                        // Sorting by OrderNo restores the API order, which enumerating the
                        // dictionary does not promise.
                        pointList = pointDictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    }
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            return pointList;
        }

        /// <summary>
        ///     保存数据到服务器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SaveTimeDevice_Clicked(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused before any checks.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert("", "您无权限进行此操作", "确定");
                return;
            }

            // The checks run in order: name, device, point, region. The first one that fails shows
            // its message and stops the save.
            var name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                await DisplayAlert("", "请输入名称", "确定");
                return;
            }

            if (m_currentDevice == null)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("请选择设备");
                return;
            }


            if (m_currentPoint == null)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("请选择设备数据点");
                return;
            }

            if (m_currentRegion == null)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("请选择分区");
                return;
            }

        
            try
            {
                // Sends the LED id, the newly chosen region id and the edited point's own Id, with
                // a body holding the new name and the selected point's Id.
                var result = await ApiClient.GetInstance().PutLEDRegionPoints(m_id, m_currentRegion.Id,m_point.Id, new LedPointInput
                {
                    Name = name, PointId = m_currentPoint.Id
                });

                // The page is popped whether or not the server accepts the change; only success
                // flags the parent for reload, and failure shows the server's Msg.
                if (result.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<Serve.IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    await Navigation.PopAsync();
                    DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception exception)
            {
                // On an exception the page stays open with the user's choices intact.
                DependencyService.Get<Serve.IMessage>().ShortAlert("网络信号差，请检查网络");
            }
        }

        /// <summary>
        ///     关闭页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // PopAsync is started but not awaited; the flag is set under the lock so a second tap
            // sees it and does nothing.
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
        /// Each hide call also hides the other two lists, so together these close the overlay and
        /// every picker.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowDevicePopView(false);
            ShowPointPopView(false);
        }

        /// <summary>
        /// async void, so callers do not wait; with an empty device list the overlay appears only
        /// after the reload finishes. The point and region lists are always hidden.
        /// </summary>
        private async void ShowDevicePopView(bool bShow)
        {
            if (bShow)
            {
                if (m_dataList.Count == 0)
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

            lvw_points.IsVisible = false;
            lvw_regions.IsVisible = false;
        }

        private void ShowPointPopView(bool bShow)
        {
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
                lvw_points.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                lvw_points.IsVisible = false;
            }

            lvw_devices.IsVisible = false;
            lvw_regions.IsVisible = false;
        }

        private void ShowRegionPopView(bool bShow)
        {
            if (bShow)
            {
                // Rebinds the region list each time it opens; a null collection leaves the
                // previous binding in place.
                if (m_regionGroup!=null) lvw_regions.ItemsSource = m_regionGroup;

                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
                lvw_regions.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                lvw_regions.IsVisible = false;
            }

            lvw_points.IsVisible = false;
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

        private void Region_Tapped(object sender, EventArgs e)
        {
            ShowRegionPopView(true);
        }

        /// <summary>
        /// Choosing a device loads its points and preselects the first one through UpdatePoints,
        /// while the overlay closes at once, before those points arrive.
        /// </summary>
        private void lvw_devices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is DeviceBaseModel device)
            {
                m_currentDevice = device;
                // Shown as Name(ComCode), unlike the initial text, which comes from
                // m_point.DeviceName.
                entry_device_name.Text = $"{device.Name}({device.ComCode})";

                UpdatePoints(device);
            }

            ShowDevicePopView(false);
        }

        private async void UpdatePoints(DeviceBaseModel device)
        {
            if (device != null)
            {
                // Reads m_currentDevice rather than the argument; they are the same object here
                // because the handler assigns it first.
                var points = await PointInit(m_currentDevice.Id);
                lvw_points.ItemsSource = points;
                // If the device has no points, m_currentPoint and its label keep their previous
                // values.
                if (points != null && points.Count > 0)
                {
                    m_currentPoint = points[0];
                    entry_point_name.Text = m_currentPoint.Name;
                }
            }
            else
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("请选择设备");
            }
        }

        private void lvw_points_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel point)
            {
                m_currentPoint = point;
                entry_point_name.Text = point.Name;
            }

            ShowPointPopView(false);

        }

        private void lvw_regins_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is RegionsGroup point)
            {
                m_currentRegion = point;
                // From here on the region label shows the group's Name rather than the numeric
                // form set in OnAppearing.
                entry_region_name.Text = point.Name;
            }

            ShowRegionPopView(false);

        }

        /// <summary>
        /// Hiding the soft keyboard on focus makes the entry act as a picker that opens the region
        /// list.
        /// </summary>
        private void CustomEntry_Focused_region(object sender, FocusEventArgs e)
        {
            var keyboardHelper = DependencyService.Get<Serve.IKeyboardHelper>();
            keyboardHelper.HideKeyboard();
            if (sender is Views.CustomEntry)
                ShowRegionPopView(true);
        }

        /// <summary>
        /// Same picker behaviour for the device entry.
        /// </summary>
        private void CustomEntry_Focused_device(object sender, FocusEventArgs e)
        {
            var keyboardHelper = DependencyService.Get<Serve.IKeyboardHelper>();
            keyboardHelper.HideKeyboard();
            if (sender is Views.CustomEntry)
                ShowDevicePopView(true);
        }

        /// <summary>
        /// Same picker behaviour for the point entry; it shows whatever points were last loaded.
        /// </summary>
        private void CustomEntry_Focused_point(object sender, FocusEventArgs e)
        {
            var keyboardHelper = DependencyService.Get<Serve.IKeyboardHelper>();
            keyboardHelper.HideKeyboard();
            if (sender is Views.CustomEntry)
                ShowPointPopView(true);
        }
    }
}
