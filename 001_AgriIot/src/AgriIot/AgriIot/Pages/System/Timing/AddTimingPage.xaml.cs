/*
 * Collects the inputs for a new timing program and submits it: a name, a date range, an interval
 * of days, a set of device control points and one or more non-overlapping daily open spans.
 * Control points are fetched once when the page first appears and kept in a master list. The point
 * popup offers only the points not yet chosen, gathers checkbox ticks in a pending list, and moves
 * them to the final list on confirm. The span popup records a start time and a duration from a
 * shared time picker, then rejects any span that overlaps one already added. BtnNext_Clicked
 * validates everything, posts the program, flags the parent page and navigates back.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTimingPage : ContentPage
    {
        private TimeSpan dpStartTime;
        private TimeSpan dpEndTime;
        /// <summary>
        /// Set to 1 once the control points have been requested, so later OnAppearing calls do not
        /// fetch them again.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Says which field the shared time picker is filling: 0 for the start time (time_point), 1
        /// for the duration (time_len).
        /// </summary>
        private int m_bStartClick = 0;

        /// <summary>
        /// Start time and duration of the span being built in the popup; both stay zero until
        /// picked.
        /// </summary>
        private TimeSpan time_timespan;
        private TimeSpan timelen_timespan;
        private IDataUpdatable m_parentUpdate;

        /// <summary>
        /// Every control point returned by the server; the source for the point-picking list.
        /// </summary>
        private List<DevicePoint> m_orgPointList = new List<DevicePoint>();
        /// <summary>
        /// Points ticked in the popup but not yet confirmed; cleared on confirm, cancel or a
        /// background tap.
        /// </summary>
        private List<DevicePoint> m_selectValvePoints = new List<DevicePoint>();
        /// <summary>
        /// Confirmed points shown in lvw_points and sent with the program.
        /// </summary>
        private List<DevicePoint> m_finalSelectDevicePoints = new List<DevicePoint>();

        /// <summary>
        /// Confirmed daily spans shown in lvw_timespans and sent with the program.
        /// </summary>
        private List<TimingSpan> m_timingOpenSpans = new List<TimingSpan>();
        public AddTimingPage(IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_parentUpdate = dataUpdatable;
            entry_name.TextChanged += EdtValue_TextChanged;
            // The end date defaults to tomorrow, so the default range is valid for the
            // start-after-end check in BtnNext_Clicked.
            dpEndDate.Date = DateTime.Now.AddDays(1);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set only after the await returns, and it is set even when the request
            // failed, since failures are caught inside RequestControlPoints.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestControlPoints();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private async Task RequestControlPoints()
        {
            try
            {
                // Clearing first keeps a repeated call from duplicating points.
                m_orgPointList.Clear();
                var ret = await ApiClient.GetInstance().GetIotControlPointsAsync("");
                // Status 0 means success; any other status shows the server's message and leaves
                // the list empty.
                if (ret.Status == 0)
                {
                    DevicePoint point;
                    foreach (PointIdentity n in ret.Result)
                    {
                        // Each PointIdentity is copied into a new DevicePoint, so list membership
                        // later depends on these instances.
                        point = new DevicePoint() { Id = n.Id, Name = n.Name, Register = n.Register, DeviceCode = n.DeviceCode, DeviceName = n.DeviceName };
                        m_orgPointList.Add(point);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }

            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change matters: it enables the save button and gives it a white
            // background.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                var programName = entry_name.Text;
                if (string.IsNullOrEmpty(programName))
                {
                    DependencyService.Get<IMessage>().ShortAlert("名称不能为空");
                    return;
                }
                // Only the dates are compared, so a start date equal to the end date is accepted.
                if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }
                // Checks run in this order and stop at the first failure, each with its own alert.
                if (m_finalSelectDevicePoints.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备控制点不能为空");
                    return;
                }
                if (m_timingOpenSpans.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("时间段不能为空");
                    return;
                }
                var strModel = entry_model.Text;
                if (string.IsNullOrEmpty(strModel) || !BitUtils.IsVoildInt(strModel))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效间隔天数");
                    return;
                }

                int iInterval = Convert.ToInt32(strModel);

                // The interval is inclusive at both ends: 0 and 15 pass, 16 or -1 are rejected.
                if (iInterval > 15 || iInterval < 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("间隔天数范围0~15,包含区间边界值");
                    return;
                }

                // Dates go out as yyyy-MM-dd strings, and spans and points are copied into arrays.
                TimingProgramInput timingProgram = new TimingProgramInput()
                {
                    Name = programName,
                    StartDate = dpStartDate.Date.ToString("yyyy-MM-dd"),
                    EndDate = dpEndDate.Date.ToString("yyyy-MM-dd"),
                    Mode = iInterval,
                    Spans = m_timingOpenSpans.ToArray(),
                    Points = m_finalSelectDevicePoints.ToArray()
                };

                var ret = await ApiClient.GetInstance().AddTimingProgramAsync(timingProgram);
                if (ret.Status == 0)
                {
                    // Raising the parent's flag before popping lets the previous page see that
                    // data changed.
                    m_parentUpdate.IsDataReUpdate = true;
                    
                    await Navigation.PopAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(ret.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }


        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // The picked value goes to whichever field opened the picker, as recorded in
            // m_bStartClick by time_Focused.
            var time = new_timepicker.ReciveTime;
            switch (m_bStartClick)
            {
                case 0:
                    ShowTimePickerAlone(false);
                    time_timespan = time;
                    time_point.Text = time.ToString(@"hh\:mm");
                    break;
                case 1:
                    ShowTimePickerAlone(false);
                    timelen_timespan = time;
                    time_len.Text = time.ToString(@"hh\:mm");
                    break;
            }

        }

        private void ShowTimePickerAlone(bool bshow)
        {
            if (bshow)
            {
                customView.IsVisible = true;
                new_timepicker.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                switch (m_bStartClick)
                {
                    case 0:
                        // A start time opens at the current hour and minute; formatting with HH:mm
                        // and parsing back drops the seconds.
                        new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));
                        break;
                    case 1:
                        // A duration always opens at zero.
                        new_timepicker.InitTime = TimeSpan.Parse("00:00:00");
                        break;
                }
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                customView.IsVisible = false;
                new_timepicker.IsVisible = true;
                new_timepicker.IsShowTimePicker = false;
            }
        }

        private void ShowPopTimeLenView(bool bShow)
        {
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_timelen_view.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_timelen_view.IsVisible = false;
            }

            customView.IsVisible = false;
        }

        private void TimeSettingConfirm_Clicked(object sender, EventArgs e)
        {
            // Zero ticks counts as unset, so a start of 00:00 or a duration of 00:00 is rejected
            // too.
            if (time_timespan.Ticks <= 0 || timelen_timespan.Ticks <= 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("时间选择无效，请重新选择");
                return;
            }

            // Index 0 of both lists holds the new span; the remaining entries hold the existing
            // spans, parsed back from their hh:mm strings.
            List<TimeSpan> timeSpans = new List<TimeSpan>();

            timeSpans.Add(time_timespan);
            List<TimeSpan> timeEndSpans = new List<TimeSpan>();
            // End times are not wrapped at midnight: 23:00 plus 02:00 gives 25:00, or 1500
            // minutes.
            timeEndSpans.Add(time_timespan.Add(timelen_timespan));

            TimeSpan startTime, endTime;
            foreach (TimingSpan timingSpan in m_timingOpenSpans)
            {
                startTime = TimeSpan.Parse(timingSpan.OpenTime);
                timeSpans.Add(startTime);
                endTime = startTime.Add(TimeSpan.Parse(timingSpan.OpenSpan));
                timeEndSpans.Add(endTime);
            }

            int i;
            // Two spans conflict when each starts no later than the other ends. Boundaries count:
            // a new 08:00 span of 01:00 ends at 540 minutes, and an existing span starting at
            // 09:00 (540) is rejected.
            for ( i = 1; i < timeSpans.Count; i++)
            {
                if (timeSpans[0].TotalMinutes <= timeEndSpans[i].TotalMinutes && timeSpans[i].TotalMinutes <= timeEndSpans[0].TotalMinutes)
                {
                    DependencyService.Get<IMessage>().ShortAlert("时间端冲突，请重新选择");
                    return;
                }
            }

            ShowPopTimeLenView(false);
            m_timingOpenSpans.Add(new TimingSpan()
            {
                OpenTime = time_timespan.ToString(@"hh\:mm"),
                OpenSpan = timelen_timespan.ToString(@"hh\:mm")
            });
            // Nulling ItemsSource before giving back the same list makes the ListView refresh,
            // because assigning an identical reference raises no change and a plain List gives no
            // notifications.
            lvw_timespans.ItemsSource = null;
            lvw_timespans.ItemsSource = m_timingOpenSpans;
        }

        private void TimeSettingConcel_Clicked(object sender, EventArgs e)
        {
            ShowPopTimeLenView(false);
        }


        private void AddTimespan_Click(object sender, EventArgs e)
        {
            ShowPopTimeLenView(true);
        }

        private void time_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Focus on either time entry hides the keyboard and opens the picker; a sender that is
            // neither entry leaves m_bStartClick unchanged.
            CustomEntry imgBtn = sender as CustomEntry;
            if (imgBtn != null)
            {
                if (imgBtn == this.time_point)
                {
                    m_bStartClick = 0;
                }
                else
                {
                    if (imgBtn == this.time_len)
                    {
                        m_bStartClick = 1;
                    }
                }
            }

            ShowTimePickerAlone(true);
        }


        private void AddTimingDevice_Tapped(object sender, EventArgs e)
        {
            ShowMorePointDataView(true);
            // The list is rebuilt on each open, so points confirmed earlier are left out.
            more_point_listview.ItemsSource = Query();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private IEnumerable<DevicePoint> Query()
        {
            if (m_finalSelectDevicePoints.Count > 0)
            {
                // Filtering uses List.Contains, so it matches the DevicePoint instances created in
                // RequestControlPoints.
                return m_orgPointList.Where(item => !(m_finalSelectDevicePoints.Contains(item))).ToList();
            }

            // With nothing chosen yet, the master list itself is the item source.
            return m_orgPointList;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Ticked points are appended to the confirmed list; the pending list is then emptied
            // in either case so the next popup starts clean.
            if (m_selectValvePoints.Count > 0)
            {
                m_finalSelectDevicePoints.AddRange(m_selectValvePoints);
                lvw_points.ItemsSource = null;
                lvw_points.ItemsSource = m_finalSelectDevicePoints;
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
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
                more_point_listview.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            // Unticking removes the item from the pending list only; confirmed points are not
            // affected.
            var item = checkbox.BindingContext as DevicePoint;
            if (item != null)
            {
                if (checkbox.IsChecked)
                {
                    m_selectValvePoints.Add(item);
                }
                else
                {
                    m_selectValvePoints.Remove(item);
                }
            }
        }

        private void RemoveSpan_Tapped(object sender, EventArgs e)
        {
            // The tapped button sits three levels below its ViewCell, whose binding context is the
            // span to delete; no confirmation is asked.
            var parent = (sender as ImageButton).Parent.Parent.Parent as ViewCell;
            if (parent != null)
            {
                TimingSpan timingSpan = parent.BindingContext as TimingSpan;
                if (m_timingOpenSpans.Contains(timingSpan))
                {
                    m_timingOpenSpans.Remove(timingSpan);
                    lvw_timespans.ItemsSource = null;
                    lvw_timespans.ItemsSource = m_timingOpenSpans;
                }
            }
        }

        private async void RemovePoint_Tapped(object sender, EventArgs e)
        {
            // Users whose level is above 3 get a permission message and cannot remove points.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The same three-level walk as in RemoveSpan_Tapped finds the bound point, and it is
            // removed only after the user confirms.
            var parent = (sender as ImageButton).Parent.Parent.Parent as ViewCell;
            if (parent != null)
            {
                DevicePoint point = parent.BindingContext as DevicePoint;
                bool bret = await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
                if (bret)
                {
                    if (m_finalSelectDevicePoints.Contains(point))
                    {
                        m_finalSelectDevicePoints.Remove(point);
                        lvw_points.ItemsSource = null;
                        lvw_points.ItemsSource = m_finalSelectDevicePoints;
                    }
                    else
                    {
                        // A point missing from the confirmed list shows an error alert rather than
                        // failing silently.
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the background closes every overlay and drops pending ticks without
            // confirming them.
            m_selectValvePoints.Clear();
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            pop_timelen_view.IsVisible = false;
            customView.IsVisible = false;
            pointStack.IsVisible = false;
        }
    }
}
