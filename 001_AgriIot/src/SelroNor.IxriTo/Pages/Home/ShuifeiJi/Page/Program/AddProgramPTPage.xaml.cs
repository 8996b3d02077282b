/*
 * Code-behind for a page that shows a program's name, execution times, condition and open value,
 * and switches its panels according to taps. The constructor wires the slider caption, runs
 * UpdateUI and binds the page to itself so the five Color properties feed XAML bindings. Callers
 * store sources with SetDataSource, then fill the form with AnalysisJSON or EditJSON, both of
 * which lock the name field. A two-option segmented control drives LineIsHidden, which restyles
 * both segments and toggles the start/stop grid. UpdateUI and RequestData read shared static state
 * on AddPeiConfig.
 */
using AgriIot.Common;
using AgriIot.Common.Sql;
using AgriIot.Helpers;
using AgriIot.Models;
using AgriIot.Model.ApiModels.Ems;
using AgriIot.Serve;
using Plugin.Segmented.Event;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramPTPage : ContentPage, IDataReturnBack
    {
        public AddProgramPTPage()
        {
            InitializeComponent();
            Title = "新增水肥机策略";
            Entry_Confirm.BackgroundImage = "#8AC122".CreateRoundedCorner(10);
            // Queued on the main thread and not awaited, so AddItems may run after the constructor
            // has returned and BindingContext is already set.
            Device.InvokeOnMainThreadAsync(() => AddItems(1));
            IsSave = false;
            // No caption is written here, so the label keeps its XAML text until the slider first
            // moves.
            slider_view.ValueChanged += OnSliderValueChanged;
            // When AddPeiConfig.configPlan holds items, this first call clears IsFrist, so later
            // calls get past that check.
            UpdateUI();
            // Binding to the page itself lets XAML bindings resolve GridColor, PointColor,
            // MoreColor, TimeColor and StartColor.
            BindingContext = this;
        }

        public object Result { get; set; } = null;
        public string BackResult { get; set; } 

        /// <summary>
        /// Ignores the returned object and only shows the confirm entry again that BtnConfirm_Click
        /// hid.
        /// </summary>
        public void DataBack(object o)
        {
            Entry_Confirm.IsVisible = true;
        }
        private Color _GridColor;
        /// <summary>
        /// Each color setter raises OnPropertyChanged with the caller's property name, so bound
        /// views refresh on every assignment, even when the same value is set again.
        /// </summary>
        public Color GridColor
        {
            get { return _GridColor; }
            set
            {
                _GridColor = value;
                OnPropertyChanged();
            }

        }
        private Color _PointColor;
        public Color PointColor
        {
            get { return _PointColor; }
            set
            {
                _PointColor = value;
                OnPropertyChanged();
            }

        }
        private Color _MoreColor;
        public Color MoreColor
        {
            get { return _MoreColor; }
            set
            {
                _MoreColor = value;
                OnPropertyChanged();
            }

        }
        private Color _TimeColor;
        public Color TimeColor
        {
            get { return _TimeColor; }
            set
            {
                _TimeColor = value;
                OnPropertyChanged();
            }

        }
        private Color _StartColor;
        public Color StartColor
        {
            get { return _StartColor; }
            set
            {
                _StartColor = value;
                OnPropertyChanged();
            }

        }
        /// <summary>
        /// 滑块滑动完成触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void sliderspeed_DragCompleted(System.Object sender, System.EventArgs e)
        {

        }
        /// <summary>
        /// The cast truncates toward zero, so 3.7 shows as "±3" and -2.6 as "±-2".
        /// </summary>
        private void OnSliderValueChanged(object sender, ValueChangedEventArgs e)
        {
            lbl_slider.Text = $"微调(±{(int)e.NewValue})";
        }
        /// <summary>
        /// Set to false in the constructor; inside SaveUIData a parameter of the same name shadows
        /// this field.
        /// </summary>
        bool IsSave;
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }


        private void PlanSelected_Changed(object sender, SegmentSelectEventArgs e)
        {

        }
        private void AddItems(int index)
        {
        }
        /// <summary>
        /// Gives the same result as SelectUI(0): all three overlay panels collapse.
        /// </summary>
        public void HiddenGrid()
        {
            grid_aboutpoint.IsVisible = false;
            stack_weekDay.IsVisible = false;
            bgStack.IsVisible = false;
        }
        /// <summary>
        /// Opening or closing the weekday list always closes the point grid, so both are never open
        /// from this tap.
        /// </summary>
        private void ShowTapGestures_Tapped(object sender, EventArgs e)
        {
            stack_weekDay.IsVisible = !stack_weekDay.IsVisible;
            grid_aboutpoint.IsVisible = false;
        }
        /// <summary>
        /// Hides the point grid and the confirm entry; DataBack is what shows the entry again.
        /// </summary>
        private void BtnConfirm_Click(object sender, EventArgs e)
        {

            grid_aboutpoint.IsVisible = false;
            Entry_Confirm.IsVisible = false;
        }
        /// <summary>
        /// Stores the caller's sequences by reference, so later enumeration sees any change the
        /// caller makes to them.
        /// </summary>
        public void SetDataSource(IEnumerable<PtManagerDataModel> dataSource, IEnumerable<PtParameterValueConfig> configs)
        {
            this.AutoDataSource = dataSource;
            this.Configs = configs;
        }
        /// <summary>
        /// 解析JSON：修改
        /// </summary>
        /// <param name="programDetailed"></param>
        /// <param name="type"></param>
        public void AnalysisJSON(ObservableCollection<PtParameterValueConfig> programDetailed, int type)
        {
            // Expects at least one element: on an empty collection FirstOrDefault yields null and
            // the next line throws a NullReferenceException.
            ProgramDetailed = programDetailed;
            this.Title = ProgramDetailed.FirstOrDefault().ProgramName;
            this.entry_name.Text = ProgramDetailed.FirstOrDefault().ProgramName;
            // Read-only and disabled together keep the program name fixed while an existing entry
            // is edited.
            this.entry_name.IsReadOnly = true;
            this.entry_name.IsEnabled = false;
            this.time_collection.ItemsSource = ProgramDetailed.FirstOrDefault().ExecuteTimes;
        }
        /// <summary>
        /// Does what AnalysisJSON does, but from a single record, and also fills the condition and
        /// open entries from CompareCondition and end.
        /// </summary>
        public void EditJSON(ProgramDetailed programDetailed)
        {
            this.Title = programDetailed.ProgramName;
            this.entry_name.Text = programDetailed.ProgramName;
            this.entry_name.IsReadOnly = true;
            this.entry_name.IsEnabled = false;
            this.time_collection.ItemsSource = programDetailed.ExecuteTimes;
            this.entry_condition.Text = programDetailed.CompareCondition;
            this.entry_open.Text = programDetailed.end;
        }
        private void SaveUIData(bool IsSave = true)
        {
        }
        public void CreateNewSelect()
        {
        }
        /// <summary>
        /// Type 0 collapses every overlay; any other type restyles the segments for the current
        /// selection.
        /// </summary>
        public void SelectUI(int type)
        {
            if (type == 0)
            {
                grid_aboutpoint.IsVisible = false;
                stack_weekDay.IsVisible = false;
                bgStack.IsVisible = false;
                return;
            }
            int selectIndex = SegmentedControl.SelectedSegment;
            LineIsHidden(selectIndex);
        }
        /// <summary>
        /// Passes the newly tapped segment straight to LineIsHidden.
        /// </summary>
        private void SegmentedControl_SelectTapped(object sender, SegmentSelectEventArgs e)
        {
            LineIsHidden(e.NewSegment);
        }

        public IEnumerable<PtManagerDataModel> AutoDataSource { get; set; }
        public IEnumerable<PtParameterValueConfig> Configs { get; set; }
        /// <summary>
        /// 切换两个选项卡选中状态
        /// </summary>
        /// <param name="index"></param>
        private void LineIsHidden(int index)
        {
            // Index 0 fills the first segment with the accent color and white text, turns the
            // second white with gray text and hides grig_start_stop; any other index mirrors this
            // and shows the grid.
            if (index == 0)
            {
                (SegmentedControl.GetChildAt(0) as SegmentedControlOption).TintColor = Color.FromHex("#8AC122");
                (SegmentedControl.GetChildAt(0) as SegmentedControlOption).SelectedTintColor = Color.White;
                (SegmentedControl.GetChildAt(1) as SegmentedControlOption).TintColor = Color.White;
                (SegmentedControl.GetChildAt(1) as SegmentedControlOption).SelectedTintColor = Color.FromHex("#8AC122");
                (SegmentedControl.GetChildAt(0) as SegmentedControlOption).FontColor = Color.White;
                (SegmentedControl.GetChildAt(1) as SegmentedControlOption).FontColor = Color.Gray;
                grig_start_stop.IsVisible = false;
            }
            else
            {
                grig_start_stop.IsVisible = true;
                (SegmentedControl.GetChildAt(1) as SegmentedControlOption).TintColor = Color.FromHex("#8AC122");
                (SegmentedControl.GetChildAt(1) as SegmentedControlOption).SelectedTintColor = Color.White;
                (SegmentedControl.GetChildAt(0) as SegmentedControlOption).TintColor = Color.White;
                (SegmentedControl.GetChildAt(0) as SegmentedControlOption).SelectedTintColor = Color.FromHex("#8AC122");
                (SegmentedControl.GetChildAt(1) as SegmentedControlOption).FontColor = Color.White;
                (SegmentedControl.GetChildAt(0) as SegmentedControlOption).FontColor = Color.Gray;
            }
        }

        public void RequestData()
        {
            // Returns at once when the shared source is null or has no items.
            if (AddPeiConfig.Source == null || AddPeiConfig.Source.Any() == false)
            {
                return;
            }
        }
        public void UpdateUI()
        {
            // A null or empty plan returns before the IsFrist check, so the flag stays true until
            // a call sees a non-empty plan.
            if (AddPeiConfig.configPlan == null || AddPeiConfig.configPlan.Count == 0)
            {
                return;
            }
            if (AddPeiConfig.configPlan.Any() == false)
            {
                return;
            }
            if (IsFrist)
            {
                IsFrist = false;
                return;
            }
        }
        /// <summary>
        /// Only AnalysisJSON assigns this, keeping the collection it was handed.
        /// </summary>
        public ObservableCollection<PtParameterValueConfig> ProgramDetailed { get; private set; }

        private void RemovePoin_Tapped(object sender, EventArgs e)
        {
        }
        private void Peifang_btn_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Starts true and is cleared only by UpdateUI.
        /// </summary>
        bool IsFrist = true;

        private void btn_add_Click(object sender, EventArgs e)
        {
        }

        private void btn_reduce_Click(object sender, EventArgs e)
        {
        }

        private void SegmentedControl_SelectTapped(object sender, EventArgs e)
        {
            // Segment 0 shows stack_jiange; every other segment hides it.
            if (SegmentedControl.SelectedSegment == 0)
            {
                stack_jiange.IsVisible = true;
            }
            else
            {
                stack_jiange.IsVisible = false;
            }
        }
    }
}
