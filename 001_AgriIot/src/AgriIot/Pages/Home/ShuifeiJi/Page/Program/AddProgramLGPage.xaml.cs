/*
 * Lets a user create a rotation-irrigation program for one device and submit it to the server. On
 * its first appearance the page loads the device's formulas, sensor points and existing rotation
 * programs through ApiClient, then preselects the first entry of
 * ComConstants.DRANORO_ConditionList. The start condition, formula and trigger points are chosen
 * in overlay popups that share bgStack and groupView, and one list view, peifang_listview, serves
 * both the formula and condition pickers. Saving checks the inputs in a fixed order and builds a
 * RoundingProgram. On success it flags the parent page for reload and pops back.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramLGPage : ContentPage, IDataUpdatable
    {
        public bool IsDataReUpdate { get; set; }
        
        /// <summary>
        /// Stays 0 until the first OnAppearing load completes, so returning from a time picker or
        /// other pushed view does not reload data and reset the chosen condition.
        /// </summary>
        private int m_dataLoad = 0;
        private int m_deviceId;
        /// <summary>
        /// Starts empty, so the formula picker and Query still work if a request fails.
        /// </summary>
        private List<Formula> m_formulas = new List<Formula>();
        private Formula m_selectedFormula;
        private DataLogic.ConditionName m_selCondition = null;
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        /// <summary>
        /// Points checked in the popup but not yet confirmed; Entry_Confirm_Clicked,
        /// Entry_Cancel_Clicked and SlBackground_Tapped all clear it.
        /// </summary>
        private List<PointIdentity> m_selectValvePoints = new List<PointIdentity>();   //选择的待加入的的轮灌阀门测点
		/// <summary>
		/// Committed trigger points; these are bound to lvwPoint and sent as TriggerPoints on save.
		/// </summary>
		private List<ProgramTriggerPoint> m_finalSelectTriggerPoints = new List<ProgramTriggerPoint>();   //开启条件点点选择的轮灌阀门测点
		/// <summary>
		/// ConfirmButton_Clicked writes the picked time to dpStartTime only while this is 0.
		/// </summary>
		private int m_bStartClick = 0;
        /// <summary>
        /// TimeSpan.Zero means no time has been picked, so BtnSave_Click rejects a start time of 0
        /// minutes, including a picked 00:00.
        /// </summary>
        private TimeSpan dpStartTime;
        /// <summary>
        /// Flow factor sent as Factor; 1.0 shows as 100%.
        /// </summary>
        private double m_sliderValue = 1.0;
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// Holds the device's existing rotation programs; only its Count is read, for the save
        /// limit.
        /// </summary>
        List<DRANORORoundingComminProgramModel> m_dranoRoRoundingPrograms = new List<DRANORORoundingComminProgramModel>();
        /// <summary>
        /// True while the shared popup lists formulas and false while it lists conditions;
        /// Pop_ListView_Clear reads it to decide whether to reset the formula.
        /// </summary>
        bool m_bPeiFangShow = false;

        /// <summary>
        /// Names already in use, checked on save; null skips the duplicate-name check.
        /// </summary>
        List<string> m_roundingNames = null;

        public AddProgramLGPage(int devId, IDataUpdatable dataUpdatable, List<string> roundingNames)
        {
            //轮灌程序
            InitializeComponent();
            // Semi-transparent black backdrop (alpha 0.7) behind every popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7); ;
            m_deviceId = devId;
			m_parentReload = dataUpdatable;

            m_roundingNames = roundingNames;
		}

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (m_dataLoad == 0)
            {
                // Each request catches its own exceptions and shows an alert, so a failed call
                // does not stop the later ones.
                await RequestFormulaData(m_deviceId);
                await RequestSensorPointData(m_deviceId);
                await RequestRoundingProgramData();
                // Sets the initial percentage label from the slider's current position.
                UpdateSliderView(slider_view.Value);
                if (ComConstants.DRANORO_ConditionList != null && ComConstants.DRANORO_ConditionList.Count > 0)
                {
                    // Defaults the condition to the first list entry so save has a condition even
                    // if the user never opens the picker.
                    m_selCondition = ComConstants.DRANORO_ConditionList[0];
                    UpdateConditionView(m_selCondition);
                }                
                m_dataLoad = 1;
            }            
        }

        /// <summary>
        /// On Status 0 with a result, replaces m_formulas with the returned set. Otherwise the
        /// previous list is kept, and a server message or network alert is shown.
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
                        var data = result.Result;
                        if (data != null)
                        {
                            m_formulas = data.ToList();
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
        /// Same pattern as RequestFormulaData; the points fill m_orgPointList, which Query searches
        /// when adding trigger points.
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
                        var data = result.Result;
                        if (data != null)
                        {
                            m_orgPointList = data.ToList();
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
        /// On success the parent's reload flag is set before popping, so the parent sees it when it
        /// reappears. On failure the page stays open with the entered values.
        /// </summary>
        public async Task AddProgramData(RoundingProgram program)
        {
            try
            {
                var result = await ApiClient.GetInstance().PostRoundProgramDataAsync(m_deviceId, program);
                if (result.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("程序添加成功");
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

        public async Task RequestRoundingProgramData()
        {
            try
            {
                // Cleared before the request, so a failed call leaves the list empty and the count
                // limit in BtnSave_Click passes.
                m_dranoRoRoundingPrograms.Clear();
                var result = await ApiClient.GetInstance().GetWaterFertilizerRoundProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    var configData = result.Result;
                    if (configData != null)
                    {
                        foreach (var program in configData)
                        {
                            // Copies each returned program field by field into the page's model
                            // list.
                            DRANORORoundingComminProgramModel dranoRoRoundingComminProgram = new DRANORORoundingComminProgramModel
                            {
                                Id = program.Id,
                                Name = program.Name,
                                TriggerMode = program.TriggerMode,
                                StartDate = program.StartDate,
                                StartTime = program.StartTime,
                                TriggerPoints = program.TriggerPoints,
                                StartValue = program.StartValue,
                                StopValue = program.StopValue,
                                MaxV = program.MaxV,
                                CycleCount = program.CycleCount,
                                CycleInterval = program.CycleInterval,
                                Factor = program.Factor,
                                FormulaId = program.FormulaId,
                                Status = program.Status,
                                RainStop = program.RainStop,
                            };
                            m_dranoRoRoundingPrograms.Add(dranoRoRoundingComminProgram);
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

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // PopAsync is not awaited; the handler returns at once.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Checks run in order, and the first failure shows an alert and returns without posting:
        /// count limit, name, duplicate name, condition, trigger points and start value, time,
        /// cycle count, max valves, interval.
        /// </summary>
        async void BtnSave_Click(object sender, EventArgs e)
        {
            // Rejects only when more than 20 programs already exist; with exactly 20 the save goes
            // on.
            if (m_dranoRoRoundingPrograms.Count > 20)
            {
                DependencyService.Get<IMessage>().ShortAlert("轮灌程序个数不超过20个");
                return;
            }

            var name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入程序名称");
                return;
            }

            // List.Contains compares names exactly and is case-sensitive.
            if (m_roundingNames != null && m_roundingNames.Contains(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("程序名称已存在，请输入新的程序名称");
                return;
            }

            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择开启条件");
                return;
            }

            double start = 0;//开启值
            double stop = 0;//关闭值
            // Id 0 is the no-condition case, which needs no points or start value; any positive Id
            // needs both. The stop value stays 0 in every case.
            if (m_selCondition.Id > 0)//"无条件"//定时开启
            {
                if (m_finalSelectTriggerPoints.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择关联测点");
                    return;
                }
                var str = entry_open.Text.ToString();
                if (!string.IsNullOrEmpty(str) && Utils.BitUtils.IsNumeric(str))
                {
                    start = Convert.ToDouble(str);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效启动值");
                    return;
                }
            }

            var date = dpStartDate.Date;
            // A zero TimeSpan is treated as no time picked.
            if (dpStartTime.TotalMinutes == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请确认输入开始时间");
                return;
            }
            // The date part is midnight of the picked day, so adding the time gives the full start
            // moment.
            var datePicker = date + dpStartTime;
            // The start must be more than 5 minutes ahead: at 10:00 now, a start of today 10:05
            // gives 5 and is rejected, while 10:06 passes.
            if ((datePicker - DateTime.Now).TotalMinutes <= 5)
            {
                DependencyService.Get<IMessage>().ShortAlert("程序开启时间距离当前时间大于5分钟");
                return;
            }

            string entryCycle = entry_cycle.Text;
            int cycle;
            // Utils.BitUtils.IsVoildInt decides validity, and Convert.ToInt32 only runs on text it
            // accepts.
            if (!string.IsNullOrEmpty(entryCycle) && Utils.BitUtils.IsVoildInt(entryCycle))
            {
                cycle = Convert.ToInt32(entryCycle);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效循环次数(正整数)");
                return;
            }
            string entryMaxv = entry_maxv.Text;
            int maxv;
            if (!string.IsNullOrEmpty(entryMaxv) && Utils.BitUtils.IsVoildInt(entryMaxv))
            {
                maxv = Convert.ToInt32(entryMaxv);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效最大开阀数(不大于8)");
                return;
            }

            // The interval is in minutes: 7*24*60 = 10080, so 10081 is rejected as over 7 days.
            string entryInterval = lbl_interval.Text;
            int intertval;
            if (!string.IsNullOrEmpty(entryInterval) && Utils.BitUtils.IsVoildInt(entryInterval))
            {
                intertval = Convert.ToInt32(entryInterval);
                if (intertval > 7 * 24 * 60)
                {
                    DependencyService.Get<IMessage>().ShortAlert("循环间隔不超过7天");
                    return;
                }
                // A zero interval is allowed only for a single cycle; with 2 or more cycles it
                // must be positive.
                if (cycle > 1 && intertval <= 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("循环间隔应该大于零");
                    return;
                }
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效循环间隔(正整数)");
                return;
            }            

            // StartTime is minutes since midnight, so 08:30 becomes 510. FormulaId is an empty
            // string when no formula was chosen.
            RoundingProgram program = new RoundingProgram
            {
                Name = name,
                TriggerMode = m_selCondition.Id,
                StartDate = date.ToString("yyyy-MM-dd"),
                StartTime = Convert.ToInt32(dpStartTime.TotalMinutes),
                TriggerPoints = m_finalSelectTriggerPoints.ToArray(),
                StartValue = start,
                StopValue = stop,
                MaxV = maxv,
                CycleCount = cycle,
                CycleInterval = intertval,
                Factor = m_sliderValue,
                FormulaId = m_selectedFormula == null ? "" : m_selectedFormula.Id,
                Status = 0,
                RainStop = 0,
            };

            await AddProgramData(program);
        }

        /// <summary>
        /// The percentage is updated only when a drag ends, not while the slider moves.
        /// </summary>
        void Slider_DragCompleted(object sender, EventArgs e)
        {
            var slider = sender as Slider;
            if (slider != null)
            {
                UpdateSliderView(slider.Value);
            }
        }

        /// <summary>
        /// Truncates to a whole percent, so 0.756 shows 75%. While the slider is hidden the stored
        /// value is not changed.
        /// </summary>
        void UpdateSliderView(double value)
        {
            if (slider_view.IsVisible)
            {
                m_sliderValue = value;
                lbl_slider.Text = ((int)(m_sliderValue * 100) + "%");
            }
        }

        /// <summary>
        /// Only a tap on start_layout sets m_bStartClick to 0; other senders leave it as it was.
        /// </summary>
        void TapOpenTime_Tapped(object sender, EventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowTimePicker(true);
            var layout = sender as StackLayout;
            if (layout != null)
            {
                if (layout == start_layout)
                {
                    m_bStartClick = 0;
                }
            }
        }
        void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                customView.IsVisible = true;
                new_timepicker.IsShowTimePicker = true;
                // Each opening starts the picker at the current time of day, cut to whole seconds
                // by the format round trip.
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
        /// Tapping the backdrop closes every popup and discards points checked but not confirmed.
        /// </summary>
        void SlBackground_Tapped(object sender, EventArgs e)
        {
            m_selectValvePoints.Clear();
            bgStack.IsVisible = false;
            customView.IsVisible = false;
            new_timepicker.IsShowTimePicker = false;
            groupView.IsVisible = false;
            pop_listview.IsVisible = false;
            pointStack.IsVisible = false;
            stack_btn.IsVisible = false;
            more_point_listview.IsVisible = false;
        }

        /// <summary>
        /// The picker is hidden first, then its received time is read and shown as hours and
        /// minutes.
        /// </summary>
        void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            var new_time = new_timepicker.ReciveTime;
            if (m_bStartClick == 0)
            {
                dpStartTime = new_time;
                start_label.Text = new_time.ToString(@"hh\:mm");
            }
        }

        /// <summary>
        /// The clear action resets the formula only when the popup was listing formulas. For the
        /// condition list it just closes the popup.
        /// </summary>
        void Pop_ListView_Clear(object sender, EventArgs e)
        {
            ShowPopPeifangView(false);
			if (m_bPeiFangShow)
			{
				m_selectedFormula = null;
				entry_peifang.Text = "请选择";
			}
		}

        /// <summary>
        /// The shared list holds either Formula or ConditionName items, and the type of the
        /// selected item picks the branch.
        /// </summary>
        void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopPeifangView(false);
            var data = e.SelectedItem as Formula;
            if (data != null)
            {
                entry_peifang.Text = data.Name;
                m_selectedFormula = data;
                m_bPeiFangShow = false;
            }
            else
            {
                var condition = e.SelectedItem as ConditionName;
                if (condition != null)
                {
                    m_selCondition = condition;
                    UpdateConditionView(condition);
                    // Committed points are cleared on a condition change, because the points
                    // offered depend on the condition name, as AddPoint_Click filters by it.
                    m_finalSelectTriggerPoints.Clear();
                    lvwPoint.ItemsSource = null;
                }
            }
            // Resetting the selection lets the same item be picked again. The change event this
            // fires carries null, which matches neither cast and does nothing.
            peifang_listview.SelectedItem = null;
        }
        /// <summary>
        /// For condition Id 0 the point and start/stop grids are hidden and the start value is
        /// cleared. Any other Id shows them.
        /// </summary>
        void UpdateConditionView(DataLogic.ConditionName condition)
        {
            entry_condition.Text = condition.Name;
            if (condition.Id == 0)//"无条件"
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

        void ShowPopPeifangView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pop_listview.IsVisible = bShow;
        }

        void Condition_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // Reuses the formula popup's list view for conditions; m_bPeiFangShow = false marks it
            // as the condition list.
            peifang_listview.ItemsSource = ComConstants.DRANORO_ConditionList;
            ShowPopPeifangView(true);
            m_bPeiFangShow = false;
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Returns sensor points whose Name contains text, excluding any already committed with the
        /// same DeviceCode and Name.
        /// </summary>
        IEnumerable<PointIdentity> Query(string text)
        {
            var data = m_orgPointList.Where(item => item.Name.Contains(text));
            if (m_finalSelectTriggerPoints.Count == 0)
            {
                return data;
            }
            List<PointIdentity> pointIdentitys = new List<PointIdentity>();
            foreach (var item in data)
            {
                // An item is added only when the loop reaches the last index with no match. With
                // [A, B] committed, C passes both checks and is added at j = 1, while A breaks at
                // j = 0.
                for (int j = 0; j < m_finalSelectTriggerPoints.Count; j++)
                {
                    var old = m_finalSelectTriggerPoints[j];
                    if (item.DeviceCode == old.DeviceCode && item.Name == old.Name)
                    {
                        break;
                    }
                    if (j == m_finalSelectTriggerPoints.Count -1)
                    {
                        pointIdentitys.Add(item);
                    }
                }
            }
            return pointIdentitys;
        }

        /// <summary>
        /// Confirmed points are converted to ProgramTriggerPoint and appended to the committed
        /// list.
        /// </summary>
        void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if (m_selectValvePoints.Count > 0)
            {
                foreach (var item in m_selectValvePoints)
                {
                    ProgramTriggerPoint point = new ProgramTriggerPoint
                    {
                        Name = item.Name,
                        Register = item.Register,
                        DeviceName = item.DeviceName,
                        DeviceCode = item.DeviceCode,
                    };
                    m_finalSelectTriggerPoints.Add(point);
                }
                // The ItemsSource is set to null and back because List<T> sends no change
                // notifications, so the ListView only refreshes on reassignment.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectTriggerPoints;

            }
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        void ShowMorePointDataView(Boolean show)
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

        /// <summary>
        /// Tracks the checkbox's bound point. Unchecking removes it with List.Remove, which uses
        /// the type's equality.
        /// </summary>
        void Point_CheckBox_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var point = checkbox.BindingContext as PointIdentity;
            if (point != null)
            {
                if (checkbox.IsChecked)
                {                    
                    m_selectValvePoints.Add(point);
                }
                else
                {
                    m_selectValvePoints.Remove(point);
                }
            }
        }
        void Peifang_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // The popup only opens when the sender is a CustomEntry, but the keyboard is hidden
            // either way.
            var entryCell = sender as CustomEntry;
            if (entryCell != null)
            {
                peifang_listview.ItemsSource = m_formulas;
                ShowPopPeifangView(true);
                m_bPeiFangShow = true;
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        void AddPoint_Click(object sender, EventArgs e)
        {
            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择开启条件");
                return;
            }
            // Candidate points are those whose names contain the first two characters of the
            // selected condition's name.
            var data = Query(m_selCondition.Name.Substring(0, 2));
            more_point_listview.ItemsSource = data;
            ShowMorePointDataView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// Users with Level above 3 get a no-permission dialog and nothing is removed.
        /// </summary>
        async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The tapped button sits two levels below the row's ViewCell, whose BindingContext is
            // the point to remove.
            var parent = (sender as ImageButton).Parent.Parent as ViewCell;
			if (parent != null)
			{
				var point = parent.BindingContext as ProgramTriggerPoint;
				if (point != null && m_finalSelectTriggerPoints.Contains(point))
				{
					// After the removal the list is reassigned so lvwPoint redraws, as in
					// Entry_Confirm_Clicked.
					m_finalSelectTriggerPoints.Remove(point);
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
};
