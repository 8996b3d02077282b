/*
 * Lets the user build a device program: a timing mode with week days or an odd/even/every-day
 * order, a set of start times, a formula, a condition type and, for non-normal conditions, trigger
 * points. On its first appearance the page loads formulas, sensor points and common programs for
 * the device from ApiClient, one request after another, and a volatile flag keeps later
 * appearances from loading again. A single dimmed backdrop (bgStack) sits under every popup: the
 * time picker, the shared list used for both formulas and conditions, and the multi-select point
 * list. Fertilizer operations come back from ProgramTimeLenPage through ObjectDataReturn, which
 * OnAppearing reads each time the page shows.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using AgriIot.Serve;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Segmented.Control;
using Plugin.Segmented.Event;
namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramPTPage : ContentPage, IDataReturnBack
    {
        /// <summary>
        /// Holds 0 until the first-appearance loading in OnAppearing has finished, then 1. It is
        /// read and written with Thread.VolatileRead/VolatileWrite so that later appearances, such
        /// as returning from a pushed page, skip the server requests.
        /// </summary>
        private int m_dataLoad = 0;
        private int m_deviceId;
        private List<Formula> m_formulas = new List<Formula>();
        /// <summary>
        /// Full sensor point list from the server; Query filters it by name and drops points
        /// already confirmed as triggers.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        /// <summary>
        /// Points ticked in the point popup but not yet confirmed. They move to
        /// m_finalSelectTriggerPoints on confirm and are discarded on cancel or a backdrop tap.
        /// </summary>
        private List<PointIdentity> m_selectPoints = new List<PointIdentity>();
        /// <summary>
        /// Confirmed trigger points shown in lvwPoint. The list is cleared whenever a different
        /// condition type is chosen.
        /// </summary>
        private List<ProgramTriggerPoint> m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>();
        //选中的肥料操作
        private List<ProgramValvePoint> m_selectRushenPoint = new List<ProgramValvePoint>();
        private Formula m_selectedFormula;
        private ConditionName m_selCondition;
        /// <summary>
        /// Day-order value set by UpdateWeekCollectionView for the odd, even and uniform modes; the
        /// daily-cycle mode leaves it unchanged.
        /// </summary>
        private int m_selDayIndex;
        /// <summary>
        /// Slider fraction, shown as a percentage: 0.5 becomes "50%".
        /// </summary>
        private double m_sliderValue = 1;
        private IDataUpdatable m_parentReload;
        private List<string> m_commonNames;
        private List<DRANORORoundingComminProgramModel> m_dranoRoCommonPrograms = new List<DRANORORoundingComminProgramModel>();

        /// <summary>
        /// Set by a page this one pushes through IDataReturnBack; OnAppearing reads it as a
        /// List&lt;ProgramValvePoint&gt;.
        /// </summary>
        public object ObjectDataReturn { get;set; }
        public AddProgramPTPage(int devId, IDataUpdatable dataReload, List<string> commonNames)
        {
            InitializeComponent();
            // Black backdrop at alpha 0.7, so the page stays visible but dimmed behind popups.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_deviceId = devId;
            m_parentReload = dataReload;
            m_commonNames = commonNames;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Runs the setup and the three requests only on the first appearance; the flag is
            // written only after all awaits complete.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                //显示时间绑定
                cg_collview.BindingContext = new WeekDayViewModel();
                SegmentedControl.ItemsSource = ComConstants.DRANORO_Program_TimingList;
                time_collection.BindingContext = new TimeSpanViewModel();
                
                // Shows the slider's starting value in the label. UpdateSliderView writes it only
                // if the slider is visible.
                UpdateSliderView(slider_view.Value);
                // Preselects the first condition so the condition entry and the visible sections
                // start in a consistent state.
                if (ComConstants.DRANORO_ConditionList!=null&&ComConstants.DRANORO_ConditionList.Count>0)
                {
                    m_selCondition = ComConstants.DRANORO_ConditionList[0];
                    UpdateConditionView(m_selCondition);
                }
             
                // Requests run in sequence. Each method catches its own exceptions and shows an
                // alert, so a failure in one does not stop the next.
                await RequestFormulaData(m_deviceId);
                await RequestSensorPointData(m_deviceId);
                await RequestCommonProgramData();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            // ObjectDataReturn is not reset here, so the same returned list is reassigned on every
            // later appearance; a value of any other type is ignored.
            if (ObjectDataReturn!=null)
            {
                List<ProgramValvePoint> reList = ObjectDataReturn as List<ProgramValvePoint>;
                if (reList!=null)
                {
                    m_selectRushenPoint = reList;
                }
            } 
        }

        /// <summary>
        /// Replaces m_orgPointList only when the status equals DRANOROErrorCode.Success and a
        /// result is present; otherwise the previous list stays. A non-success status shows the
        /// server's message, and any exception shows a network alert.
        /// </summary>
        public async Task RequestSensorPointData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(id); ;

                if (result.Status == (int)DRANOROErrorCode.Success)
                {
                    if (result.Result != null)
                    {
                        m_orgPointList = result.Result.ToList<PointIdentity>();
                    }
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
        /// <summary>
        /// Same pattern as the sensor request, but success is tested against the literal status 0.
        /// A failed request keeps the previous formula list.
        /// </summary>
        public async Task RequestFormulaData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                if ((int)result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        m_formulas = (result.Result.ToList());
                    }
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
        
        
        /// <summary>
        /// Clears the list before requesting, so after a failure it stays empty rather than holding
        /// old entries. Each returned program is copied field by field and tagged as an add-program
        /// type.
        /// </summary>
        public async Task RequestCommonProgramData()
        {
            try
            {
                m_dranoRoCommonPrograms.Clear();
                var result = await ApiClient.GetInstance().GetWaterFertilizerCommonProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    var commonPrograms = result.Result;
                    if (commonPrograms != null)
                    {
                        foreach (var item in commonPrograms)
                        {

                            DRANORORoundingComminProgramModel model = new DRANORORoundingComminProgramModel()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                TriggerMode = item.TriggerMode,
                                TimingMode = item.TimingMode,
                                OpenTimes = item.OpenTimes,
                                TriggerPoints = item.TriggerPoints,
                                StartValue = item.StartValue,
                                StopValue = item.StopValue,
                                MaxV = item.MaxV,
                                Factor = item.Factor,
                                FormulaId = item.FormulaId,
                                Status = item.Status,
                                ValvePoints = item.ValvePoints,
                                ProgramType = (int)eDRANOROProgramType.DRANORO_AddProgram
                            };
                            m_dranoRoCommonPrograms.Add(model);

                        }

                    }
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
    
        private void SegmentedControl_OnSegmentSelected(object sender, SegmentSelectEventArgs e)
        {
            UpdateWeekCollectionView(e.NewValue);
        }
        
        /// <summary>
        /// DailyCycle shows the week-day grid and binds a fresh WeekDayViewModel, which discards
        /// any days picked earlier. The odd, even and uniform modes hide the grid, show a fixed
        /// label and set m_selDayIndex. An unknown index changes nothing.
        /// </summary>
        private void UpdateWeekCollectionView(int timingModelIndex)
        {
            switch (timingModelIndex)
            {
                case (int)eDRANOROTimingModel.DailyCycle://每日执行
                    cg_collview.IsVisible = true;
                    stack_jiange.IsVisible = false;
                    cg_collview.BindingContext = new WeekDayViewModel();
                    break;
                case (int)eDRANOROTimingModel.OddDays://奇数日执行
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "奇数日";
                    m_selDayIndex = (int)eDRANORODayOrder.DRANORO_Odd;
                    break;
                case (int)eDRANOROTimingModel.EvenDays://偶数日执行
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "偶数日";
                    m_selDayIndex = (int)eDRANORODayOrder.DRANORO_Even;
                    break;
                case (int)eDRANOROTimingModel.UniformOne:
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "每日";
                    m_selDayIndex = (int)eDRANORODayOrder.DRANORO_EveryDay;
                    break;
                default:
                    break; ;
            }
        }
      

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Only restyles the tapped label as a blue underlined link.
        /// </summary>
        private void NowWater_Tapped(object sender, EventArgs e)
        {
            Label nowWaterLabel = sender as Label;
            if (nowWaterLabel != null)
            {
                nowWaterLabel.TextColor = Color.Blue;
                nowWaterLabel.TextDecorations = TextDecorations.Underline;
            }
        }
        
        private void Weekday_Clicked(object sender, EventArgs e)
        {
            ImageButton btn = sender as ImageButton;
            if (btn != null)
            {
                var model = btn.BindingContext as WeekDayModel;
                if (model != null)
                {
                    ChangeDay(model);
                }
            }
        }
        /// <summary>
        /// Toggles a day by comparing the current image with SourceOn: on becomes SourceNormal,
        /// anything else becomes SourceOn.
        /// </summary>
        private void ChangeDay(WeekDayModel selModel)
        {
            if (selModel.Source == selModel.SourceOn)
            {
                selModel.Source = selModel.SourceNormal;
            }
            else
            {
                selModel.Source = selModel.SourceOn;
            }
        }

  

        /// <summary>
        /// The label updates only when a drag ends, not while the thumb moves.
        /// </summary>
        private void Slider_DragCompleted(object sender, EventArgs e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                UpdateSliderView(slider.Value);
            }
        }
        private void UpdateSliderView(double value)
        {
            if (slider_view.IsVisible)
            {
                 m_sliderValue= value;
                 lbl_slider.Text = (m_sliderValue * 100).ToString() + "%";
            }
        }

        /// <summary>
        /// Passes this page as the return target along with the current fertilizer operations; the
        /// edited list comes back through ObjectDataReturn.
        /// </summary>
        private void TimeLen_Set_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ProgramTimeLenPage(m_deviceId,this, m_selectRushenPoint));
        }
        
        private void AddOperation_Click(object sender, EventArgs e)
        {
            ShowTimePicker(true);
        }
        /// <summary>
        /// A backdrop tap acts as cancel for every popup: it drops pending point picks and hides
        /// every overlay.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            HiddenAllPopView();
        }
        private void HiddenAllPopView()
        {
            bgStack.IsVisible = false;
            customView.IsVisible = false;
            new_timepicker.IsShowTimePicker = false;
            groupView.IsVisible = false;
            pop_listview.IsVisible = false;
            pointStack.IsVisible = false;
        }
        /// <summary>
        /// The picked time is stored with an hh:mm string, so 7:05 gives "07:05". Any non-empty
        /// message from AddTimeSpanView is shown as an alert.
        /// </summary>
        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            var selTimeSpan = new_timepicker.ReciveTime;
            TimeSpanViewModel model = time_collection.BindingContext as TimeSpanViewModel;
            if (model != null)
            {
                string msg = model.AddTimeSpanView(new TimeSpanModel()
                {
                    Timespan = selTimeSpan,
                    StrTimespan = selTimeSpan.ToString(@"hh\:mm")
                });
                if (!string.IsNullOrEmpty(msg))
                {
                    DependencyService.Get<IMessage>().ShortAlert(msg);
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then removes the TimeSpanModel bound to the tapped label; any
        /// non-empty message from RemoveTimeSpanView is shown.
        /// </summary>
        private async void DeleteTime_Tapped(object sender, EventArgs e)
        {
            var result = await DisplayAlert(string.Empty, "确定删除时间?", "确定", "取消");
            if (result)
            {
                TimeSpanViewModel model = time_collection.BindingContext as TimeSpanViewModel;
                if (model != null)
                {
                    Label lbl = sender as Label;
                    if (lbl != null)
                    {
                        TimeSpanModel spanModel = lbl.BindingContext as TimeSpanModel;
                        if (spanModel != null)
                        {
                            string msg = model.RemoveTimeSpanView(spanModel);
                            if (!string.IsNullOrEmpty(msg))
                            {
                                DependencyService.Get<IMessage>().ShortAlert(msg);
                            }
                        }
                    }
                }
            }
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // Formatting the current time as "HH:mm:ss" and parsing it back gives a TimeSpan
                // of the time of day with fractions of a second dropped, for example 14:30:05.
                new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                bgStack.IsVisible = false;
                customView.IsVisible = false;
                new_timepicker.IsShowTimePicker = false;
            }
        }
        
       
        /// <summary>
        /// The entry only opens the formula list; the keyboard is hidden whatever the sender is.
        /// </summary>
        private void Peifang_Focused(object sender, FocusEventArgs e)
        {
           if (sender is CustomEntry)
            {
                peifang_listview.ItemsSource = m_formulas;
                ShowPopPeifangView(true);
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        /// <summary>
        /// The same popup list serves both formulas and conditions; its ItemsSource is set by the
        /// caller before it is shown.
        /// </summary>
        private void ShowPopPeifangView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pop_listview.IsVisible = bShow;
        }

        /// <summary>
        /// The selected item's type decides what was picked: a Formula fills the formula entry, and
        /// a ConditionName switches the visible sections and clears the confirmed trigger points.
        /// </summary>
        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPopPeifangView(false);
            //选择了配方
            Formula formula = e.SelectedItem as Formula;
            if (formula != null)
            {
                entry_peifang.Text = formula.Name;
                m_selectedFormula = formula;
            }
            else
            {
                //选择了条件类型
                ConditionName selCondition = e.SelectedItem as ConditionName;
                if (selCondition != null)
                {
                    m_selCondition = selCondition;
                    UpdateConditionView(selCondition);
                    m_finalSelectTriggerPoints.Clear();
                    lvwPoint.ItemsSource = null;
                }
            }
            // Clearing the selection lets the same item be picked again later. It raises
            // ItemSelected once more with a null item, which matches neither type and only hides
            // the already hidden popup.
            peifang_listview.SelectedItem = null;
        }

        /// <summary>
        /// The normal condition shows the week-day and time sections and blanks entry_open; every
        /// other condition shows the trigger-point and start/stop sections instead.
        /// </summary>
        private void UpdateConditionView(ConditionName condition)
        {
            entry_condition.Text = condition.Name;
            if (condition.Id == (int)eDRANOROCondition.DRANORO_Normal)
            {
                grid_aboutpoint.IsVisible = false;
                grig_start_stop.IsVisible = false;
                entry_open.Text = "";
                stack_weekDay.IsVisible = true;
                time_collection.IsVisible = true;
            }
            else
            {
                grid_aboutpoint.IsVisible = true;
                grig_start_stop.IsVisible = true;
                stack_weekDay.IsVisible = false;
                time_collection.IsVisible = false;
            }
        }
      
        private void Condition_Focused(object sender, FocusEventArgs e)
        {
            peifang_listview.ItemsSource = ComConstants.DRANORO_ConditionList;
            ShowPopPeifangView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
       
        /// <summary>
        /// Keeps points whose name contains the text and drops those already confirmed, matched on
        /// DeviceCode and Name. A point is added only when the inner loop reaches the last
        /// confirmed entry without a match. With confirmed [A, B], candidate C misses at i=0 and is
        /// added at i=1; candidate A breaks at i=0.
        /// </summary>
        private IEnumerable<PointIdentity> Query(string text)
        {
            var list = m_orgPointList.Where(item => item.Name.Contains(text));
            if (m_finalSelectTriggerPoints.Count == 0)
            {
                return list;
            }
            else
            {
                List<PointIdentity> findList = new List<PointIdentity>();
                foreach (var point in list)
                {
                    for (int i = 0; i < m_finalSelectTriggerPoints.Count; i++)
                    {
                        var finalP = m_finalSelectTriggerPoints[i];
                        if (point.DeviceCode == finalP.DeviceCode&&point.Name==finalP.Name)
                        {
                            break;
                        }
                        else
                        {
                            if (i == m_finalSelectTriggerPoints.Count - 1)
                            {
                                findList.Add(point);
                            }
                        }
                    }
                }
                return findList;
            }
        }
        /// <summary>
        /// Appends the pending points as ProgramTriggerPoint copies without checking for
        /// duplicates. ItemsSource is set to null and back because a plain List raises no change
        /// notifications, so rebinding is what refreshes lvwPoint.
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                foreach (var item in m_selectPoints)
                {
                    ProgramTriggerPoint finalPoint = new ProgramTriggerPoint()
                    {
                        Name = item.Name,
                        Register = item.Register,
                        DeviceName = item.DeviceName,
                        DeviceCode = item.DeviceCode,
                    };
                    m_finalSelectTriggerPoints.Add(finalPoint);
                }
                lvwPoint.ItemsSource = null;
                //绑定显示选中的触发点
                lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
            }
            m_selectPoints.Clear();
            ShowMorePointDataView(false);
        }
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            ShowMorePointDataView(false);
        }

        /// <summary>
        /// Hiding clears bgStack, pointStack, groupView and the buttons but leaves
        /// more_point_listview marked visible.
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
                more_point_listview.IsVisible = true;
                stack_btn.IsVisible = false;
            }
        }

        /// <summary>
        /// Keeps m_selectPoints in step with the checkboxes: a check adds the bound point and an
        /// uncheck removes it.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (sender is CheckBox chk)
            {
                var point = chk.BindingContext as PointIdentity;
                if (point != null)
                {
                    if (chk.IsChecked)
                    {
                        m_selectPoints.Add(point);
                    }
                    else
                    {
                        m_selectPoints.Remove(point);
                    }
                }
            }
        }
    }
}
