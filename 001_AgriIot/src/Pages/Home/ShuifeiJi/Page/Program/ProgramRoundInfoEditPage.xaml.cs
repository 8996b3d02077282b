/*
 * Edits one rounding program of a water-fertilizer device: the constructor takes the device id,
 * the program model, the parent's reload hook and the other program names. The first OnAppearing
 * loads formulas, sensor points and groups, then binds the model to the form. Pop-up overlays
 * share one background and one list to pick a formula or start condition, a start time, and
 * trigger points filtered by that condition. BtnSave_Click checks the fields in order and builds a
 * RoundingProgram for PutRoundProgramData, which flags the parent for reload and pops the page on
 * success. While visible, the page takes status pushes for this program.
 */
#pragma warning disable CS0108, CS0114

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program {
    using global::System;
    using global::System.CodeDom.Compiler;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using AgriIot.Api;
    using AgriIot.Api.Models;
    using AgriIot.Common;
    using AgriIot.DataLogic;
    using AgriIot.Serve;
    using AgriIot.Utils;
    using AgriIot.Views;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramRoundInfoEditPage : ContentPage {
        /// <summary>
        /// Stays 0 until the first OnAppearing has loaded and bound all data, then set to 1, so
        /// later appearances skip the full reload.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// Formulas of the device, filled by RequestFormulaData and used both to resolve the
        /// model's FormulaId and as the formula pop-up list.
        /// </summary>
        private List<Formula> m_formulas = new List<Formula>();

        private int m_deviceId;

        /// <summary>
        /// Factor sent on save, starting at 1 and changed only through UpdateSliderView while the
        /// slider view is visible.
        /// </summary>
        private double m_sliderValue = 1;

        /// <summary>
        /// All sensor points of the device, the source that Query filters for the trigger point
        /// pop-up.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();

        /// <summary>
        /// Points checked in the pop-up but not yet confirmed; cleared on confirm, cancel and
        /// background tap.
        /// </summary>
        private List<PointIdentity> m_selectPoints = new List<PointIdentity>();

        /// <summary>
        /// Confirmed trigger points shown in lvwPoint and saved with the program; cleared whenever
        /// the start condition changes.
        /// </summary>
        private List<ProgramTriggerPoint> m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>();

        private List<DRANORORoundingGroupModel> m_roundGroupModels = new List<DRANORORoundingGroupModel>();

        /// <summary>
        /// Keyed by program id; a status push for this program cancels the matching source if one
        /// is present.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<string, CancellationTokenSource>();

        /// <summary>
        /// True while the page is hidden, so queued push callbacks that run after OnDisappearing do
        /// nothing.
        /// </summary>
        private bool m_disposed;

        // 保存选中的配方
        private Formula m_selectedFormula;

        // 保存选中的灌溉条件
        private ConditionName m_selCondition;

        // 获取主界面的刷新方法
        private IDataUpdatable m_parentReload;

        /// <summary>
        /// The program being edited; it is also the page's BindingContext, so its Status change
        /// from a push shows on screen.
        /// </summary>
        private DRANORORoundingComminProgramModel m_currentProgram;

        /// <summary>
        /// Marks which time field the picker result goes to; 0 means the start time.
        /// </summary>
        private int m_bStartClick;

        /// <summary>
        /// Start time of day as a TimeSpan, e.g. a stored StartTime of 390 minutes becomes 06:30
        /// and is saved back as 390.
        /// </summary>
        private TimeSpan m_dpStartTime;

        /// <summary>
        /// True while the shared pop-up list shows formulas, false while it shows conditions;
        /// Pop_ListView_Clear only resets the formula when true.
        /// </summary>
        private bool m_bPeiFangShow;

        /// <summary>
        /// Names the edited program must not take; the program's own name is removed so saving it
        /// unchanged passes the duplicate check.
        /// </summary>
        private List<string> m_roundingNames = new List<string>();

        public ProgramRoundInfoEditPage(int devId, DRANORORoundingComminProgramModel model, IDataUpdatable dataReload, List<string> roundingNames)
        {
            this.InitializeComponent();
            // Semi-transparent black overlay (alpha 0.7) shown behind every pop-up.
            this.bgStack.BackgroundColor = new Color(0, 0, 0, 0.7d);
            this.m_deviceId = devId;
            this.m_parentReload = dataReload;
            this.m_currentProgram = model;
            this.m_roundingNames.AddRange(roundingNames);
            this.m_roundingNames.Remove(model.Name);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // First appearance: formulas and points must be loaded before UpdateBindingViews,
            // which looks the program's formula up in m_formulas.
            if (Thread.VolatileRead(ref this.m_dataLoad) == 0)
            {
                await this.RequestFormulaData(this.m_deviceId);
                await this.RequestSensorPointData(this.m_deviceId);
                await this.RequestRoudingGroups(); // 请求组数据
                this.UpdateBindingViews();
                Thread.VolatileWrite(ref this.m_dataLoad, 1);
            }
            else
            {
                // Later appearances only refresh groups, and only when the parent hook has been
                // flagged for re-update.
                if (this.m_parentReload.IsDataReUpdate)
                {
                    await this.RequestRoudingGroups(); // 请求组数据
                }
            }

            // Subscribing again on each appearance pairs with the unsubscribe in OnDisappearing,
            // and m_disposed is reset so queued callbacks act again.
            this.AddNotify();
            this.m_disposed = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // m_disposed keeps the unsubscribe from running twice when the page disappears more
            // than once without reappearing.
            if (this.m_disposed == false)
            {
                MessagingCenter.Unsubscribe<LoginPage, MessagePushStatus>(this, "rounding_program");
                this.m_disposed = true;
            }
        }

        private void AddNotify()
        {
            // Pushes come from LoginPage under the "rounding_program" key; each is marshalled to
            // the main thread because it changes bound UI state.
            MessagingCenter.Subscribe<LoginPage, MessagePushStatus>(this, "rounding_program", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // The lock and m_disposed check drop a push whose callback runs after the page
                    // has been hidden.
                    lock (this)
                    {
                        if (this.m_disposed == false)
                        {
                            try
                            {
                                // Pushes for other program ids are ignored.
                                if (this.m_currentProgram.Id == model.Id)
                                {
                                    this.m_currentProgram.Status = model.Value; // 更新程序运行状态
                                    CancellationTokenSource tokenSrc;
                                    if (this.m_tokenSources.TryGetValue(model.Id, out tokenSrc))
                                    {
                                        tokenSrc.Cancel();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception in handling the push is reported with the generic
                                // network alert.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            }, null);
        }

        private void UpdateBindingViews()
        {
            this.BindingContext = this.m_currentProgram;
            // TriggerMode is used as an index into DRANORO_ConditionList; an index past the list
            // leaves the condition unselected, so saving later demands one.
            if (ComConstants.DRANORO_ConditionList.Count > this.m_currentProgram.TriggerMode)
            {
                this.m_selCondition = ComConstants.DRANORO_ConditionList[this.m_currentProgram.TriggerMode];
                this.UpdateConditionView(this.m_selCondition);
                // A condition with Id above 0 uses trigger points; Id 0 hides the point and start
                // value areas in UpdateConditionView.
                if (this.m_selCondition.Id > 0)
                {
                    if (this.m_currentProgram.TriggerPoints != null)
                    {
                        // Copied to a new list so adding or clearing points on the page does not
                        // touch the model's array until save.
                        this.m_finalSelectTriggerPoints = this.m_currentProgram.TriggerPoints.ToList(); // 初始化选中的测点数据
                    }
                    this.lvwPoint.ItemsSource = this.m_finalSelectTriggerPoints;
                }
            }

            this.m_dpStartTime = TimeSpan.FromMinutes(this.m_currentProgram.StartTime);

            // An empty FormulaId, or an id not among the loaded formulas, leaves no formula
            // selected, and save then sends "".
            if (string.IsNullOrEmpty(this.m_currentProgram.FormulaId) == false)
            {
                foreach (var element in this.m_formulas)
                {
                    if (element.Id == this.m_currentProgram.FormulaId)
                    {
                        this.m_selectedFormula = element;
                        this.entry_peifang.Text = element.Name;
                        break;
                    }
                }
            }

            // Shows the stored factor, e.g. 0.5 displays "50%", if the slider view is visible.
            this.UpdateSliderView(this.m_currentProgram.Factor);
        }

        public async Task RequestSensorPointData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(id);
                if (result.Status == 0)
                {
                    // A successful response with a null result keeps the previous list, empty on
                    // first load.
                    if (result.Result != null)
                    {
                        this.m_orgPointList = result.Result.ToList<PointIdentity>();
                    }
                }
                else
                {
                    // A non-zero status shows the server message and leaves the list unchanged;
                    // network exceptions show the generic alert.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task RequestFormulaData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        // Same handling as the sensor point request: null keeps the old list, a
                        // non-zero status shows the server message.
                        this.m_formulas = result.Result.ToList<Formula>();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task PutRoundProgramData(RoundingProgram program)
        {
            try
            {
                // Sends the program under the device id and the edited program's id.
                var result = await ApiClient.GetInstance().PutRoundProgramDataAsync(this.m_deviceId, this.m_currentProgram.Id, program);
                if (result.Status == 0)
                {
                    // Set before popping so the parent page, on its next update, knows to reload
                    // the changed program.
                    this.m_parentReload.IsDataReUpdate = true; // 请求数据页面主界面主动更新
                    await this.Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("程序修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        private bool CheckProgramStatusEdit()
        {
            // Status values 2, 3 and 4 block editing; any other value allows it.
            if (this.m_currentProgram.Status == 2 ||
                this.m_currentProgram.Status == 3 ||
                this.m_currentProgram.Status == 4)
            {
                return false; // 不允许编辑
            }

            return true;
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            if (CheckProgramStatusEdit() == false)
            {
                DependencyService.Get<IMessage>().ShortAlert("当前程序运行状态，暂不能修改程序参数");
                return; // 提示不允许编辑程序参数
            }

            // BStatus set means the program is running and has to be stopped before it can be
            // saved.
            if (this.m_currentProgram.BStatus)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先停止程序的运行");
                return;
            }

            // 获取程序名称
            var strProgramName = this.entry_name.Text;
            if (string.IsNullOrEmpty(strProgramName))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入程序名称");
                return;
            }

            // Names of the other programs of the device must not be reused.
            if (this.m_roundingNames != null && this.m_roundingNames.Contains(strProgramName))
            {
                DependencyService.Get<IMessage>().ShortAlert("程序名称已存在，请输入新的程序名称");
                return;
            }

            if (this.m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择开启条件");
                return;
            }

            var date = this.dpStartDate.Date;
            var strCycles = this.entry_cycle.Text;
            // Each number field is checked with BitUtils.IsVoildInt before it is converted.
            if (string.IsNullOrEmpty(strCycles) || BitUtils.IsVoildInt(strCycles) == false)
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效循环次数(正整数)");
                return;
            }

            var strOpenCount = this.entry_maxv.Text;
            int maxV;
            if (string.IsNullOrEmpty(strOpenCount) == false && BitUtils.IsVoildInt(strOpenCount))
            {
                maxV = Convert.ToInt32(strOpenCount);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效最大开阀数(不大于8)");
                return;
            }

            // 开始时间
            var startTime = this.m_dpStartTime;
            var strInterval = this.lbl_interval.Text;

            int interval;
            if (string.IsNullOrEmpty(strInterval) == false && BitUtils.IsVoildInt(strInterval))
            {
                interval = Convert.ToInt32(strInterval);
                // The interval is in minutes; 7 × 24 × 60 = 10080, so 10080 is accepted and 10081
                // rejected.
                if (interval > 7 * 24 * 60)
                {
                    DependencyService.Get<IMessage>().ShortAlert("循环间隔不超过7天");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效循环间隔(正整数)");
                return;
            }

            double startValue = 0, stopValue = 0;
            // Trigger points and a start value are only required for point-based conditions; for
            // condition Id 0 the start value is sent as 0.
            if (this.m_selCondition.Id > 0)
            {
                if (this.m_finalSelectTriggerPoints.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择关联测点");
                    return;
                }

                var startValueText = this.entry_open.Text.ToString();
                if (string.IsNullOrEmpty(startValueText) == false && BitUtils.IsNumeric(startValueText))
                {
                    startValue = Convert.ToDouble(startValueText);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效启动值");
                    return;
                }
            }

            // Status is copied unchanged, so saving does not alter the program's run state.
            var program = new RoundingProgram()
            {
                Id = this.m_currentProgram.Id,
                Name = strProgramName,
                TriggerMode = this.m_selCondition.Id,
                StartDate = date.ToString("yyyy-MM-dd"),
                StartTime = Convert.ToInt32(startTime.TotalMinutes),
                TriggerPoints = this.m_finalSelectTriggerPoints.ToArray(),
                StartValue = startValue,
                StopValue = stopValue,
                MaxV = maxV,
                CycleCount = Convert.ToInt32(strCycles),
                CycleInterval = interval,
                Factor = this.m_sliderValue,
                FormulaId = this.m_selectedFormula == null ? "" : this.m_selectedFormula.Id,
                Status = this.m_currentProgram.Status, // 保存程序状态
                RainStop = 0
            };

            // 请求数据保存
            await this.PutRoundProgramData(program);
        }

        private void Slider_DragCompleted(object sender, EventArgs e)
        {
            // Only a Slider sender updates the factor; others are ignored.
            var slider = sender as Slider;

            if (slider != null)
            {
                this.UpdateSliderView(slider.Value);
            }
        }

        /// <summary>
        /// 更新滑块状态
        /// </summary>
        private void UpdateSliderView(double value)
        {
            // While the slider view is hidden the factor keeps its last value and the label is not
            // updated.
            if (this.slider_view.IsVisible)
            {
                this.m_sliderValue = value;
                this.lbl_slider.Text = (this.m_sliderValue * 100).ToString() + "%";
            }
        }

        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            // The keyboard is hidden before the picker overlay is shown so it does not cover it.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            this.ShowTimePicker(true);
            var pointTime = sender as StackLayout;
            // Only the start_layout tap sets the target to the start time; other senders leave
            // m_bStartClick as it was.
            if (pointTime != null && pointTime == this.start_layout)
            {
                this.m_bStartClick = 0;
            }
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                this.bgStack.IsVisible = true;
                this.customView.IsVisible = true;
                this.new_timepicker.IsShowTimePicker = true;
                // The picker opens at the current time of day, built by formatting now as
                // "HH:mm:ss" and parsing it back to a TimeSpan.
                this.new_timepicker.InitTime = TimeSpan.Parse(DateTime.Now.ToString("HH:mm:ss"));
                this.new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.customView.IsVisible = false;
                this.new_timepicker.IsShowTimePicker = false;
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the overlay dismisses every pop-up and drops unconfirmed point selections;
            // the confirmed ones stay.
            this.m_selectPoints.Clear();
            //隐藏时间选择器
            this.bgStack.IsVisible = false;
            this.customView.IsVisible = false;
            this.new_timepicker.IsShowTimePicker = false;
            this.groupView.IsVisible = false;
            this.pop_listview.IsVisible = false;
            this.pointStack.IsVisible = false;
            this.stack_btn.IsVisible = false;
            this.more_point_listview.IsVisible = false;
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            //隐藏时间选择器
            this.ShowTimePicker(false);
            //请求返回当天，滑动的时间
            var timespan = this.new_timepicker.ReciveTime;

            //给返回的时间赋值相关Label
            if (this.m_bStartClick == 0)
            {
                // Stored for save and shown as hours and minutes, e.g. 06:30 for a 6 hour 30
                // minute span.
                this.m_dpStartTime = timespan;
                this.start_label.Text = timespan.ToString("hh\\:mm");
            }
        }

        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            this.ShowPopPeifangView(false);
            // peifang_listview serves both pop-ups, so the selected item's type tells whether a
            // formula or a condition was picked.
            var formula = e.SelectedItem as Formula;
            if (formula != null)
            {
                this.entry_peifang.Text = formula.Name;
                this.m_selectedFormula = formula;
                this.m_bPeiFangShow = false;
            }
            else
            {
                var condition = e.SelectedItem as ConditionName;
                if (condition != null)
                {
                    this.entry_condition.Text = condition.Name;
                    this.m_selCondition = condition;
                    this.UpdateConditionView(condition);

                    // Points found for the old condition no longer match the new one, so the
                    // confirmed list is emptied on every condition pick.
                    this.m_finalSelectTriggerPoints.Clear(); // 清理选中的测点数据
                    this.lvwPoint.ItemsSource = null; // 清理测点信息显示
                }
            }
            // Clearing the selection lets the same item be picked again; the resulting null
            // selection matches neither type and changes nothing.
            this.peifang_listview.SelectedItem = null;
        }

        private void Pop_ListView_Clear(object sender, EventArgs e)
        {
            this.ShowPopPeifangView(false);
            // Clearing only resets the formula; when the list showed conditions the current
            // condition stays.
            if (this.m_bPeiFangShow)
            {
                this.m_selectedFormula = null;
                this.entry_peifang.Text = "请选择";
            }
        }

        private void UpdateConditionView(ConditionName condition)
        {
            if (condition.Id == 0)
            {
                this.grid_aboutpoint.IsVisible = false;
                this.grig_start_stop.IsVisible = false;
                // Clearing the start value stops an old value from staying on screen while the
                // start value area is hidden.
                this.entry_open.Text = ""; // 清理启动值
            }
            else
            {
                this.grig_start_stop.IsVisible = true;
                this.grid_aboutpoint.IsVisible = true;
            }
        }

        private void ShowPopPeifangView(bool bShow)
        {
            this.bgStack.IsVisible = bShow;
            this.groupView.IsVisible = bShow;
            this.pop_listview.IsVisible = bShow;
        }

        private void Condition_Focused(object sender, FocusEventArgs e)
        {
            // The shared list is switched to conditions and the flag set so a clear does not reset
            // the formula.
            this.peifang_listview.ItemsSource = ComConstants.DRANORO_ConditionList;
            this.m_bPeiFangShow = false;
            this.ShowPopPeifangView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private IEnumerable<PointIdentity> Query(string text)
        {
            // Points whose name contains the text, narrowed below to those not yet confirmed.
            var points = this.m_orgPointList.Where(item => item.Name.Contains(text));

            // 清理已选择的数据
            if (this.m_finalSelectTriggerPoints.Count == 0)
            {
                // With no confirmed points, every name match is offered.
                return points;
            }

            var list = new List<PointIdentity>();

            foreach (var item in points)
            {
                // A point is added only after it has been compared with the last confirmed point
                // without matching on both DeviceCode and Name; e.g. with confirmed [A on dev1], B
                // on dev1 reaches the last index unmatched and is added, while A on dev1 breaks
                // out.
                for (int i = 0; i < this.m_finalSelectTriggerPoints.Count; i++)
                {
                    var tmodel = this.m_finalSelectTriggerPoints[i];

                    if (item.DeviceCode == tmodel.DeviceCode && item.Name == tmodel.Name)
                    {
                        break; // 已保存关联测点，查找下一个
                    }
                    else
                    {
                        if (i == this.m_finalSelectTriggerPoints.Count - 1)
                        {
                            list.Add(item); // 添加为显示选择项
                        }
                    }
                }
            }

            return list;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (this.m_selectPoints.Count > 0)
            {
                foreach (var trigger in this.m_selectPoints)
                {
                    // Each checked point is copied into a new ProgramTriggerPoint, the type saved
                    // with the program.
                    var model = new ProgramTriggerPoint
                    {
                        Name = trigger.Name,
                        Register = trigger.Register,
                        DeviceName = trigger.DeviceName,
                        DeviceCode = trigger.DeviceCode
                    };
                    this.m_finalSelectTriggerPoints.Add(model);
                }

                // 刷新数据显示
                this.lvwPoint.ItemsSource = null;
                this.lvwPoint.ItemsSource = this.m_finalSelectTriggerPoints;
            }

            // 清理已选择
            this.m_selectPoints.Clear();
            this.ShowMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            this.m_selectPoints.Clear();
            this.ShowMorePointDataView(false);
        }

        private void ShowMorePointDataView(bool show)
        {
            if (show)
            {
                this.bgStack.IsVisible = true;
                this.pointStack.IsVisible = true;
                this.stack_btn.IsVisible = true;
                this.more_point_listview.IsVisible = true;
                this.groupView.IsVisible = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.pointStack.IsVisible = false;
                this.groupView.IsVisible = false;
                this.more_point_listview.IsVisible = false;
                this.groupView.IsVisible = false;
            }
        }

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The checkbox's BindingContext is the PointIdentity row it shows; other contexts are
            // ignored.
            var checkbox = sender as CheckBox;

            var model = checkbox.BindingContext as PointIdentity;
            if (model != null)
            {
                if (checkbox.IsChecked)
                {
                    this.m_selectPoints.Add(model);
                }
                else
                {
                    this.m_selectPoints.Remove(model);
                }
            }
        }

        private void Peifang_Focused(object sender, FocusEventArgs e)
        {
            // The formula pop-up only opens for a CustomEntry sender; the keyboard is hidden in
            // either case.
            if (sender is CustomEntry)
            {
                this.m_bPeiFangShow = true;
                this.peifang_listview.ItemsSource = this.m_formulas;
                this.ShowPopPeifangView(true);
            }

            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void AddPoint_Click(object sender, EventArgs e)
        {
            if (this.m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先选择开启条件");
            }
            else
            {
                // The first two characters of the chosen condition's name are the filter text for
                // the sensor point names offered.
                this.more_point_listview.ItemsSource = this.Query(this.m_selCondition.Name.Substring(0, 2)); // 显示查询出来的数据
                this.ShowMorePointDataView(true);
                DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            }
        }
    }
}
