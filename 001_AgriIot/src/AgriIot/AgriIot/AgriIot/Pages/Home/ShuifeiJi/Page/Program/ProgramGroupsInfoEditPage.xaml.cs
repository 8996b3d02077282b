/*
 * Edits one irrigation-rounding group of a program on a device. On first appearance it loads the
 * device's control points, then shows the group's name, open duration and valve points. The user
 * can add points through a dimmed overlay list, remove points, pick a new duration with a time
 * picker, save the group with a PUT, or delete it. Points already used by any group are tracked as
 * "DeviceCode,Register" keys and hidden from the overlay. On a successful save or delete, the
 * parent's IsDataReUpdate flag is set before the page is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramGroupsInfoEditPage : ContentPage
    {
        /// <summary>
        /// Set by the first back action, under lock(this), so a second back press or tap does not
        /// pop the page again.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Stays 0 until the first OnAppearing has loaded data, then becomes 1, so coming back from
        /// a pushed page does not reload or append duplicate control points.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Read by both back handlers; while it is 1, neither one navigates away.
        /// </summary>
        private int m_async;

        /// <summary>
        /// All control points of the device except those whose name contains 30° or 60°; this is
        /// the source list for the add-point overlay.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();

        /// <summary>
        /// Points checked in the overlay but not yet confirmed; confirm, cancel and a background
        /// tap all clear it.
        /// </summary>
        private List<PointIdentity> m_selectValvePoints = new List<PointIdentity>();

        /// <summary>
        /// The group's valve points as currently edited; it is bound to lvwPoint and sent as
        /// ValvePoints on save.
        /// </summary>
        private List<RoundingProgramValvePoint> m_finalSelectValvePoints = new List<RoundingProgramValvePoint>();

        /// <summary>
        /// Seeded from every group passed to the constructor, including the current one, then kept
        /// in step on add and remove; for example DeviceCode "A1" with Register 5 becomes "A1,5".
        /// </summary>
        private readonly List<string> m_finalSelectControlPointKeys = new List<string>();

        private readonly int m_deviceId;
        private readonly DRANORORoundingGroupModel m_currentGroup;

        private readonly string m_programId;
        private readonly bool m_IsEnabled;
        /// <summary>
        /// The program's BStatus is captured here, and when it is true, saving is refused later.
        /// </summary>
        public ProgramGroupsInfoEditPage(int deviceId, DRANORORoundingComminProgramModel program, DRANORORoundingGroupModel group, List<DRANORORoundingGroupModel> roundGroupModels, IDataUpdatable dataReload)
        {
            InitializeComponent();
            // Alpha 0.7 gives a translucent black layer behind both overlays.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            this.m_deviceId = deviceId;
            this.m_programId = program.Id;
            this.m_currentGroup = group;
            this.m_IsEnabled = program.BStatus;
            this.m_parentReload = dataReload;
            InitRoundingGroupData(roundGroupModels);
        }

        /// <summary>
        /// The group's fields are filled in only after the control point request has completed.
        /// </summary>
        protected override async void OnAppearing()
        {
            if (Thread.VolatileRead(ref this.m_dataLoad) == 0) {
                await RequestControlPointData(m_deviceId);
                this.lbl_name.Text = m_currentGroup.Name;
                m_timeSpan = m_currentGroup.OpenTimeSpan;
                this.lbl_timelen.Text = m_currentGroup.StrOpenTime;
                if (m_currentGroup.ValvePoints != null)
                {
                    // ToList makes a separate list, so adding or removing points here does not
                    // change the group's own collection until it is saved.
                    m_finalSelectValvePoints = m_currentGroup.ValvePoints.ToList();
                    this.lvwPoint.ItemsSource = m_finalSelectValvePoints;
                }
                Thread.VolatileWrite(ref this.m_dataLoad, 1);
            }
        }

        TimeSpan m_timeSpan;

        /// <summary>
        /// Keys are added without checking for duplicates; a point in two groups yields two equal
        /// keys, and List.Remove drops only one, so the point stays hidden.
        /// </summary>
        private void InitRoundingGroupData(List<DRANORORoundingGroupModel> roundingGroups)
        {
            if (roundingGroups == null || roundingGroups.Count == 0) {
                return;
            }
            foreach (var group in roundingGroups)
            {
                if (group.ValvePoints == null) {
                    continue;
                }
                foreach (var _valve in group.ValvePoints)
                {
                    m_finalSelectControlPointKeys.Add(_valve.DeviceCode + "," + _valve.Register);
                }
            }

        }
        IDataUpdatable m_parentReload;
        /// <summary>
        /// The first press marks the page disposed and defers to the base behaviour; later presses
        /// return true, which tells Xamarin.Forms the press is already handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Thread.VolatileRead(ref this.m_async) == 1) {
                return false;
            }
            lock (this) {
                if (m_disposed == false) {
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                } else {
                    return true;
                }
            }
        }

        #region private Action

        /// <summary>
        /// The check and set happen under the same lock, so only one tap pops the page.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this) {
                if (m_disposed == false) {
                    if (Thread.VolatileRead(ref this.m_async) == 1) {
                        return;
                    }
                    Navigation.PopAsync();
                    this.m_disposed = true;
                }
            }
        }

        private async void Remove_Tapped(object sender, EventArgs e)
        {
            // Any Level above 3, for example 4, only gets the alert; lower levels may delete.
            if (ApiClient.GetInstance().Level > 3) {
                await DisplayAlert (string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try {
                if (await DisplayAlert (string.Empty, "是否要删除轮灌程序分组?", "是", "否")) {
                    Result result = await ApiClient.GetInstance ().DeleteDRANORORoundProgramGroupsAsync(m_deviceId, m_programId, m_currentGroup.Id);
                    // Status 0 means success; on failure the page is still popped, but the parent
                    // is not flagged for reload.
                    if (result.Status == 0) {
                        m_parentReload.IsDataReUpdate = true;
                        await Navigation.PopAsync ();
                        DependencyService.Get<IMessage> ().ShortAlert ("删除成功");
                    } else {
                        await Navigation.PopAsync ();
                        DependencyService.Get<IMessage> ().ShortAlert (result.Msg);
                    }
                }
            } catch (Exception) {
                DependencyService.Get<IMessage> ().ShortAlert ("您的网络信号弱或网络异常");
            }
        }

        #endregion

        #region MyRegion

        /// <summary>
        /// Appends to m_orgPointList without clearing it, so the single call guarded in OnAppearing
        /// is what prevents duplicates; on an error status or exception, only an alert is shown.
        /// </summary>
        public async Task RequestControlPointData(int id)
        {
            try {
                var result = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);
                if (result.Status == 0) {
                    if (result.Result != null && result.Result != null) {
                        foreach (var item in result.Result) {
                            if (item.Name.Contains("30°") || item.Name.Contains("60°")) {
                                continue;
                            }
                            m_orgPointList.Add (item);
                        }
                    }
                } else {
                    DependencyService.Get<IMessage> ().ShortAlert (result.Msg);
                }
            } catch (Exception) {
                DependencyService.Get<IMessage> ().ShortAlert ("您的网络信号弱或网络异常");
            }
        }

        #endregion

        /// <summary>
        /// With keys {"A,1"} and points A,1 / A,2 / B,1, the overlay lists only A,2 and B,1; with
        /// no keys, the whole list is shown.
        /// </summary>
        private void AddPoint_Click(object sender, EventArgs e)
        {

            ShowMorePointDataView(true);
            // Clearing ItemsSource first makes the list rebind even when the same list is assigned
            // again.
            more_point_listview.ItemsSource = null;
            if (m_finalSelectControlPointKeys.Count > 0)
            {
                List<PointIdentity> controlPoints = new List<PointIdentity>();
                foreach (PointIdentity point in m_orgPointList)
                {
                    if (!m_finalSelectControlPointKeys.Contains(point.DeviceCode + "," + point.Register))
                    {
                        controlPoints.Add(point);
                    }
                }
                more_point_listview.ItemsSource = controlPoints;
            }
            else {
                more_point_listview.ItemsSource = m_orgPointList;
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Each checked PointIdentity is copied into a new RoundingProgramValvePoint with four
        /// fields, and its key is recorded so the point is hidden the next time the overlay opens.
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectValvePoints.Count > 0)
            {
                foreach (PointIdentity point in m_selectValvePoints)
                {
                    var m_valvePoint = new RoundingProgramValvePoint()
                    {
                        Name = point.Name,
                        Register = point.Register,
                        DeviceName = point.DeviceName,
                        DeviceCode = point.DeviceCode
                    };
                    m_finalSelectValvePoints.Add(m_valvePoint);
                    m_finalSelectControlPointKeys.Add(point.DeviceCode + "," + point.Register);
                }
                // List<T> raises no change notifications, so the source is reset to null and
                // reassigned to make the ListView refresh.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectValvePoints;
            }
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        private void ShowMorePointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                stack_btn.IsVisible = true;
                more_point_listview.IsVisible = true;
                stack_btn.IsVisible = true;
                groupView.IsVisible = true;
            }
            else {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
                more_point_listview.IsVisible = false;
                stack_btn.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Each row's BindingContext is its PointIdentity; unchecking removes that same
            // instance from the pending selection.
            var checkbox = sender as CheckBox;
            var controlPoint = checkbox.BindingContext as PointIdentity;
            if (controlPoint != null)
            {
                if (checkbox.IsChecked)
                {
                    m_selectValvePoints.Add(controlPoint);
                }
                else {
                    m_selectValvePoints.Remove(controlPoint);
                }
            }
        }

        private void LvwPoint_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var valvePoint = e.SelectedItem as RoundPointsList;
            if (valvePoint != null)
            {
                 Navigation.PushAsync(new HistoricalDataPage(valvePoint.PointId, valvePoint.DeviceName, ""));
            }
            // Clearing the selection lets the same row be tapped again.
            lvwPoint.SelectedItem = null;
        }

        /// <summary>
        /// Closes both the point overlay and the time picker and throws away any unconfirmed
        /// checks.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
            customView.IsVisible = false;
        }

        private void RemovePoin_Tapped(object sender, EventArgs e)
        {
            try {
                // Parent.Parent climbs from the row's button to its ViewCell, so this depends on
                // the nesting in the XAML template.
                var viewCell = ((sender as ImageButton).Parent.Parent as ViewCell);
                if (viewCell != null)
                {
                    var valvePoint = viewCell.BindingContext as RoundingProgramValvePoint;
                    if (valvePoint != null && m_finalSelectValvePoints.Contains(valvePoint))
                    {
                        m_finalSelectValvePoints.Remove(valvePoint);
                        // Removing the key makes the point appear again among the overlay's
                        // candidates.
                        m_finalSelectControlPointKeys.Remove(valvePoint.DeviceCode + "," + valvePoint.Register);
                        lvwPoint.ItemsSource = null;
                        lvwPoint.ItemsSource = m_finalSelectValvePoints;
                    } else {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            } catch (Exception) {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// The name is checked, the duration is converted and the running state is checked before
        /// the confirmation dialog and the PUT.
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            string programName = lbl_name.Text;
            if (string.IsNullOrEmpty(programName))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入名称");
                return;
            }
            TimeSpan ts = m_timeSpan;
            // A duration of 01:30 gives TotalMinutes 90, which is sent as OpenSpan.
            int openTimeSpan = Convert.ToInt32(ts.TotalMinutes);
            if (m_IsEnabled)
            {
                DependencyService.Get<IMessage>().ShortAlert("当前任务状态正在执行，不支持编辑");
                return;
            }
            try {
                DRANORORoundingGroup roungingGroup = new DRANORORoundingGroup() {
                    Id = m_currentGroup.Id,
                    Name = programName,
                    OpenSpan = openTimeSpan,
                    ValvePoints = m_finalSelectValvePoints.ToArray()
                };
                if (await DisplayAlert ("提示", "是否要保存修改?", "是", "否")) {            
                    Result result = await ApiClient.GetInstance().PutDRANORORoundProgramGroupsAsync(m_deviceId, m_programId, roungingGroup);
                    if (result.Status == 0) {
                        m_parentReload.IsDataReUpdate = true;
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    } else {
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            } catch (Exception) {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Focusing the entry opens the time picker and hides the keyboard, so the duration is set
        /// only through the picker.
        /// </summary>
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            var entry = sender as Views.CustomEntry;
            if (entry != null && entry.IsFocused) {
                ShowTimePicker(true);
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            // The picked value replaces m_timeSpan and is shown in "hh:mm" form, for example
            // 01:30.
            m_timeSpan = new_timepicker.ReciveTime;
            lbl_timelen.Text = m_timeSpan.ToString("hh\\:mm");
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // The picker always starts at 00:00 rather than at the group's current duration.
                new_timepicker.InitTime = TimeSpan.Parse("00:00:00");
                new_timepicker.IsInitTimePicker = true;
            }
            else {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }
    }
}
