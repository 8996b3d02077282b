/*
 * Edits an existing timing program: on first appearance the page copies the program's points and
 * spans into working lists and loads every available control point from the API. The user then
 * adds or removes time spans and device points through overlay views that share bgStack and
 * groupView. m_finalSelectDevicePoints and m_timingOpenSpans are what the list views show and what
 * the save sends. m_registerDevice keeps matching "DeviceCode,Register" keys so the point picker
 * can hide points that are already chosen. Checkbox picks wait in m_selectValvePoints until they
 * are confirmed, and saving validates the form, sends it through PutTimingProgramParamsAsync,
 * flags the parent for refresh and pops the page.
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
    public partial class TimingEditPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so a second tap does not pop again.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// 0 means the form has not been filled for the current appearance; OnDisappearing resets
        /// it, so the copy from m_program runs again on every reappearance.
        /// </summary>
        private int m_dataLoad = 0;
        private string m_programId;
        private readonly TimingProgramInput m_program;
        /// <summary>
        /// Spans edited on this page; they are copied from m_program.Spans so edits do not touch
        /// the passed program until the save builds a new input.
        /// </summary>
        private List<TimingSpan> m_timingOpenSpans = new List<TimingSpan>();
        /// <summary>
        /// Keys built as DeviceCode + "," + Register for every selected point; Query uses them to
        /// leave chosen points out of the picker.
        /// </summary>
        private List<string> m_registerDevice = new List<string>();
        private List<DevicePoint> m_orgPointList = new List<DevicePoint>();
        /// <summary>
        /// Selects the target of the shared time picker: 0 is the start-time entry time_point, 1 is
        /// the duration entry time_len.
        /// </summary>
        private int m_bStartClick = 0;
        /// <summary>
        /// Start time of day and duration of the span being added; both stay zero until picked, and
        /// TimeSettingConfirm_Clicked rejects zero.
        /// </summary>
        private TimeSpan time_timespan, timelen_timespan;
        /// <summary>
        /// Points ticked in the picker overlay; they are merged into the selection only on confirm.
        /// </summary>
        private List<DevicePoint> m_selectValvePoints = new List<DevicePoint>();
        private List<DevicePoint> m_finalSelectDevicePoints = new List<DevicePoint>();
        private IDataUpdatable m_parentUpdate;

        /// <summary>
        /// pId identifies the program for the PUT, program supplies the initial form values, and
        /// dataUpdatable is flagged after a successful save.
        /// </summary>
        public TimingEditPage(string pId, TimingProgramInput program, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_programId = pId;
            m_program = program;
            this.m_parentUpdate = dataUpdatable;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The volatile flag stops the form from being reset each time the page comes back from
            // a pushed page during one appearance.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Binding to the passed program fills the form fields from its values.
                BindingContext = m_program;
                if (m_program.Points != null)
                {
                    foreach (var item in m_program.Points)
                    {
                        m_registerDevice.Add(item.DeviceCode + "," + item.Register);
                    }
                    // ToList makes a separate list, so adding or removing points later does not
                    // change m_program.Points.
                    m_finalSelectDevicePoints = m_program.Points.ToList();
                }
                if (m_program.Spans != null)
                {
                    m_timingOpenSpans = m_program.Spans.ToList();
                }
                // The full point list is loaded before the flag is set, so Query has data to
                // filter once the page is marked loaded.
                await RequestControlPoints();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock plus m_disposed make two quick taps pop only once; PopAsync is not awaited.
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async Task RequestControlPoints()
        {
            try
            {
                // Cleared first so a reload on reappearing does not duplicate points.
                m_orgPointList.Clear();
                var arrayResult = await ApiClient.GetInstance().GetIotControlPointsAsync("");
                // A Status of 0 counts as success; any other status shows the server message and
                // leaves the list empty.
                if (arrayResult.Status == 0)
                {
                    foreach (var item in arrayResult.Result)
                    {
                        var devicePoint = new DevicePoint()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Register = item.Register,
                            DeviceCode = item.DeviceCode,
                            DeviceName = item.DeviceName
                        };
                        m_orgPointList.Add(devicePoint);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(arrayResult.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, not only network errors, ends in the same network alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void SaveTiming_Tapped(object sender, EventArgs e)
        {
            try
            {
                var name = entry_name.Text;
                // Checks run in order, and the first one that fails shows its alert and stops the
                // save.
                if (string.IsNullOrEmpty(name))
                {
                    DependencyService.Get<IMessage>().ShortAlert("名称不能为空");
                    return;
                }
                // Only dates are compared, so equal start and end dates pass.
                if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }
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

                var modeStr = entry_model.Text;
                // The string is checked with BitUtils.IsVoildInt before Convert.ToInt32, so
                // Convert is not reached with text that check rejects.
                if (string.IsNullOrEmpty(modeStr) || !BitUtils.IsVoildInt(modeStr))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效间隔天数");
                    return;
                }
                int mode = Convert.ToInt32(modeStr);
                // The interval must be between 0 and 15 inclusive: 15 passes, 16 and -1 are
                // refused.
                if (mode > 15 || mode < 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("间隔天数范围0~15,包含区间边界值");
                    return;
                }

                // A new input is built rather than changing m_program; dates are sent as
                // yyyy-MM-dd, and the arrays are snapshots of the working lists.
                var isinput = new TimingProgramInput()
                {
                    Name = name,
                    StartDate = dpStartDate.Date.ToString("yyyy-MM-dd"),
                    EndDate = dpEndDate.Date.ToString("yyyy-MM-dd"),
                    Mode = mode,
                    Spans = m_timingOpenSpans.ToArray(),
                    Points = m_finalSelectDevicePoints.ToArray()
                };

                var result = await ApiClient.GetInstance().PutTimingProgramParamsAsync(m_programId, isinput);
                if (result.Status == 0)
                {
                    // The parent flag is set before popping so the parent can see it when it
                    // reappears.
                    this.m_parentUpdate.IsDataReUpdate = true;
                    await this.Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("定时程序修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void RemoveSpan_Tapped(object sender, EventArgs e)
        {
            // Walks three Parent levels from the button to its ViewCell, which depends on the
            // row's XAML nesting; if the nesting differs, the cast yields null and nothing is
            // removed.
            var viewCell = (sender as ImageButton).Parent.Parent.Parent as ViewCell;
            if (viewCell != null)
            {
                var timingSpan = viewCell.BindingContext as TimingSpan;
                if (m_timingOpenSpans.Contains(timingSpan))
                {
                    this.m_timingOpenSpans.Remove(timingSpan);
                    // ItemsSource is cleared and then set again because a List raises no change
                    // events, and assigning the same instance again would not refresh the view.
                    this.lvw_timespans.ItemsSource = null;
                    this.lvw_timespans.ItemsSource = this.m_timingOpenSpans;
                }
            }
        }

        private async void RemovePoint_Tapped(object sender, EventArgs e)
        {
            // Users with a Level above 3 may not remove points; levels 3 and below go on to the
            // confirmation prompt.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            var viewCell = (sender as ImageButton).Parent.Parent.Parent as ViewCell;
            if (viewCell != null)
            {
                var point = viewCell.BindingContext as DevicePoint;
                bool flag = await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
                if (flag)
                {
                    if (m_finalSelectDevicePoints.Contains(point))
                    {
                        m_finalSelectDevicePoints.Remove(point);
                        if (point != null)
                        {
                            // Removing the key lets this point appear in the picker again.
                            m_registerDevice.Remove(point.DeviceCode + "," + point.Register);
                        }
                        lvw_points.ItemsSource = null;
                        lvw_points.ItemsSource = m_finalSelectDevicePoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // A tap on the dimmed background closes every overlay and drops pending checkbox
            // picks.
            this.m_selectValvePoints.Clear();
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            pop_timelen_view.IsVisible = false;
            customView.IsVisible = false;
            pointStack.IsVisible = false;
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            // The picked time goes to the start or the duration according to m_bStartClick.
            TimeSpan picTimespan = new_timepicker.ReciveTime;
            if (m_bStartClick == 0)
            {
                ShowTimePickerAlone(false);
                time_timespan = picTimespan;
                // The "hh\\:mm" format gives hours and minutes, e.g. 1 h 30 min becomes "01:30";
                // this is the format TimeSettingConfirm_Clicked parses back.
                time_point.Text = picTimespan.ToString("hh\\:mm");
            }
            else if (m_bStartClick == 1)
            {
                ShowTimePickerAlone(false);
                timelen_timespan = picTimespan;
                time_len.Text = picTimespan.ToString("hh\\:mm");
            }
        }

        private void time_Focused(object sender, FocusEventArgs e)
        {
            // The entries only open the picker, so the soft keyboard is hidden.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            var entry = sender as CustomEntry;
            if (entry != null)
            {
                if (entry == time_point)
                {
                    m_bStartClick = 0;
                }
                else if (entry == time_len)
                {
                    m_bStartClick = 1;
                }
            }
            ShowTimePickerAlone(true);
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
                        // A start time begins at the current time to the minute, and a duration
                        // begins at 00:00.
                        new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm"));
                        break;
                    case 1:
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
            // customView is hidden in both branches, so an open time picker closes along with the
            // popup.
            customView.IsVisible = false;
        }

        private void TimeSettingConfirm_Clicked(object sender, EventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            // Zero ticks means the value was never picked, so a start of exactly 00:00 or a zero
            // duration is also refused.
            if (time_timespan.Ticks <= 0 || timelen_timespan.Ticks <= 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("时间选择无效，请重新选择");
                return;
            }
            // starts and ends are parallel lists, with the new span at index 0 followed by each
            // existing span.
            var starttimes = new List<TimeSpan>
            {
                time_timespan
            };
            var endtimes = new List<TimeSpan>
            {
                time_timespan.Add(timelen_timespan)
            };
            foreach (var item in m_timingOpenSpans)
            {
                TimeSpan starttime = TimeSpan.Parse(item.OpenTime);
                starttimes.Add(starttime);
                // The end is start plus length and is not wrapped at 24 hours, e.g. 23:00 plus
                // 02:00 gives 25:00.
                TimeSpan endtime = starttime.Add(TimeSpan.Parse(item.OpenSpan));
                endtimes.Add(endtime);
            }
            // Indexes are sorted by start, and each span must start strictly after the end of the
            // one before it: a span at 08:00 lasting 01:00 ends at 540 minutes, so a new start of
            // 09:00 (540) conflicts and 09:01 passes.
            var order = Enumerable.Range(0, starttimes.Count).OrderBy(k => starttimes[k]).ToList();
            for (int i = 1; i < order.Count; i++)
            {
                if (starttimes[order[i]].TotalMinutes <= endtimes[order[i - 1]].TotalMinutes)
                {
                    DependencyService.Get<IMessage>().ShortAlert("时间端冲突，请重新选择");
                    return;
                }
            }
            ShowPopTimeLenView(false);
            // The span is stored in the same "hh:mm" strings that the overlap check parses.
            this.m_timingOpenSpans.Add(new TimingSpan()
            {
                OpenTime = time_timespan.ToString("hh\\:mm"),
                OpenSpan = timelen_timespan.ToString("hh\\:mm")
            });
            this.lvw_timespans.ItemsSource = null;
            this.lvw_timespans.ItemsSource = this.m_timingOpenSpans;
        }

        private void TimeSettingConcel_Clicked(object sender, EventArgs e)
        {
            ShowPopTimeLenView(false);
        }

        private void AddTimespan_Click(object sender, EventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopTimeLenView(true);
        }

        private void AddTimingDevice_Tapped(object sender, EventArgs e)
        {
            ShowMorePointDataView(true);
            // The list is rebuilt on each opening so it leaves out points picked since the last
            // time.
            more_point_listview.ItemsSource = Query();
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private IEnumerable<DevicePoint> Query()
        {
            // With nothing selected the full list is returned as is; otherwise points whose
            // DeviceCode,Register key is in m_registerDevice are left out.
            if (m_finalSelectDevicePoints.Count > 0)
            {
                return m_orgPointList.Where(item => !m_registerDevice.Contains(item.DeviceCode + "," + item.Register)).ToList();
            }
            return m_orgPointList;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Confirmed picks get their keys registered before they are added, so Query hides them
            // next time; pending picks are cleared in every case.
            if (m_selectValvePoints.Count > 0)
            {
                foreach (var item in m_selectValvePoints)
                {
                    m_registerDevice.Add(item.DeviceCode + "," + item.Register);
                }
                m_finalSelectDevicePoints.AddRange(m_selectValvePoints);
                this.lvw_points.ItemsSource = null;
                this.lvw_points.ItemsSource = m_finalSelectDevicePoints;
            }
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            this.m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        /// <summary>
        /// Shows or hides the point picker overlay together with the shared dim background.
        /// </summary>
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
            var box = sender as CheckBox;
            // Each checkbox's BindingContext is its row's DevicePoint; ticking adds the point to
            // the pending list and unticking removes it.
            var point = box.BindingContext as DevicePoint;
            if (point != null)
            {
                if (box.IsChecked)
                {
                    m_selectValvePoints.Add(point);
                }
                else
                {
                    m_selectValvePoints.Remove(point);
                }
            }
        }
    }
}
