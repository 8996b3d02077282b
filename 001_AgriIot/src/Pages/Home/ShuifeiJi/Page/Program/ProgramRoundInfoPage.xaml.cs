/*
 * Shows one round program of a water-fertilizer device and lets the user pick a formula, a start
 * condition, trigger points, a start time and a flow factor. On the first appearance it loads
 * formulas, sensor points and round groups, then binds the program model. On later appearances it
 * reloads only when the parent reports pending changes. While the page is visible it listens for
 * pushed status changes of this program. Point picking uses a staged list: checked points go into
 * a pending list and are copied into the final trigger list only on confirm.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramRoundInfoPage : ContentPage
    {
        /// <summary>
        /// Load flag read and written with volatile access: 0 until the first full load in
        /// OnAppearing finishes, then 1, so later appearances take the lighter reload path.
        /// </summary>
        private int m_dataLoad;
        private List<Formula> m_formulas = new List<Formula>();
        private int m_deviceId;
        /// <summary>
        /// Token sources keyed by program id; a pushed status for that id cancels the matching
        /// source if one is registered.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<string, CancellationTokenSource>();
        private bool m_disposed;
        private Formula m_selectedFormula;
        private ConditionName m_selCondition;
        private double m_sliderValue = 1;
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// Sensor points of the device, the source that Query filters when trigger points are
        /// added.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        /// <summary>
        /// Pending checkbox selection in the point popup; it is cleared on confirm, on cancel and
        /// on background tap.
        /// </summary>
        private List<PointIdentity> m_selectPoints = new List<PointIdentity>();
        /// <summary>
        /// Trigger points shown in lvwPoint, built from the model's points and from confirmed popup
        /// selections.
        /// </summary>
        private List<ProgramTriggerPoint> m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>();
        private DRANORORoundingComminProgramModel m_currentProgram;
        private List<DRANORORoundingGroupModel> m_roundGroupModels = new List<DRANORORoundingGroupModel>();
        private int m_bStartClick; //0 start  
        /// <summary>
        /// Start time chosen in the time picker, first taken from the model's StartTime in minutes.
        /// </summary>
        private TimeSpan m_dpStartTime;
        private bool m_isProgramTappingData;
        private List<string> m_roundingNames;

        public ProgramRoundInfoPage(int devId, DRANORORoundingComminProgramModel model, IDataUpdatable dataReload, List<string> roundingNames)
        {
            InitializeComponent();
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_deviceId = devId;
            m_parentReload = dataReload;
            m_currentProgram = model;
            m_roundingNames = roundingNames;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Formulas and sensor points are loaded before UpdateBindingViews because it looks up
            // the program's formula in m_formulas, and Query filters m_orgPointList.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestFormulaData(m_deviceId);
                await RequestSensorPointData(m_deviceId);
                await RequestRoudingGroups();
                UpdateBindingViews();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
            else
            {
                // The parent's IsDataReUpdate lets a return from the edit page, which gets the
                // same IDataUpdatable, refresh the model in place before rebinding.
                if (m_parentReload.IsDataReUpdate)
                {
                    await RequestRoundProgramData();
                    await RequestRoudingGroups();
                    UpdateBindingViews();
                }
            }

            // The subscription is made on every appearance and dropped in OnDisappearing, so at
            // most one handler stays registered while the page is shown.
            AddNotify();
            m_disposed = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // m_disposed guards against unsubscribing twice and also tells a queued push handler
            // to skip its work.
            if (!m_disposed)
            {
                MessagingCenter.Unsubscribe<LoginPage, MessagePushStatus>(this, "rounding_program");
                m_disposed = true;
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushStatus>(this, "rounding_program", (sender, model) =>
            {
                // The push may arrive off the UI thread, so the label and model updates are moved
                // to the main thread; the lock and disposed check then keep a message that runs
                // after the page has gone from touching it.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // Only pushes for the program this page shows are used; the pushed
                                // value becomes the new status and drives the command label.
                                if (m_currentProgram.Id == model.Id)
                                {
                                    m_currentProgram.Status = model.Value;
                                    UpdateCommandViews(model.Value);
                                    if (m_tokenSources.TryGetValue(model.Id, out CancellationTokenSource cts))
                                    {
                                        cts.Cancel();
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Fetches every round program of the device and copies the fields of the one with the same
        /// Id into m_currentProgram in place. Because the object is the same, BindingContext and
        /// the edit page keep their reference. If no program matches, or the result is null, the
        /// model is left as it was. A non-zero status shows the server message, and any exception
        /// shows a fixed alert.
        /// </summary>
        public async Task RequestRoundProgramData()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerRoundProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    RoundingProgram[] roundingPrograms = result.Result;
                    if (roundingPrograms != null)
                    {
                        foreach (RoundingProgram program in roundingPrograms)
                        {
                            if (program.Id == m_currentProgram.Id)
                            {
                                m_currentProgram.Name = program.Name;
                                m_currentProgram.TriggerMode = program.TriggerMode;
                                // The date string is parsed and cut to its date part, so a value
                                // such as a full timestamp becomes the yyyy-MM-dd text the page
                                // binds.
                                m_currentProgram.StartDate = Convert.ToDateTime(program.StartDate).ToString("yyyy-MM-dd");
                                m_currentProgram.StartTime = program.StartTime;
                                m_currentProgram.TriggerPoints = program.TriggerPoints;
                                m_currentProgram.StartValue = program.StartValue;
                                m_currentProgram.StopValue = program.StopValue;
                                m_currentProgram.MaxV = program.MaxV;
                                m_currentProgram.CycleCount = program.CycleCount;
                                m_currentProgram.CycleInterval = program.CycleInterval;
                                m_currentProgram.Factor = program.Factor;
                                m_currentProgram.RainStop = program.RainStop;
                                m_currentProgram.FormulaId = program.FormulaId;
                                m_currentProgram.Status = program.Status;
                                break;
                            }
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

        /// <summary>
        /// Binds the model, then derives the view state from it: the command label from Status, the
        /// condition from TriggerMode used as an index into the shared condition list, the trigger
        /// point list, the start time, the formula name and the slider.
        /// </summary>
        private void UpdateBindingViews()
        {
            BindingContext = m_currentProgram;
            UpdateCommandViews(m_currentProgram.Status);
            // The count check keeps an out-of-range TriggerMode from indexing past the list; in
            // that case the condition and point views are left untouched.
            if (ComConstants.DRANORO_ConditionList.Count > m_currentProgram.TriggerMode)
            {
                m_selCondition = ComConstants.DRANORO_ConditionList[m_currentProgram.TriggerMode];
                UpdateConditionView(m_selCondition);
                if (m_selCondition.Id > 0)
                {
                    if (m_currentProgram.TriggerPoints != null)
                    {
                        // ToList gives a separate list, so adding or removing points on this page
                        // does not change the model's TriggerPoints.
                        m_finalSelectTriggerPoints = m_currentProgram.TriggerPoints.ToList();
                    }
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                }
            }
            // StartTime is stored in minutes, for example 390 gives 06:30.
            m_dpStartTime = TimeSpan.FromMinutes(m_currentProgram.StartTime);

            // If no loaded formula has the program's FormulaId, the earlier selection and entry
            // text stay as they were.
            if (!string.IsNullOrEmpty(m_currentProgram.FormulaId))
            {
                foreach (Formula formula in m_formulas)
                {
                    if (formula.Id == m_currentProgram.FormulaId)
                    {
                        m_selectedFormula = formula;
                        entry_peifang.Text = formula.Name;
                        break;
                    }
                }
            }
            UpdateSliderView(m_currentProgram.Factor);
        }

        /// <summary>
        /// Replaces m_orgPointList only on a zero status with a non-null result, so a failed call
        /// keeps the previous list.
        /// </summary>
        public async Task RequestSensorPointData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerSensorPointsAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        PointIdentity[] pointIdentities = result.Result;
                        if (pointIdentities != null)
                        {
                            m_orgPointList = pointIdentities.ToList();
                        }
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

        /// <summary>
        /// Same pattern as the sensor point request: m_formulas is replaced only on success with a
        /// non-null array.
        /// </summary>
        public async Task RequestFormulaData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerFormulasAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        Formula[] formulas = result.Result;
                        if (formulas != null)
                        {
                            m_formulas = formulas.ToList();
                        }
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

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
            // Statuses 2, 3 and 4 block editing; any other status opens the edit page with the
            // same model and parent reload hook.
            if (!CheckProgramStatusEdit())
            {
                DependencyService.Get<IMessage>().ShortAlert("当前程序运行状态，暂不能修改程序参数");
                return;
            }
            Navigation.PushAsync(new ProgramRoundInfoEditPage(m_deviceId, m_currentProgram, m_parentReload, m_roundingNames));
        }

        private bool CheckProgramStatusEdit()
        {
            if (m_currentProgram.Status == 2 || m_currentProgram.Status == 3 || m_currentProgram.Status == 4)
            {
                return false;
            }
            return true;
        }

        private void Slider_DragCompleted(object sender, EventArgs e)
        {
            if (sender is Slider slider)
            {
                UpdateSliderView(slider.Value);
            }
        }

        /// <summary>
        /// Only updates when the slider panel is visible, so a factor set while it is hidden is not
        /// stored. The value is a fraction shown as a percentage, for example 0.75 gives "75%".
        /// </summary>
        private void UpdateSliderView(double value)
        {
            if (slider_view.IsVisible)
            {
                m_sliderValue = value;
                lbl_slider.Text = (m_sliderValue * 100).ToString() + "%";
            }
        }

        private void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowTimePicker(true);
            // Only start_layout sets the target to 0; ConfirmButton_Clicked writes the picked time
            // only when m_bStartClick is 0.
            if (sender is StackLayout rootView && rootView == start_layout)
            {
                m_bStartClick = 0;
            }
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                customView.IsVisible = true;

                new_timepicker.IsShowTimePicker = true;
                // The picker opens at the current clock time, not at the stored start time.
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
        /// Tapping the dimmed background closes every popup and throws away any unconfirmed point
        /// selection.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            bgStack.IsVisible = false;
            customView.IsVisible = false;
            new_timepicker.IsShowTimePicker = false;
            groupView.IsVisible = false;
            pop_listview.IsVisible = false;
            pointStack.IsVisible = false;
            stack_btn.IsVisible = false;
            more_point_listview.IsVisible = false;
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            TimeSpan dateTime = new_timepicker.ReciveTime;
            if (m_bStartClick == 0)
            {
                m_dpStartTime = dateTime;
                start_label.Text = dateTime.ToString(@"hh\:mm");
            }
        }

        /// <summary>
        /// peifang_listview serves both formulas and conditions; Peifang_Focused and
        /// Condition_Focused swap its ItemsSource, and the runtime type of the selected item
        /// decides which field is updated.
        /// </summary>
        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopPeifangView(false);

            Formula formula = e.SelectedItem as Formula;
            if (formula != null)
            {
                entry_peifang.Text = formula.Name;
                m_selectedFormula = formula;
            }
            else
            {
                ConditionName conditionName = e.SelectedItem as ConditionName;
                if (conditionName != null)
                {
                    entry_condition.Text = conditionName.Name;
                    m_selCondition = conditionName;
                    UpdateConditionView(conditionName);
                    // Trigger points depend on the condition, since Query filters by its name, so
                    // changing the condition clears the chosen points.
                    m_finalSelectTriggerPoints.Clear();
                    lvwPoint.ItemsSource = null;
                }
            }
            // Clearing the selection lets the same row be picked again; the re-raised event
            // carries a null item, which matches neither type and changes nothing.
            peifang_listview.SelectedItem = null;
        }

        private void UpdateConditionView(ConditionName condition)
        {
            // Condition Id 0 hides the point and start/stop sections and clears the open value
            // entry; any other id shows them.
            if (condition.Id == 0)
            {
                grid_aboutpoint.IsVisible = false;
                grig_start_stop.IsVisible = false;
                entry_open.Text = "";
            }
            else
            {
                grig_start_stop.IsVisible = true;
                grid_aboutpoint.IsVisible = true;
            }
        }

        private void ShowPopPeifangView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pop_listview.IsVisible = bShow;
        }

        private void Condition_Focused(object sender, FocusEventArgs e)
        {
            peifang_listview.ItemsSource = ComConstants.DRANORO_ConditionList;
            ShowPopPeifangView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Returns the sensor points whose name contains text, leaving out any point already in the
        /// trigger list with the same DeviceCode and Name. An item is added only when the inner
        /// loop reaches the last index without a match. For example, with three trigger points, an
        /// item matching none reaches index 2 and is added, while one matching index 1 breaks early
        /// and is skipped.
        /// </summary>
        IEnumerable<PointIdentity> Query(string text)
        {
            IEnumerable<PointIdentity> query = m_orgPointList.Where(item => item.Name.Contains(text));

            // With no trigger points the inner loop would never run, so the unfiltered query is
            // returned as is.
            if (m_finalSelectTriggerPoints.Count == 0)
            {
                return query;
            }
            List<PointIdentity> resultList = new List<PointIdentity>();

            foreach (var item in query)
            {
                for (int index = 0; index < m_finalSelectTriggerPoints.Count; index++)
                {
                    ProgramTriggerPoint point = m_finalSelectTriggerPoints[index];
                    if (item.DeviceCode == point.DeviceCode && item.Name == point.Name)
                    {
                        break;
                    }
                    else
                    {
                        if (index == m_finalSelectTriggerPoints.Count - 1)
                        {
                            resultList.Add(item);
                        }
                    }

                }
            }
            return resultList;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                foreach (PointIdentity pointIdentity in m_selectPoints)
                {
                    // Only Name, Register, DeviceName and DeviceCode are carried over into the new
                    // trigger point.
                    ProgramTriggerPoint programTriggerPoint = new ProgramTriggerPoint
                    {
                        Name = pointIdentity.Name,
                        Register = pointIdentity.Register,
                        DeviceName = pointIdentity.DeviceName,
                        DeviceCode = pointIdentity.DeviceCode,
                    };
                    m_finalSelectTriggerPoints.Add(programTriggerPoint);
                }
                // List<T> raises no change notices, so ItemsSource is set to null and back to make
                // the ListView show the new items.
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
            // The checkbox's binding context is the row's PointIdentity; checking adds it to the
            // pending list and unchecking removes it.
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.BindingContext is PointIdentity pointIdentity)
            {
                if (checkBox.IsChecked)
                {
                    m_selectPoints.Add(pointIdentity);
                }
                else
                {
                    m_selectPoints.Remove(pointIdentity);
                }
            }
        }

        // 点位列表点击：选中/取消该测点
        private void Point_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Remove returns false when the point was not pending, and it is then added, so each
            // tap toggles the point.
            if (e.Item is PointIdentity pointIdentity && !m_selectPoints.Remove(pointIdentity))
            {
                m_selectPoints.Add(pointIdentity);
            }
        }

        private void Peifang_Focused(object sender, FocusEventArgs e)
        {
            // The formula list is attached only when a CustomEntry raises the focus; the keyboard
            // is hidden in every case.
            if (sender is CustomEntry)
            {
                peifang_listview.ItemsSource = m_formulas;
                ShowPopPeifangView(true);
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void AddPoint_Click(object sender, EventArgs e)
        {
            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先选择开启条件");
                return;
            }
            // The first two characters of the condition name are used as the filter, so the name
            // must have at least two characters or Substring throws.
            more_point_listview.ItemsSource = Query(m_selCondition.Name.Substring(0, 2));
            ShowMorePointDataView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose API level is above 3 are refused before any change.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (sender is ImageButton imgButton)
            {
                // The row is found by walking two parents up from the button to its ViewCell, so
                // the button must sit directly inside the cell's root layout.
                if (imgButton.Parent.Parent is ViewCell viewCell)
                {
                    if (viewCell.BindingContext is ProgramTriggerPoint triggerPoint && m_finalSelectTriggerPoints.Contains(triggerPoint))
                    {
                        m_finalSelectTriggerPoints.Remove(triggerPoint);
                        // The list is rebound through null for the same reason as in
                        // Entry_Confirm_Clicked.
                        lvwPoint.ItemsSource = null;
                        lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
        }

        private void UpdateCommandViews(int status)
        {
            // Only statuses 3 and 4 enable the command label, each with its own text; any other
            // status leaves the last text and disables it.
            if (status == 3)
            {
                lbl_command.IsEnabled = true;
                lbl_command.Text = "程序暂停";
            }
            else if (status == 4)
            {
                lbl_command.IsEnabled = true;
                lbl_command.Text = "继续程序";
            }
            else
            {
                lbl_command.IsEnabled = false;
            }
        }

        // 关联点位“编辑”：进入程序编辑
        private void entry_btn_endit_Clicked(object sender, EventArgs e)
        {
            BtnEdit_Click(sender, e);
        }

        // 关联点位导入：选择测点
        private void SyncPoint_Clicked(object sender, EventArgs e)
        {
            AddPoint_Click(sender, e);
        }

        // 配方选择“更多”：进入配方设置
        private void more_Tapped(object sender, EventArgs e)
        {
            ShowPopPeifangView(false);
            Navigation.PushAsync(new PeiFang.PeiFangSettingPage(m_deviceId));
        }

        // 流量占比显示切换
        private void linkageTapped(object sender, EventArgs e)
        {
            // Toggles the slider panel and then re-reads its value, so showing it refreshes the
            // percentage label.
            slider_view.IsVisible = !slider_view.IsVisible;
            UpdateSliderView(slider_view.Value);
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps rows in the trigger point list from staying
            // highlighted.
            lvwPoint.SelectedItem = null;
        }
    }
}
