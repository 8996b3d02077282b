/*
 * Lets the user build an alarm trigger for the device `m_deviceId` and post it to the server. The
 * trigger has a name, a condition, one point, the parameters A and B, and an alarm level. Each
 * time the page appears it reloads the device's control points and then its sensor points. The
 * chosen condition index decides which of the two lists feeds the point picker, so a condition
 * must be picked before a point. The overlay panels share `bgStack` and `groupView`, and the
 * Update*View methods switch between them. One condition list shows both conditions and alarm
 * levels, and `m_clickedCondition` says which one is showing. After a successful add, the parent's
 * `IsDataReUpdate` flag is set and the page is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Common;
using AgriIot.Serve;
using AgriIot.DataLogic;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Utils;
using System.Threading.Tasks;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDRANOROTriggerPage : ContentPage
    {
        /// <summary>
        /// Device id passed to every API call made by this page.
        /// </summary>
        private int m_deviceId;
        /// <summary>
        /// Set once the back button has popped the page, so repeated taps pop only once.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// -1 means no condition has been chosen yet. Otherwise it is the row position in
        /// `m_conditionNames`, which `AddTrigger` uses to look up the condition Id.
        /// </summary>
        private int m_condition_index = -1;

        /// <summary>
        /// Sorted by Id so that row positions line up with the index cases used in `Device_Focused`
        /// and `AddTrigger`.
        /// </summary>
        private readonly List<ConditionName> m_conditionNames;
        /// <summary>
        /// Alarm levels, shown in the same `condition_listview` as the conditions.
        /// </summary>
        private readonly List<ConditionName> m_alarmLevels;
        List<LinkPoint> m_linkPoints = new List<LinkPoint>();

        /// <summary>
        /// Filled by the two Request methods when the page appears; replaced by a new list on
        /// success.
        /// </summary>
        private List<PointIdentity> m_sensorDevicePoint = new List<PointIdentity>();
        private List<PointIdentity> m_controlDevicePoint = new List<PointIdentity>();

        /// <summary>
        /// Points currently offered in the picker, rebuilt from the control or sensor list each
        /// time the picker opens.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        /// <summary>
        /// Points ticked in the multi-select panel that are still waiting for confirm or cancel.
        /// </summary>
        private List<PointIdentity> m_selectPoints = new List<PointIdentity>();
        /// <summary>
        /// Points kept by confirm; `Query` hides these from later multi-select lists.
        /// </summary>
        private List<PointIdentity> m_finalSelectPoints = new List<PointIdentity>();

        /// <summary>
        /// Chosen point; null until one is picked, and reset whenever the condition changes.
        /// `AddTrigger` requires it.
        /// </summary>
        private PointIdentity m_firstDevice;

        /// <summary>
        /// Chosen alarm level; its Id is sent as `AlarmLevel`, and `AddTrigger` refuses to continue
        /// while it is null.
        /// </summary>
        private ConditionName m_selLevel;

        /// <summary>
        /// Told to reload through `IsDataReUpdate` after a successful add.
        /// </summary>
        private IDataUpdatable m_parentReload;

        /// <summary>
        /// True while the shared list shows conditions, false while it shows alarm levels.
        /// </summary>
        private bool m_clickedCondition = false;

        public AddDRANOROTriggerPage(int devId, IDataUpdatable dataReload)
        {
            InitializeComponent();
            m_deviceId = devId;

            m_conditionNames = ComConstants.DRANORO_Alarm_dictValues.Values.OrderBy(item => item.Id).ToList();
            m_alarmLevels = ComConstants.DRANORO_Alarm_Levels.Values.OrderBy(item => item.Id).ToList();
            // Typing in the name entry turns on the Save button.
            lbl_entryName.TextChanged += EdtValue_TextChanged;

            m_parentReload = dataReload;
        }

        /// <summary>
        /// Runs on every appearance, so both point lists are fetched again. The control request
        /// finishes before the sensor request starts.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await RequestControlPointData();
            await RequestSensorPointData();
        }

        /// <summary>
        /// Only the first change does anything: it turns the button white and enables it. Later
        /// changes find it already enabled.
        /// </summary>
        void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag together stop a second pop if the back button is tapped again
            // before navigation finishes.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            await AddTrigger();
        }

        /// <summary>
        /// Each Update*View method shows its own panel plus the shared background, and always hides
        /// the other panels, so at most one picker is visible.
        /// </summary>
        void UpdateDevDataView(bool show)
        {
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
        /// Single-select point mode: the confirm/cancel buttons and the multi-select list are
        /// hidden.
        /// </summary>
        void UpdatePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;

                stack_btn.IsVisible = false;
                more_point_listview.IsVisible = false;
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
        /// Multi-select mode: the same point panel, but with the buttons and `more_point_listview`
        /// shown.
        /// </summary>
        void UpdateMorePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;

                stack_btn.IsVisible = true;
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

        void UpdateConditionDataView(bool show)
        {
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

        /// <summary>
        /// Tapping the background closes every panel and leaves all selections unchanged.
        /// </summary>
        void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            groupView.IsVisible = false;
            pointStack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        void Device_Focused(object sender, FocusEventArgs e)
        {
            if (m_condition_index < 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
                return;
            }

            UpdateDevDataView(true);

            // Cleared so that opening the picker again does not stack up duplicates.
            m_orgPointList.Clear();

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            dev_listview.ItemsSource = null;

            // Example: index 0 or 1 offers control points, and indexes 2 through 6 offer sensor
            // points. Any other index leaves the list empty.
            switch (m_condition_index)
            {
                case 0:
                case 1:
                    {
                        m_orgPointList.AddRange(m_controlDevicePoint);
                    }
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                    {
                        m_orgPointList.AddRange(m_sensorDevicePoint);
                    }
                    break;
            }

            // `ToList` hands the view its own list, so clearing `m_orgPointList` later does not
            // empty the list on screen.
            dev_listview.ItemsSource = m_orgPointList.ToList();
        }

        void Level_Focused(object sender, FocusEventArgs e)
        {
            // Marks the shared list as showing levels before it is filled with `m_alarmLevels`.
            m_clickedCondition = false;
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            UpdateConditionDataView(true);

            dev_listview.ItemsSource = null;
            condition_listview.ItemsSource = m_alarmLevels;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Closes the picker first, then records the choice.
            UpdateDevDataView(false);

            if (e.SelectedItem is PointIdentity pi)
            {
                m_firstDevice = pi;
                device_entry_ld1.Text = m_firstDevice.DeviceName + "[" + m_firstDevice.DeviceCode + "] -" + m_firstDevice.Name;
            }

            // Clearing the selection lets the same row be picked again. The event this raises
            // carries a null item, which the type test above skips.
            dev_listview.SelectedItem = null;
        }

        /// <summary>
        /// Shows `entry_a` when the condition name contains the letter 'A' and `entry_b` when it
        /// contains 'B'. For example, a name containing both shows both entries, and a name
        /// containing neither hides both.
        /// </summary>
        void UpdateParam12(int index)
        {
            if (m_conditionNames == null)
            {
                entry_a.IsVisible = false;
                entry_b.IsVisible = false;
                return;
            }

            var obj = m_conditionNames[index];
            if (obj != null)
            {
                if (obj.Name.Contains('A'))
                {
                    entry_a.IsVisible = true;
                }
                else
                {
                    entry_a.IsVisible = false;
                }

                if (obj.Name.Contains('B'))
                {
                    entry_b.IsVisible = true;
                }
                else
                {
                    entry_b.IsVisible = false;
                }
            }
        }

        void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            m_clickedCondition = true;

            condition_listview.ItemsSource = m_conditionNames;
            // Sizes the list to fit every row. For example, a row height of 40 and six conditions
            // gives 240.
            condition_listview.HeightRequest = (int)condition_listview.RowHeight * m_conditionNames.Count;

            UpdateConditionDataView(true);
        }

        void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateConditionDataView(false);

            if (e.SelectedItem is ConditionName cn)
            {
                if (m_clickedCondition == true)
                {
                    // A new condition may draw on a different point list, so the earlier point is
                    // dropped.
                    m_firstDevice = null;
                    device_entry_ld1.Text = "";

                    // The row position equals the index in `m_conditionNames` because that list is
                    // the one bound while this flag is set.
                    m_condition_index = e.SelectedItemIndex;//条件类型
                    UpdateParam12(m_condition_index);

                    lbl_condition.Text = cn.Name;

                    m_clickedCondition = false;
                }
                else
                {
                    // Level branch, reached when the list was opened from `Level_Focused`.
                    m_selLevel = cn;
                    alarm_entry_level.Text = m_selLevel.Name;
                }
            }
        }

        /// <summary>
        /// Checks run in order: permission, name, point, condition, A/B relation, then level. The
        /// first failure shows a message and stops before any request is sent.
        /// </summary>
        private async Task AddTrigger()
        {
            // Users whose `Level` is above 3 get a dialog and nothing is sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            string name = lbl_entryName.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入联动设置名称");
                return;
            }
            if (m_firstDevice == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择设备");
                return;
            }

            if (string.IsNullOrEmpty(lbl_condition.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择触发条件");
                return;

            }

            int cdtn = m_conditionNames[m_condition_index].Id;
            // Empty or non-numeric entries stay 0. For example, "12.5" becomes 12.5 and "abc"
            // becomes 0.
            double paramA = 0;
            double paramB = 0;

            var paramAStr = entry_a.Text;
            if (paramAStr != null && BitUtils.IsNumeric(paramAStr))
            {
                paramA = Convert.ToDouble(paramAStr);
            }
            var paramBStr = entry_b.Text;
            if (paramBStr != null && BitUtils.IsNumeric(paramBStr))
            {
                paramB = Convert.ToDouble(paramBStr);
            }

            // For condition index 1, A may not exceed B. A=10 with B=5 is rejected; A=5 with B=5
            // passes.
            if (m_condition_index == 1)
            {
                if (paramA > paramB)
                {
                    DependencyService.Get<IMessage>().ShortAlert("AB数值关系不合法");
                    return;
                }
            }

            if (m_selLevel == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择报警级别");
                return;
            }

            // Any exception from the request or the navigation is reported as a network problem.
            try
            {
                // The name is trimmed and the status is always sent as 1.
                var data = new DRANOROTrigger
                {
                    Name = name.Trim(),
                    DeviceCode = m_firstDevice.DeviceCode,
                    DeviceName = m_firstDevice.DeviceName,
                    PointRegister = m_firstDevice.Register,
                    PointName = m_firstDevice.Name,
                    Cdtn = cdtn,
                    ParamA = paramA,
                    ParamB = paramB,
                    Status = 1,
                    AlarmLevel = m_selLevel.Id
                };

                Result result = await ApiClient.GetInstance().AddWaterFertilizerTriggerAsync(m_deviceId, data);
                // A status of 0 means success. The parent flag is set before popping so the parent
                // sees it when it reappears.
                if (result.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;

                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    // On any other status, the server's message is shown.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void AddPoint_Click(object sender, EventArgs e)
        {
            // Discards earlier ticks, then lists only points not already kept. Setting
            // `ItemsSource` to null first makes the view rebuild its rows.
            m_selectPoints.Clear();

            more_point_listview.ItemsSource = null;
            more_point_listview.ItemsSource = Query();

            UpdateMorePointDataView(true);
        }

        /// <summary>
        /// With nothing kept yet it returns `m_orgPointList` itself. Otherwise it returns a new
        /// list without the kept points, compared with `PointIdentity` equality.
        /// </summary>
        IEnumerable<PointIdentity> Query()
        {
            if (m_finalSelectPoints.Count > 0)
            {
                return m_orgPointList.Where(item => !m_finalSelectPoints.Contains(item)).ToList();
            }

            return m_orgPointList;
        }

        void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                // Adds the ticked points to the kept set, then clears the pending ticks in both
                // cases.
                m_finalSelectPoints.AddRange(m_selectPoints);
            }

            m_selectPoints.Clear();
            UpdateMorePointDataView(false);
        }

        void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel throws away the ticks and keeps the kept set as it was.
            m_selectPoints.Clear();
            UpdateMorePointDataView(false);
        }

        async Task RequestControlPointData()
        {
            try
            {
                // Cleared first, so a failed or empty response leaves no points from an earlier
                // load.
                m_controlDevicePoint.Clear();

                var response = await ApiClient.GetInstance().GetWaterFertilizerControlPointsPLCAsync(m_deviceId);
                if (response.Status == 0)
                {
                    var arr = response.Result;
                    if (arr != null)
                    {
                        m_controlDevicePoint = arr.ToList();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task RequestSensorPointData()
        {
            try
            {
                // Same pattern as the control request, but for sensor points.
                m_sensorDevicePoint.Clear();

                var response = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsPLCAsync(m_deviceId);
                if (response.Status == 0)
                {
                    if (response.Result != null)
                    {
                        var arr = response.Result;
                        if (arr != null)
                        {
                            m_sensorDevicePoint = arr.ToList();
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Each checkbox's `BindingContext` is its point. Ticking adds it to the pending set
            // and unticking removes it.
            var checkBox = sender as CheckBox;

            if (checkBox.BindingContext is PointIdentity item)
            {
                if (checkBox.IsChecked)
                {
                    m_selectPoints.Add(item);
                }
                else
                {
                    m_selectPoints.Remove(item);
                }
            }
        }
    }
}
