/*
 * Builds the page for adding a data statistic: the user types a name, picks a point from a popup
 * list, and Save posts the statistic through ApiClient, sets the parent's reload flag and pops
 * back. The constructor starts an unawaited load of devices filtered by "TypeId > 0" into
 * m_allDevices, and every OnAppearing reloads the full point list into m_orgPointList. The overlay
 * panels (groupStack for devices, pointStack for points, conditionStack for conditions) sit over
 * bgStack and groupView; each Update*View helper opens one panel and hides the others, and tapping
 * the backdrop hides them all. m_selectPoint, set by tapping a row in the point list, feeds the
 * device-point request, the point-list filter and the save call.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Statistic
{
    /// <summary>
    /// 添加数据统计界面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDataStatisticPage : ContentPage
    {
        /// <summary>
        /// 对象是否释放
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Choices shown in condition_listview; the chosen item's position in this list becomes
        /// m_condition_index, and the list's count sizes the popup.
        /// </summary>
        private readonly List<ConditionName> m_conditionNames = new List<ConditionName>();
        /// <summary>
        /// Told to reload through IsDataReUpdate after a successful save, so it refreshes when it
        /// reappears.
        /// </summary>
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// Position of the chosen condition in m_conditionNames; -1 means none, which
        /// Device_Focused rejects. IndexOf also yields -1 if the selected item is not in the list.
        /// </summary>
        private int m_condition_index = -1;
 
        private List<LinkPoint> m_linkPoints = new List<LinkPoint>();

        /// <summary>
        /// Point last tapped in more_point_listview; null until then, and OneEntry2_Focused stops
        /// with a prompt while it is null.
        /// </summary>
        private PointEx m_selectPoint;
         
        /// <summary>
        /// All points from GetPointAsync(null); cleared and refilled by each RequestPoints, then
        /// filtered by Device_Focused and Query.
        /// </summary>
        private List<IotDevicePoint> m_orgPointList = new List<IotDevicePoint>();

        /// <summary>
        /// Devices loaded by DealwithData; this page only appends to it, and OneEntry_Focused binds
        /// it to dev_listview.
        /// </summary>
        private readonly List<DeviceTypeModel> m_allDevices = new List<DeviceTypeModel>();
 
        public AddDataStatisticPage(IDataUpdatable dataReload)
        {
            InitializeComponent();
            // Subscribed before any typing so that the first text change can enable Save.
            lbl_entryName.TextChanged += EdtValue_TextChanged;
            m_parentReload = dataReload;
            // Not awaited because DealwithData is async void: the constructor returns at once and
            // m_allDevices fills in later.
            DealwithData("TypeId > 0");
        }


        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change while Save is disabled does anything; later keystrokes skip
            // this branch.
            if (btnSave.IsEnabled == false)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, including a return from another page, so the point list is
            // fetched again each time.
            await RequestPoints();
        }
 

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // With the lock and the m_disposed flag, repeated back taps pop the page only once;
            // after the first tap the handler does nothing.
            lock (this)
            {
                if (m_disposed == false)
                { 
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await AddTrigger();
        }

        /// <summary>
        /// 设备数据显示
        /// </summary>
        /// <param name="show"></param>
        private void UpdateDevDataView(bool show)
        {
            // show=true opens the device panel with its backdrop. In both cases the point and
            // condition panels are hidden so only one popup is open.
            if (show)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        /// <summary>
        /// 点位数据显示
        /// </summary>
        /// <param name="show"></param>
        private void UpdatePointDataView(bool show)
        {
            // Opens or closes the point panel; the device and condition panels are always hidden.
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                more_point_listview.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
            } 
            groupStack.IsVisible = false; 
            conditionStack.IsVisible = false;
        }

        /// <summary>
        /// 点位数据更多显示
        /// </summary>
        /// <param name="show"></param>
        private void UpdateMorePointDataView(bool show)
        {
            // Sets the same visibility as UpdatePointDataView, for the point list opened by
            // AddPoint_Click and closed by a row tap.
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                more_point_listview.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
            }
            groupStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        /// <summary>
        /// 条件数据显示
        /// </summary>
        /// <param name="show"></param>
        private void UpdateConditionDataView(bool show)
        {
            // Opens or closes the condition panel; the device and point panels are always hidden.
            if (show)
            {
                bgStack.IsVisible = true;
                conditionStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                conditionStack.IsVisible = false;
                groupView.IsVisible = false;
            }

            groupStack.IsVisible = false;
            pointStack.IsVisible = false;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {  
            // Tapping the backdrop closes whichever panel is open by hiding every overlay.
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            groupView.IsVisible = false;
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        private void Device_Focused(object sender, FocusEventArgs e)
        {
            // The panel opens before the condition check, so without a condition it stays open,
            // showing what dev_listview last held, and a toast asks for a condition.
            UpdateDevDataView(true);
            if(m_condition_index < 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
                return;
            }

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            // Cleared first so that an empty m_orgPointList leaves the list empty instead of
            // showing earlier results.
            dev_listview.ItemsSource = null;
            if (m_orgPointList.Count > 0)
            {
                IEnumerable<IotDevicePoint> result = null;
                // Condition 0 keeps points with RwMode 0 and SignalType 0, condition 1 those with
                // RwMode 0 and SignalType 1. For example, a point with RwMode 0 and SignalType 1
                // appears only under condition 1. Only these two indexes have a filter.
                switch (m_condition_index)
                {
                    case 0:
                        result = m_orgPointList.Where(item => item.RwMode == 0 && item.SignalType == 0);
                        break;
                    case 1:
                        result = m_orgPointList.Where(item => item.RwMode == 0 && item.SignalType == 1);
                        break; 
                }
                dev_listview.ItemsSource = result.ToList(); 
            }
        }
        private void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateDevDataView(false);
            // Clearing the selection lets the same row be picked again, since ItemSelected fires
            // only when the selection changes.
            dev_listview.SelectedItem = null;
        }

        private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            condition_listview.ItemsSource = m_conditionNames;
            // Sizes the list to fit its rows exactly: a RowHeight of 44 with 3 conditions gives
            // 132.
            condition_listview.HeightRequest = condition_listview.RowHeight * m_conditionNames.Count; 

            UpdateConditionDataView(true);
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            m_condition_index = m_conditionNames.IndexOf(e.SelectedItem as ConditionName);
            UpdateConditionDataView(false);
        }
         
        private async Task AddTrigger()
        {
            //权限判断
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            var txtName = lbl_entryName.Text;
            // Only null or empty text is caught here; a name of spaces passes and is sent trimmed
            // to an empty string.
            if (string.IsNullOrEmpty(txtName))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入统计名称");
                return;
            }
           
            try
            {
                // Device and point fields come from m_selectPoint; the remaining arguments are
                // fixed: 0, 0, three empty strings and 1.
                var result = await ApiClient.GetInstance().PostStatisticsAsync(txtName.Trim(),
                                                                            m_selectPoint.DeviceId,
                                                                            m_selectPoint.DeviceName,
                                                                            m_selectPoint.Id,
                                                                            m_selectPoint.Name,
                                                                            0,
                                                                            0,
                                                                            "",
                                                                            "",
                                                                            "",
                                                                            1); 
                // Status 0 means success; any other status shows the server's Msg and keeps the
                // page open.
                if (result.Status == 0)
                {
                    // Set before popping so the parent finds the flag when it appears again.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception from this block gets the same network-error toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //请求数据点
        private async Task RequestPoints()
        {
            try
            {
                // Cleared before the request, so a failed request leaves the list empty rather
                // than stale.
                m_orgPointList.Clear();   
                var pointResult = await ApiClient.GetInstance().GetPointAsync(null);
                if (pointResult.Status == 0)
                {
                    foreach (var item in pointResult.Result)
                    {
                        m_orgPointList.Add(item);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(pointResult.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Public but async void, so callers cannot await it; a second call appends the same
        /// devices again.
        /// </summary>
        public async void DealwithData(string where)
        {
            try
            {
                var deviceResult = await ApiClient.GetInstance().GetDevicesWhereAsync(where);
                // A zero status with a null Result goes to the else branch and shows Msg.
                if (deviceResult.Status == 0 && deviceResult.Result != null)
                {
                    var devices = deviceResult.Result;
                    if (devices.Length > 0)
                    {
                        foreach (var item in devices)
                        {
                            // Time goes through Convert.ToDateTime and is stored as "yyyy-MM-dd
                            // HH:mm:ss" text.
                            m_allDevices.Add(new DeviceTypeModel
                            {
                                Id = item.Id,
                                ComCode = item.ComCode,
                                Name = item.Name,
                                TypeId = item.TypeId,
                                DeviceType = item.DeviceType,
                                LastDate = Convert.ToDateTime(item.Time).ToString("yyyy-MM-dd HH:mm:ss"),
                                Status = item.Status
                            });
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(deviceResult.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //设备点位数据 ,点击数据显示点位
        private async Task RequestDevicePointsData(int id)
        {
            try
            {
                // On success each returned point is copied into a PointDataModel and the point
                // panel shows that list.
                var pointsResult = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                if (pointsResult.Status == 0)
                {
                    var points = new List<PointDataModel>();
                    var pointItems = pointsResult.Result;
                    if (pointItems != null)
                    {
                        foreach (var item in pointItems)
                        {
                            points.Add(new PointDataModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                SignalType = item.SignalType,
                                DataType = item.DataType,
                                RwMode = item.RwMode,
                                Value = item.Value,
                                Unit = item.Unit,
                                UpdateTime = item.UpdateTime
                            });
                        }
                        UpdatePointDataView(true);
                        more_point_listview.ItemsSource = points;
                    }
                }
                else if (pointsResult.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        private void OneEntry_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            UpdateDevDataView(true);
            // Bound directly to the shared list, which may still be filling if DealwithData has
            // not finished.
            dev_listview.ItemsSource = m_allDevices;
        }

        //点位数据
        private async void OneEntry2_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if(m_selectPoint == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }

            // Sends m_selectPoint.Id, the point's own Id rather than its DeviceId; the point panel
            // is opened afterwards whatever the request returned.
            await RequestDevicePointsData(m_selectPoint.Id);
            UpdatePointDataView(true);
        }

        private async void AddPoint_Click(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // The points are fetched only if OnAppearing's load left the list empty.
            if (m_orgPointList.Count == 0)
            {
                await RequestPoints();
            }
            // Setting null first forces the list to rebind even when Query hands back the same
            // m_orgPointList instance.
            more_point_listview.ItemsSource = null;
            more_point_listview.ItemsSource = Query();
            UpdateMorePointDataView(true);
        }

        //取差集
        private IEnumerable<IotDevicePoint> Query()
        {
            if (m_selectPoint != null)
            {
                // Removes every item for which m_selectPoint.Equals returns true; with no
                // selection the full list itself is returned.
                return m_orgPointList.Where(item => m_selectPoint.Equals(item)==false).ToList();
            }
            else
            {
                return m_orgPointList;
            }
        }

        private void more_point_listview_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Only PointEx items change the selection; other items are ignored, but the panel
            // still closes.
            var selpoint = e.Item as PointEx;
            if(selpoint != null)
            {
                m_selectPoint = selpoint;
                // The label reads DeviceName(DeviceCode)Name, e.g. "Pump(P01)Flow".
                one_entry_ld2.Text = $"{selpoint.DeviceName}({selpoint.DeviceCode}){selpoint.Name}";           
            }
            UpdateMorePointDataView(false);
        }
    }
}
