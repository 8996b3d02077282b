/*
 * Builds the list of valve control points for a water-fertilizer program, with each point's open
 * duration and optional seep settings, and hands that list back to the caller when the user leaves
 * the page. The constructor fills m_finalSelectPoints from the points passed in and records each
 * point's "DeviceCode,Register" key. OnAppearing then loads every control point of the device into
 * m_orgPointList, and the add dialog offers only those points whose key is not yet recorded. All
 * the overlays share the bgStack/groupView backdrop. The shared time picker writes its result to
 * the field named by m_bStartClick, and m_currentRoundPoint is the row that the popups edit.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTimeLenPage : ContentPage
    {
        /// <summary>
        /// Device whose control points RequestControlPointData fetches.
        /// </summary>
        private int m_deviceId = 0;
        /// <summary>
        /// Receives the finished list through ObjectDataReturn when IbtnBack_Click accepts a save.
        /// </summary>
        private IDataReturnBack m_parentBackData = null;
        /// <summary>
        /// Tells ConfirmButton_Clicked where to write the picked time: rushen_time_Focused sets 0
        /// for xunhuan_time and 1 for rushen_time.
        /// </summary>
        private int m_bStartClick = 0;
        /// <summary>
        /// Last confirmed picker values. They stay TimeSpan.Zero until picked, so confirming the
        /// popup without picking writes 0 minutes.
        /// </summary>
        private TimeSpan xunhuan_timespan;
        private TimeSpan rishen_timespan;

        /// <summary>
        /// Every control point the server reports for the device. It stays empty, or keeps its
        /// previous contents, when the request fails.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        /// <summary>
        /// Points checked in the add dialog. Every path that closes the dialog clears it, so checks
        /// never carry over.
        /// </summary>
        private List<PointIdentity> m_selectPoints = new List<PointIdentity>();
        private ProgramValvePointModel m_currentRoundPoint = null;
        /// <summary>
        /// Used as a set of "DeviceCode,Register" keys of rows already in the list, and only the
        /// keys are read. TryAdd ignores a duplicate key instead of throwing.
        /// </summary>
        private readonly ConcurrentDictionary<string, PointIdentity> m_finalSelectDicControlPoint = new ConcurrentDictionary<string, PointIdentity>();
        /// <summary>
        /// Rows bound to listview_timelen. Their OpenSpan values decide which rows are returned.
        /// </summary>
        private List<ProgramValvePointModel> m_finalSelectPoints = new List<ProgramValvePointModel>();

        public ProgramTimeLenPage(int devId, IDataReturnBack dataReturn, List<ProgramValvePoint> valvePoints)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_parentBackData = dataReturn;
            // A null list simply starts the page with no rows.
            if (valvePoints != null)
            {
                foreach (var item in valvePoints)
                {
                    m_finalSelectPoints.Add(new ProgramValvePointModel()
                    {
                        Name = item.Name,
                        Register = item.Register,
                        DeviceCode = item.DeviceCode,
                        DeviceName = item.DeviceName,
                        OpenSpan = item.OpenSpan,
                        Seep = item.Seep,
                        SeepSpan = item.SeepSpan,
                        CycleRun = item.CycleRun
                    });
                    // The value is null because only the key matters. The key format must match
                    // AddPoint_Tapped and RemovePoin_Tapped, or filtering and removal stop
                    // matching.
                    m_finalSelectDicControlPoint.TryAdd(item.DeviceCode + "," + item.Register, null);
                }
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Runs each time the page appears, so the point list is fetched again after returning
            // from another page.
            await RequestControlPointData(m_deviceId);

            // With no rows the ItemsSource is left unset.
            if (m_finalSelectPoints.Count > 0)
            {
                listview_timelen.ItemsSource = m_finalSelectPoints;
            }
        }

        public async global::System.Threading.Tasks.Task RequestControlPointData(int id)
        {
            try
            {
                var resDetail = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);
                // Status 0 is treated as success; any other status shows the server's message and
                // leaves m_orgPointList unchanged.
                if (resDetail.Status == 0)
                {
                    if (resDetail.Result != null && resDetail.Result != null)
                    {
                        m_orgPointList = resDetail.Result.ToList();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(resDetail.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            var backSelectPoints = new List<ProgramValvePoint>();
            // With rows present, declining the dialog still pops the page but leaves
            // ObjectDataReturn untouched.
            if (m_finalSelectPoints != null && m_finalSelectPoints.Count > 0)
            {
                var result = await this.DisplayAlert(string.Empty, "是否保存设备控制点设置?", "确定", "取消");

                if (result)
                {
                    ProgramValvePoint p;
                    foreach (var item in m_finalSelectPoints)
                    {
                        // Rows whose OpenSpan is 0 are dropped: with spans 10, 0 and 5, two points
                        // are returned.
                        if (item.OpenSpan != 0)
                        {
                            p = new ProgramValvePoint()
                            {
                                Name = item.Name,
                                Register = item.Register,
                                DeviceCode = item.DeviceCode,
                                DeviceName = item.DeviceName,
                                OpenSpan = item.OpenSpan,
                                Seep = item.Seep,
                                SeepSpan = item.SeepSpan,
                                CycleRun = item.CycleRun
                            };
                            backSelectPoints.Add(p);
                        }
                    }
                    m_parentBackData.ObjectDataReturn = backSelectPoints;
                }
            }
            else
            {
                // With no rows, confirming returns an empty list, while declining keeps the user
                // on this page.
                var result = await this.DisplayAlert(string.Empty, "控制点暂无设置是否保存", "确定", "取消");
                if (result)
                {
                    m_parentBackData.ObjectDataReturn = backSelectPoints;
                }
                else
                {
                    return;
                }
            }
            await Navigation.PopAsync();
        }

        private void Rushen_Clicked(object sender, EventArgs e)
        {
            // The tapped button's BindingContext is the row it sits in.
            var btn = ((ImageButton)sender).BindingContext as ProgramValvePointModel;
            if (btn != null)
            {
                // Rows are matched by Register alone when deciding whether to switch the current
                // row.
                if (m_currentRoundPoint == null || m_currentRoundPoint.Register != btn.Register)
                {
                    m_currentRoundPoint = btn;
                }
                lbl_rushen_poptitle.Text = m_currentRoundPoint.Name;
            }
            // The popup opens even when the binding context was not a row.
            ShowPopViews(true);
        }

        private void RushenSetting_Clicked(object sender, EventArgs e)
        {
            // Only the confirm button writes values; any other button just closes the popup.
            if ((Button)sender == BtnRushen_Confirm && m_currentRoundPoint != null)
            {
                // Seep set to 1 marks seeping as enabled for this row.
                m_currentRoundPoint.Seep = 1;
                // Convert.ToInt32 rounds the double minutes, so a picked 01:30 becomes 90.
                m_currentRoundPoint.CycleRun = Convert.ToInt32(xunhuan_timespan.TotalMinutes);
                m_currentRoundPoint.SeepSpan = Convert.ToInt32(rishen_timespan.TotalMinutes);
            }

            ShowPopViews(false);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ShowPopViews(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
            // The picker overlay is hidden in both cases, so the popup and the picker never show
            // together.
            customView.IsVisible = false;
        }

        /// <summary>
        /// Tapping the backdrop closes every overlay at once and discards pending checks in the add
        /// dialog.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            pop_view.IsVisible = false;
            customView.IsVisible = false;
            point_stack.IsVisible = false;
            inputStack.IsVisible = false;
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            var newtime = new_timepicker.ReciveTime;

            // The branch taken depends on which entry last opened the picker.
            if (m_bStartClick == 0)
            {
                ShowRushenTimePicker(false);
                xunhuan_timespan = newtime;
                // "hh\\:mm" shows only the hours and minutes parts, for example 01:30, while the
                // label shows the total minutes, 90.
                xunhuan_time.Text = newtime.ToString("hh\\:mm");
                lbl_xunhuan.Text = newtime.TotalMinutes.ToString();
            }
            else if (m_bStartClick == 1)
            {
                ShowRushenTimePicker(false);
                rishen_timespan = newtime;
                rushen_time.Text = newtime.ToString("hh\\:mm");
                lbl_rushen.Text = newtime.TotalMinutes.ToString();
            }
            else if (m_bStartClick == 2)
            {
                ShowTimePicker(false);
                if (sender is Button && m_currentRoundPoint != null)
                {
                    m_currentRoundPoint.OpenSpan = Convert.ToInt32(newtime.TotalMinutes);
                }
            }
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // This picker starts at zero because it enters a duration.
                new_timepicker.InitTime = TimeSpan.Parse("00:00:00");
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
            pop_view.IsVisible = false;
        }
        /// <summary>
        /// Opens the picker over the seep popup without touching the backdrop, which is already
        /// visible.
        /// </summary>
        private void ShowRushenTimePicker(bool bshow)
        {
            if (bshow)
            {
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // Starts at the current clock time: at 14:05:30 the picker opens on 14:05:30.
                new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }

        private void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void rushen_time_Focused(object sender, FocusEventArgs e)
        {
            // The keyboard is hidden so that focusing the entry only opens the picker.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowRushenTimePicker(true);
            var entry = sender as CustomEntry;
            if (entry != null)
            {
                if (entry == this.xunhuan_time)
                {
                    m_bStartClick = 0;
                }
                else if (entry == this.rushen_time)
                {
                    m_bStartClick = 1;
                }
            }
        }

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // The checkbox's BindingContext is the point in that list row.
            var point = checkBox.BindingContext as PointIdentity;
            if (point != null)
            {
                if (checkBox.IsChecked)
                {
                    m_selectPoints.Add(point);
                }
                else
                {
                    // List.Remove drops only the first matching item.
                    m_selectPoints.Remove(point);
                }
            }
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                ProgramValvePointModel p;
                foreach (var item in m_selectPoints)
                {
                    // New rows start with OpenSpan 0, so they are left out on return unless a
                    // duration is set later.
                    p = new ProgramValvePointModel()
                    {
                        Name = item.Name,
                        Register = item.Register,
                        DeviceCode = item.DeviceCode,
                        DeviceName = item.DeviceName
                    };
                    m_finalSelectPoints.Add(p);
                    // Storing the key here hides this point from the next add dialog.
                    m_finalSelectDicControlPoint.TryAdd(item.DeviceCode + "," + item.Register, item);
                }
                // Clearing and then reassigning forces the ListView to redraw, because a plain
                // List raises no change events.
                listview_timelen.ItemsSource = null;
                listview_timelen.ItemsSource = m_finalSelectPoints;
            }
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        private void ShowPointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                stack_btn.IsVisible = true;
                point_stack.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                point_stack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        private void AddPoint_Tapped(object sender, EventArgs e)
        {
            // Hiding first resets both overlays before the point dialog is shown.
            ShowPointDataView(false);
            ShowInputView(false);
            ShowPointDataView(true);
            more_point_listview.ItemsSource = null;
            // Only points whose key is not yet recorded are offered: once "A,3" is chosen, that
            // point is left out of the list.
            if (m_finalSelectPoints.Count > 0)
            {
                var showPointList = new List<PointIdentity>();
                foreach (var item in m_orgPointList)
                {
                    if (!m_finalSelectDicControlPoint.Keys.Contains(item.DeviceCode + "," + item.Register))
                    {
                        showPointList.Add(item);
                    }
                }
                more_point_listview.ItemsSource = showPointList;
            }
            else
            {
                more_point_listview.ItemsSource = m_orgPointList;
            }
        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are refused.
            if (ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // The row is found two parents up from the tapped button, so this depends on the
            // cell's layout.
            var listviewCell = (sender as ImageButton).Parent.Parent as ViewCell;
            if (listviewCell != null)
            {
                var point = listviewCell.BindingContext as ProgramValvePointModel;
                var result = await this.DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
                if (result)
                {
                    if (m_finalSelectPoints.Contains(point))
                    {
                        m_finalSelectPoints.Remove(point);
                        // Removing the key makes the point available again in the add dialog.
                        m_finalSelectDicControlPoint.TryRemove(point.DeviceCode + "," + point.Register, out _);
                        listview_timelen.ItemsSource = null;
                        listview_timelen.ItemsSource = m_finalSelectPoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the dialog that sets one duration for every row.
        /// </summary>
        private void MoreInput_Tapped(object sender, EventArgs e)
        {
            ShowInputView(true);
        }

        private void ShowInputView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            inputStack.IsVisible = bShow;
        }

        private void MoreConfirmButton_Clicked(object sender, EventArgs e)
        {
            var text = entry_timelen.Text;
            var length = 0;
            // The text must be non-empty and numeric, and zero is rejected.
            if (!string.IsNullOrEmpty(text) && BitUtils.IsNumeric(text))
            {
                length = Convert.ToInt32(text);
                if (length == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("时长输入有误，请重新输入大于0正整数");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("时长输入有误，请重新输入大于0正整数");
                return;
            }

            //循环赋值
            foreach (var point in m_finalSelectPoints)
            {
                point.OpenSpan = length;
            }
            ShowInputView(false);
        }
    }
}
