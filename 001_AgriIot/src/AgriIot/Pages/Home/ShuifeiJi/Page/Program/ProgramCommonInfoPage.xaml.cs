/*
 * Lets the user view and edit one common program of a water-fertilizer device. On first appearance
 * it loads the device's formulas, sensor points and common programs in that order, then binds the
 * program to the views. On later appearances it only takes a list of valve points handed back
 * through ObjectDataReturn. While the page is visible it listens for "rounding_program" messages
 * that update the program status. A shared dark overlay (bgStack) sits behind every popup: the
 * time picker, one list reused for both formulas and trigger conditions, and the point picker. The
 * trigger condition decides which views show: weekday or day-pattern timing with start times, or
 * automatic trigger points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using AgriIot.Serve;
using AgriIot.Views;
using Plugin.Segmented.Event;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramCommonInfoPage : ContentPage, IDataReturnBack
    {
        /// <summary>
        /// Set to 1 through Thread.VolatileWrite only after the first load and binding finish, so
        /// later OnAppearing calls skip the network requests.
        /// </summary>
        private int m_dataLoad;
        private int m_deviceId;
        /// <summary>
        /// True while the page is off screen. It blocks late message callbacks and stops
        /// OnDisappearing from unsubscribing twice.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Replaced by RequestFormulaData. It feeds the formula popup and is searched for the
        /// program's FormulaId.
        /// </summary>
        private List<Formula> m_formulas = new List<Formula>();
        private Formula m_selectedFormula;
        /// <summary>
        /// Chosen entry of ComConstants.DRANORO_ConditionList. An Id of 0 selects the timed views
        /// in UpdateWeekDayCondition, and any other Id selects the trigger-point views.
        /// </summary>
        private ConditionName m_selCondition;
        /// <summary>
        /// Single flag bit set by UpdateWeekCollectionView for day-pattern modes 1 to 3.
        /// </summary>
        private int m_selDayIndex;
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// Every sensor point of the device. Query filters it by name.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        private DRANORORoundingComminProgramModel m_currentProgram;
        /// <summary>
        /// Points picked in the point popup but not yet confirmed. The list is emptied on confirm,
        /// cancel and background tap.
        /// </summary>
        private List<PointIdentity> m_selectPoints = new List<PointIdentity>();
        /// <summary>
        /// Confirmed trigger points shown in lvwPoint.
        /// </summary>
        private List<ProgramTriggerPoint> m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>();
        /// <summary>
        /// Valve points passed to ProgramTimeLenPage. The list is replaced when a list of valve
        /// points comes back.
        /// </summary>
        private List<ProgramValvePoint> m_selectRushenPoint = new List<ProgramValvePoint>();

        /// <summary>
        /// Fraction shown as a percentage, for example 0.35 is shown as "35%".
        /// </summary>
        private double m_sliderValue = 1;
        private List<DRANORORoundingComminProgramModel> m_dranoRoCommonPrograms = new List<DRANORORoundingComminProgramModel>();
        /// <summary>
        /// Names of the other programs. The constructor removes the current program's own name.
        /// </summary>
        private List<string> m_commonNames = new List<string>();
        /// <summary>
        /// Read in OnAppearing after a child page returns. Only a List&lt;ProgramValvePoint&gt; is
        /// acted on.
        /// </summary>
        public object ObjectDataReturn { get; set; }

        /// <summary>
        /// Only stores arguments and sets up static views. Network loading waits for OnAppearing.
        /// </summary>
        public ProgramCommonInfoPage(int devId, DRANORORoundingComminProgramModel model,IDataUpdatable dataReload, List<string> commonNames)
        {
            InitializeComponent();
            // Black at 70% alpha, used as the overlay behind every popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            lbl_title.Text = model.Name;
            m_deviceId = devId;
            m_parentReload = dataReload;
            m_currentProgram = model;

            m_commonNames.AddRange(commonNames);
            // List.Remove drops only the first matching name, so any duplicate of the current name
            // stays.
            m_commonNames.Remove(model.Name);


            // The selected segment index is passed to UpdateWeekCollectionView.
            SegmentedControl.ItemsSource = ComConstants.DRANORO_Program_TimingList;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {              
                // The order matters: formulas must be loaded before UpdateBindingViews matches
                // FormulaId. Each request catches its own errors, so a failure still lets the next
                // one run.
                await RequestFormulaData(m_deviceId);
                await RequestSensorPointData(m_deviceId);
                await RequestCommonProgramData();
                UpdateBindingViews();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            else
            {
                // The as-cast ignores any other returned type, and the earlier valve selection is
                // kept.
                if (ObjectDataReturn != null)
                {
                    //处理选择准入的点位
                    List<ProgramValvePoint> points = ObjectDataReturn as List<ProgramValvePoint>;
                    if (points != null)
                    {
                        m_selectRushenPoint = points;
                    }
                }
            }


            // Subscribes on every appearance and is paired with the unsubscribe in OnDisappearing.
            // Clearing m_disposed re-enables the callback.
            AddNotify();//添加消息通知
            m_disposed = false;
        }


        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The guard keeps repeated disappear events from unsubscribing again.
            if (!m_disposed)
            {
                MessagingCenter.Unsubscribe<LoginPage, MessagePushStatus>(this, "rounding_program");
                m_disposed = true;
            }
        }


        private void AddNotify()
        {
            // The message comes from LoginPage. The handler is marshalled to the main thread, and
            // m_disposed is checked under lock(this) so a status arriving after the page has gone
            // is dropped.
            MessagingCenter.Subscribe<LoginPage, MessagePushStatus>(this, "rounding_program", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                //节点变化有消息通知回来
                               m_currentProgram.Status=model.Value;
                            }
                            catch (Exception)
                            {
                                // Any exception during the update is reported as a weak or failed
                                // network.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// TriggerMode is used as an index into the condition list. If it is out of range, the
        /// condition views are left untouched and m_selCondition stays null, but valve points,
        /// formula and slider are still applied.
        /// </summary>
        private void UpdateBindingViews()
        {
            BindingContext = m_currentProgram;

            // For example, with three conditions a TriggerMode of 2 picks the third one, while a
            // TriggerMode of 3 skips this block.
            if (ComConstants.DRANORO_ConditionList.Count > m_currentProgram.TriggerMode)
            {
                m_selCondition = ComConstants.DRANORO_ConditionList[m_currentProgram.TriggerMode];
                UpdateWeekDayCondition(m_selCondition);

                if (m_selCondition.Id > 0)
                {
                    if (m_currentProgram.TriggerPoints != null)
                    {
                        // ToList copies the elements into a new list, so adding or clearing points
                        // does not change the model's TriggerPoints collection.
                        m_finalSelectTriggerPoints = m_currentProgram.TriggerPoints.ToList();
                    }
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                }
                else
                {
                    //显示周开启时间
                    UpdateWeekCollectionView(m_currentProgram.TimingModeIndex);
                    //开启时间段
                    TimeSpanViewModel timeSpanVM = new TimeSpanViewModel();
                    int index = 0;
                    // OpenTimes are minutes, for example 390 gives 06:30. The "hh" format shows
                    // only the hours component, so 1500 minutes (one day and one hour) shows as
                    // "01:00". Ids run from 0 in order.
                    foreach (int item in m_currentProgram.OpenTimes)
                    {
                        timeSpanVM.StartTimeSpans.Add(new TimeSpanModel() { Id = index++, Timespan= TimeSpan.FromMinutes(item) ,StrTimespan=TimeSpan.FromMinutes(item).ToString("hh\\:mm")});
                    }
                    time_collection.BindingContext = timeSpanVM;
                }
            }

            if (m_currentProgram.ValvePoints != null)
            {
                // Done on the first load only. Later returns from ProgramTimeLenPage replace this
                // list in OnAppearing.
                m_selectRushenPoint = m_currentProgram.ValvePoints.ToList();
            }
            if (!string.IsNullOrEmpty(m_currentProgram.FormulaId))
            {
                // Linear search by Id. If nothing matches, m_selectedFormula stays null and
                // entry_peifang keeps its text.
                foreach (Formula item in m_formulas)
                {
                    if (item.Id == m_currentProgram.FormulaId)
                    {
                        m_selectedFormula = item;
                        entry_peifang.Text = item.Name;
                        break;
                    }
                }
            }

            // Factor is treated as a fraction. UpdateSliderView ignores it while slider_view is
            // hidden.
            UpdateSliderView(m_currentProgram.Factor);//更新百分比
        }

        // 在线查询监测点.
        public async Task RequestSensorPointData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(id);

                if (result.Status == 0) // 数据正确
                {
                    if (result.Result != null)
                    {
                        m_orgPointList = result.Result.ToList();
                    }
                }
                else // 出现业务错误
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        // 在线查询肥方列表
        public async Task RequestFormulaData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);

                if (result.Status == 0) // 数据正确
                {
                    if (result.Result != null)
                    {
                        m_formulas = result.Result.ToList();
                    }
                }
                else // 出现业务错误
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task RequestCommonProgramData()
        {
            try
            {
                // Cleared before the request, so a failed request leaves the list empty rather
                // than stale.
                m_dranoRoCommonPrograms.Clear();
                var result = await ApiClient.GetInstance().GetWaterFertilizerCommonProgramsAsync(m_deviceId);

                if (result.Status == 0)
                {
                    DRANOROCommonProgram[] results = result.Result;
                    if (results != null)
                    {
                        // Each DTO is copied field by field into a model, and ProgramType is set
                        // to 1 for every item.
                        foreach (var getItem in results)
                        {
                            DRANORORoundingComminProgramModel model =
                                new DRANORORoundingComminProgramModel()
                                {
                                    Id = getItem.Id,
                                    Name = getItem.Name,
                                    TriggerMode = getItem.TriggerMode,
                                    TimingMode = getItem.TimingMode,
                                    OpenTimes = getItem.OpenTimes,
                                    TriggerPoints = getItem.TriggerPoints,
                                    StartValue = getItem.StartValue,
                                    StopValue = getItem.StopValue,
                                    MaxV = getItem.MaxV,
                                    Factor = getItem.Factor,
                                    FormulaId = getItem.FormulaId,
                                    Status = getItem.Status,
                                    ValvePoints = getItem.ValvePoints,
                                    ProgramType = 1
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
            //更改UI显示
            UpdateWeekCollectionView(e.NewValue);
        }

        /// <summary>
        /// Mode 0 shows weekday buttons. Modes 1 to 3 hide them, show a day-pattern label (odd
        /// days, even days, every day) and set one flag bit: bits 7, 8 and 9, above the seven
        /// weekday bits. Any other value changes nothing.
        /// </summary>
        private void UpdateWeekCollectionView(int timingModelIndex)
        {
            switch (timingModelIndex)
            {
                case 0:
                    cg_collview.IsVisible = true;
                    stack_jiange.IsVisible = false;
                    //星期几
                    WeekDayViewModel vm = new WeekDayViewModel();
                    //使用周
                    int item = m_currentProgram.TimingMode;//保存的数据
                    foreach (WeekDayModel weekday in vm.WeekDayModels)
                    {
                        switch (weekday.Id)
                        {
                            case 7:
                                // Id 7 maps to bit 0, and Id n (1 to 6) maps to bit n. For
                                // example, TimingMode 0x0003 lights Id 7 and Id 1.
                                weekday.Source = ((item & 0x0001) == 1 ? weekday.SourceOn : weekday.SourceNormal);
                                break;
                            case 1:
                                weekday.Source = ((item >> 1 & 0x0001) == 1 ? weekday.SourceOn : weekday.SourceNormal);
                                break;
                            case 2:
                                weekday.Source = ((item >> 2 & 0x0001) == 1 ? weekday.SourceOn : weekday.SourceNormal);
                                break;
                            case 3:
                                weekday.Source = ((item >> 3 & 0x0001) == 1 ? weekday.SourceOn : weekday.SourceNormal);
                                break;
                            case 4:
                                weekday.Source = ((item >> 4 & 0x0001) == 1 ? weekday.SourceOn : weekday.SourceNormal);
                                break;
                            case 5:
                                weekday.Source = ((item >> 5 & 0x0001) == 1 ? weekday.SourceOn : weekday.SourceNormal);
                                break;
                            case 6:
                                weekday.Source = ((item >> 6 & 0x0001) == 1 ? weekday.SourceOn : weekday.SourceNormal);
                                break;
                        }
                    }

                    cg_collview.BindingContext = vm;
                    break;
                case 1:
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "奇数日";
                    m_selDayIndex = 0x0080;
                    break;
                case 2:
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "偶数日";
                    m_selDayIndex = 0x0100;
                    break;
                case 3:
                    cg_collview.IsVisible = false;
                    stack_jiange.IsVisible = true;
                    stack_jiange.Text = "每日";
                    m_selDayIndex = 0x0200;
                    break;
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
            Label sen = sender as Label;
            if (sen != null)
            {
                sen.TextColor = Color.Blue;
                sen.TextDecorations = TextDecorations.Underline;
            }
        }

        private void Weekday_Clicked(object sender, EventArgs e)
        {
            ImageButton sen = sender as ImageButton;
            if (sen != null)
            {
                WeekDayModel selModel = sen.BindingContext as WeekDayModel;
                if (selModel != null)
                {
                    ChangeDay(selModel);
                }
            }
        }
        /// <summary>
        /// The on/off state lives only in which image Source is set. Tapping flips it.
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

        private void Slider_DragCompleted(object sender, EventArgs e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                UpdateSliderView(slider.Value);
            }
        }

        /// <summary>
        /// When slider_view is hidden, neither m_sliderValue nor the label changes.
        /// </summary>
        private void UpdateSliderView(double value)
        {
            if (slider_view.IsVisible)
            {
                m_sliderValue = value;
                lbl_slider.Text = Math.Round(m_sliderValue * 100) + "%";
            }
        }


        private void TimeLen_Set_Tapped(object sender, EventArgs e)
        {
            // Hands over this page and the current valve list. OnAppearing later reads any valve
            // list returned in ObjectDataReturn.
            this.Navigation.PushAsync(new ProgramTimeLenPage(m_deviceId, this, m_selectRushenPoint));
        }

        private void AddOperation_Click(object sender, EventArgs e)
        {
            ShowTimePicker(true);
        }

        /// <summary>
        /// Tapping the overlay throws away unconfirmed point choices and closes every popup.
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

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            //获取时间后插值.
            TimeSpan timeSpan = new_timepicker.ReciveTime;
            TimeSpanViewModel vm = time_collection.BindingContext as TimeSpanViewModel;
            if (vm != null)
            {
                // AddTimeSpanView returns a non-empty message when it rejects the time, and that
                // message is shown as a toast. The new model gets no explicit Id here.
                string result=vm.AddTimeSpanView(new TimeSpanModel() { Timespan = timeSpan, StrTimespan = timeSpan.ToString("hh\\:mm")});
                if (!string.IsNullOrEmpty(result))
                {
                    DependencyService.Get<IMessage>().ShortAlert(result);
                }
            }
        }

        private async void DeleteTime_Tapped(object sender, EventArgs e)
        {
            // The time is removed only after the user confirms. The model is taken from the tapped
            // label's BindingContext.
            if (await DisplayAlert(string.Empty,"确定删除时间?","确定", "取消"))
            {
                TimeSpanViewModel vm = time_collection.BindingContext as TimeSpanViewModel;
                if (vm != null)
                {
                    Label sen = sender as Label;
                    if (sen != null)
                    {
                        TimeSpanModel model = sen.BindingContext as TimeSpanModel;
                        if (model != null)
                        {
                            string result=vm.RemoveTimeSpanView(model);
                            if (!string.IsNullOrEmpty(result))
                            {
                                DependencyService.Get<IMessage>().ShortAlert(result);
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
                // The string round trip sets the picker to the current time with the fractional
                // seconds dropped.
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
        /// Only a CustomEntry opens the formula list. The keyboard is hidden in every case.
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
        /// The same list and overlay serve both formulas and conditions.
        /// peifang_listview_ItemSelected tells them apart by item type.
        /// </summary>
        private void ShowPopPeifangView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pop_listview.IsVisible = bShow;
        }

        /// <summary>
        /// Resetting SelectedItem to null at the end raises this event again. Both casts then fail,
        /// so that second pass only hides the popup.
        /// </summary>
        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPopPeifangView(false);
            Formula model = e.SelectedItem as Formula;
            if (model != null)
            {
                entry_peifang.Text = model.Name;
                m_selectedFormula = model;
            }
            else
            {
                ConditionName condition = e.SelectedItem as ConditionName;
                if (condition != null)
                {
                    entry_condition.Text = condition.Name;
                    m_selCondition = condition;
                    UpdateWeekDayCondition(condition);
                    //清除已选择的条件
                    m_finalSelectTriggerPoints.Clear();
                    lvwPoint.ItemsSource = null;
                }
            }
            peifang_listview.SelectedItem = null;
        }

        /// <summary>
        /// Id 0 shows weekday and start-time views and blanks entry_open. Any other Id shows the
        /// point grid and start/stop values.
        /// </summary>
        private void UpdateWeekDayCondition(ConditionName condition)
        {
            //手动
            if (condition.Id == 0)
            {
                grid_aboutpoint.IsVisible = false;
                grig_start_stop.IsVisible = false;
                entry_open.Text = "";
                stack_weekDay.IsVisible = true;
                time_collection.IsVisible = true;
            }
            else  //自动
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
        /// Returns points whose name contains the text (string.Contains is ordinal and
        /// case-sensitive), leaving out those already confirmed by matching both DeviceCode and
        /// Name. With no confirmed points it returns the lazy filtered sequence directly.
        /// </summary>
        private IEnumerable<PointIdentity> Query(string text)
        {
            IEnumerable<PointIdentity> allItems = m_orgPointList.Where(item => item.Name.Contains(text));
            if (m_finalSelectTriggerPoints.Count == 0)
            {
                return allItems;
            }

            List<PointIdentity> datas = new List<PointIdentity>();
            foreach (var itemPoint in allItems)
            {
                if (m_finalSelectTriggerPoints.Count > 0)
                {
                    for (int i = 0; i < m_finalSelectTriggerPoints.Count; i++)
                    {
                        ProgramTriggerPoint model = m_finalSelectTriggerPoints[i];
                        if (itemPoint.DeviceCode == model.DeviceCode
                            && itemPoint.Name == model.Name)
                        {
                            break;
                        }
                        // Added only when the loop reaches the last confirmed point without a
                        // match. For example, with confirmed points A and B, a point C is added at
                        // index 1, while A breaks out at index 0.
                        if (i == m_finalSelectTriggerPoints.Count - 1)
                        {
                            datas.Add(itemPoint);
                        }
                    }
                }
            }
            return datas;
        }



        /// <summary>
        /// Turns each pending point into a ProgramTriggerPoint. Duplicates are avoided only through
        /// Query leaving out already confirmed points.
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                foreach (PointIdentity item in m_selectPoints)
                {
                    ProgramTriggerPoint model = new ProgramTriggerPoint()
                    {
                        Name = item.Name,
                        Register = item.Register,
                        DeviceName = item.DeviceName,
                        DeviceCode = item.DeviceCode
                    };

                    m_finalSelectTriggerPoints.Add(model);
                }
                // Setting ItemsSource to null and back forces the list view to redraw, because a
                // plain List raises no change notifications.
                lvwPoint.ItemsSource = null;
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
        /// Shows or hides the point-picker popup together with the shared overlay.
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
    }
}
