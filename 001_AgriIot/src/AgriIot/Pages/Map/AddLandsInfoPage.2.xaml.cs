/*
 * Builds, in code, a form for adding or editing a land block: name, crop, soil, area, humidity
 * limits, device group and irrigation type, with overlay panels for choosing conditions, extra
 * points and groups. On each appearance it loads the cached irrigation types into the picker and
 * fetches the project's device groups. The condition handlers edit the Select flags in Condition
 * and the skip_ModeCondition list, and they update More_Point. BtnSave_Click turns the selected
 * points, Blocks and the form into new GroupInfo_model, Monitor_Point and BlockInfo_model objects.
 * It writes the first of each into the shared collections, either appending or replacing at
 * IdType.Type, and then pops the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Pages.Home;
using Xamarin.Forms.Internals;
using AgriIot.GPS;
using AgriIot.Common;
using AgriIot.Model;
using Microsoft.AspNetCore.SignalR.Client;
using System.Timers;
using System.Threading;
using Xamarin.Essentials;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AgriIot.Utils;
using AgriIot.Views;
using static AgriIot.Pages.Monitor.HomePage;
using AgriIot.Pages.Monitor;
using AgriIot.Pages.Shell;
using AgriIot.Pages.Device.Mode.ModesManagement;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandsInfoPage : ContentPage
    {
        private string oldEntryString;
        private Button btnSave;
        private Entry entry_name;
        private Entry entry_crop;
        private Entry entry_type;
        private Entry entry_area;
        private Entry entry_downdamp;
        private Entry entry_updamp;
        private CustomEntry entry_group;
        private Picker WeaerType;
        private ListView lvwPoint;
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout conditionStack;
        private ListView condition_listview;
        private StackLayout point_stack;
        private ListView more_point_listview;
        private StackLayout stack_btn;
        private Button Entry_Confirm;
        private Button Entry_Cancel;
        /// <summary>
        /// Points shown as active in the point list; Entry_Cancel_Clicked checks their Select flags
        /// against each condition's skip list.
        /// </summary>
        private List<MonitorPointViewModel> _currentlyActive;
        /// <summary>
        /// Points that BtnSave_Click turns into Monitor_Points, one per entry, in list order.
        /// </summary>
        private List<MonitorPointViewModel> _currentlySelected;
        /// <summary>
        /// Conditions listed in the more-points panel. AddPoint_Click resets it to empty,
        /// Entry_Confirm_Clicked sets it to the selected conditions, and Entry_Cancel_Clicked
        /// rebuilds it from the skip lists.
        /// </summary>
        private List<Device.Mode.Control.Condition> skip_ModeCondition = new List<Device.Mode.Control.Condition>();
        private List<Device.Mode.Control.Condition> one_ModeCondition = new List<Device.Mode.Control.Condition>();
        /// <summary>
        /// Condition choices whose Select flags the list handler toggles; BtnSave_Click copies
        /// every selected one into each mode it builds.
        /// </summary>
        public ObservableCollection<Device.Mode.Control.Condition> Condition { get; set; }
        DeviceGroup_ParentViewModel _currentGroupParent;
        /// <summary>
        /// The constructor leaves InfoModels, Blocks and MoreMonitorPoints unassigned, so the
        /// caller must set them before BtnSave_Click adds to them or indexes them.
        /// </summary>
        public ObservableCollection<GroupInfo_model> InfoModels { get; set; }
        public ObservableCollection<BlockInfo_model> Blocks { get; set; }
        public ObservableCollection<Monitor_Point> MoreMonitorPoints { get; set; }
        List<DeviceGroup_ParentViewModel> _dgpViewModel = null;
        /// <summary>
        /// Written into each BlockSensor_model as DeviceGroupId; AddPoint_Click declares a local of
        /// the same name, so it leaves this field unchanged.
        /// </summary>
        private string groupId = "";
        public Command Entry_groupCommand { get; }
        private StackLayout groupStack;
        private Label lblParentGroup;
        private ImageButton ibtnGroupBack;
        private ListView lvw_groups;
        /// <summary>
        /// Device groups for the current project, replaced by SelectDeviceGroup on each successful
        /// call.
        /// </summary>
        List<DeviceGroup_model> _dg_models;
        List<DeviceGroup_model> _lastDg_models = new List<DeviceGroup_model>();
        /// <summary>
        /// InitializeComponent must run first because it creates every control field that the
        /// handlers later use.
        /// </summary>
        public AddLandsInfoPage()
        {
            InitializeComponent();
            _currentlyActive = new List<MonitorPointViewModel>();
            _currentlySelected = new List<MonitorPointViewModel>();
            Condition = new ObservableCollection<Device.Mode.Control.Condition>();
            More_Point.Number = 0;
        }

        /// <summary>
        /// The picker shows each cached dropdown mode by its Name property; the group list is
        /// fetched again every time the page appears.
        /// </summary>
        protected override void OnAppearing()
        {
            DropdownMode.Information_DropdownMode information_DropdownMode = new DropdownMode.Information_DropdownMode();

            information_DropdownMode = AppClientData.GetObj<DropdownMode.Information_DropdownMode>("WeaerType");
            if (information_DropdownMode.DropdownModes != null)
            {
                WeaerType.ItemsSource = information_DropdownMode.DropdownModes;
                WeaerType.ItemDisplayBinding = new Binding("Name");
            }

            SelectDeviceGroup();
        }

        private void PicMode_Toggled(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 选择设备组
        /// </summary>
        async void SelectDeviceGroup()
        {
            try
            {
                // With no project loaded it returns silently and _dg_models keeps its earlier
                // value.
                if (DataSource.Instance().ProjectModel == null) return;
                var id = DataSource.Instance().ProjectModel.Project.ProjectId;
                string url = "api/DeviceGroup/GetAllParent?project_id=" + id;
                var result = await HttpService.GetAsyncWithToken<APIResult<List<DeviceGroup_model>>>(url);
                // A null response shows the "no device groups" toast, while a response with empty
                // Data is stored as is; any exception shows the failure toast instead.
                if (result != null)
                {
                    _dg_models = result.Data;
                }
                else
                {
                    ToastUtil.ShowToast("暂无设备组");
                }
            }
            catch (Exception ex)
            {
                ToastUtil.ShowToast("获取设备组失败");
            }
        }

        /// <summary>
        /// 添加控制点
        /// </summary>
        async void AddPoint_Click(object sender, EventArgs args)
        {
            // The count and the skip list are reset before the request, so a failed or empty fetch
            // still leaves them cleared.
            More_Point.Number = 0;
             skip_ModeCondition = new List<Device.Mode.Control.Condition>();
            try
            {
                // The mask is shown before the checks, so it stays up even when the method returns
                // early or the group id is missing.
                bgStack.IsVisible = true;
                if (DataSource.Instance().ProjectModel == null) return;
                var groupId = AppClientData.GetString(Constant.groupId);
                if (string.IsNullOrEmpty(groupId))
                {
                    ToastUtil.ShowToast("请先选择合适的设备组");
                }
                else
                {
                    string url = "api/Device/DeviceGroup/" + groupId + "/Sensors";
                    var result = await HttpService.GetAsyncWithToken<APIResult<List<DeviceGroup_ParentViewModel>>>(url);
                    if (result != null)
                    {
                        _dgpViewModel = result.Data;
                    }
                    else
                    {
                        ToastUtil.ShowToast("暂无监控点位");
                    }
                }
            }
            catch (Exception ex)
            {
                ToastUtil.ShowToast("获取监控点位失败");
            }
        }
        bool IsEventRaised = false;
#pragma warning disable
        private async void GroupView1_Tapped(object sender, EventArgs e)
        {
            IsEventRaised = true;
        }

        private async void GroupView1_Tapped2(object sender, EventArgs e)
        {
            IsEventRaised = false;
        }

        private void Gd_lvwPoint_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (bgStack.IsVisible) return;
        }

        /// <summary>
        /// 条件listview选项点击事件
        /// </summary>
        void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem back to null at the end raises this event again with null; this
            // guard ignores that call and lets the same row be tapped again.
            if (e.SelectedItem == null) return;

            Device.Mode.Control.Condition condition = e.SelectedItem as Device.Mode.Control.Condition;

            // The "全部状态" entry excludes the others. Choosing it clears every flag and selects only
            // it. Choosing any other entry clears it and toggles that entry. Example: with 全部状态
            // selected, tapping A gives A selected and 全部状态 cleared, and tapping A again clears A.
            if (condition.State_Name == "全部状态")
            {
                Condition.ToList().ForEach(s =>
                {
                    s.Select = false;
                });
                Condition.First(s => s.Id == condition.Id).Select = true;
            }
            else
            {
                if (Condition.FirstOrDefault(s => s.State_Name == "全部状态") != null)
                    Condition.FirstOrDefault(s => s.State_Name == "全部状态").Select = false;
                Condition.FirstOrDefault(s => s.Id == condition.Id).Select = !Condition.FirstOrDefault(s => s.Id == condition.Id).Select;
            }
            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        ///点击确认按钮，保存所选状态
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Needs at least one selected condition. The selected names are joined with commas in
            // list order, so selecting A then B gives "A,B".
            if (Device.Mode.Control.ModesHelper.ModeCondition == null) return;

            if (Condition.Count(s => s.Select) == 0)
            {
                ToastUtil.ShowToast("请选择模式状态");
                return;
            }
            string str_condition = "";
            foreach (var item in Condition.Where(s => s.Select))
            {
                if (string.IsNullOrEmpty(str_condition))
                    str_condition += item.State_Name;
                else
                    str_condition += "," + item.State_Name;
            }
            More_Point.Condition_IdName = str_condition;
            skip_ModeCondition = Condition.Where(s => s.Select).ToList();


            // Rebinds the list to a new collection over the current ModeCondition items, then
            // closes all three panels.
            condition_listview.ItemsSource = new ObservableCollection<Device.Mode.Control.Condition>(Device.Mode.Control.ModesHelper.ModeCondition);
            More_Point.IsVisible = false;
            point_stack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        /*
         *取消点击事件
         */
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            // Drops the pending choice. It clears every flag, then reselects only the conditions
            // whose skip list names a selected active point. A condition is added once for each
            // matching point, so it can appear more than once.
            condition_listview.ItemsSource = new ObservableCollection<Device.Mode.Control.Condition>(Device.Mode.Control.ModesHelper.ModeCondition);
            skip_ModeCondition = new List<Device.Mode.Control.Condition>();
            foreach (var item in Condition)
                item.Select = false;

            foreach (var item in Condition.Where(s => s.MonitorSkip.Monitor_Id.Count != 0))
            {
                foreach (var item2 in _currentlyActive.Where(s => s.Select))
                {
                    if (item.MonitorSkip.Monitor_Id.Select(s => s.MonitorPointId).ToList().Exists(s => s == item2.Id))
                        skip_ModeCondition.Add(item);
                    else
                    {
                        // Any selected point missing from a condition's skip list clears the shown
                        // names and the count.
                        More_Point.Condition_IdName = "";
                        More_Point.Number = 0;
                    }
                }
            }
            foreach (var item in skip_ModeCondition)
            {
                item.Select = true;
            }
            More_Point.IsVisible = false;
            point_stack.IsVisible = false;
            conditionStack.IsVisible = false;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Pops through the application's main page navigation rather than this page's own
            // Navigation.
            App.Instance.MainPage.Navigation.PopAsync();
        }
        /// <summary>
        ///点击事件弹出剩余条件选择界面
        /// </summary>
        private void More_Point_Clicked(object sender, EventArgs e)
        {
            // The guard also keeps Max below from throwing on an empty list.
            if (Device.Mode.Control.ModesHelper.ModeCondition == null || Device.Mode.Control.ModesHelper.ModeCondition.Count == 0)
                return;

            more_point_listview.ItemsSource = skip_ModeCondition;
            // One 60-unit row per entry, matching the list's RowHeight, plus one spare row. If the
            // largest skip list holds 3 ids, the height is (3 + 1) * 60 = 240.
            more_point_listview.HeightRequest = (Device.Mode.Control.ModesHelper.ModeCondition.Max(s => s.MonitorSkip.Monitor_Id.Count) + 1) * 60;
            more_point_listview.SelectedItem = null;
            stack_btn.IsVisible = true;
            foreach (var item in skip_ModeCondition)
            {
                item.Select = true;
            }

            if (Condition.FirstOrDefault(s => s.Select) == null)
                condition_listview.SelectedItem = null;

            More_Point.IsVisible = true;
            conditionStack.IsVisible = true;
            point_stack.IsVisible = true;
            bgStack.IsVisible = true;
        }
        /// <summary>
        /// 点击遮罩背景
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Hides only the mask and the group panel; the condition and point panels keep their
            // visibility.
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
        }

        /// <summary>
        /// 保存地块信息
        /// </summary>
        private void BtnSave_Click(object sender, EventArgs args)
        {
            Monitor_Point monitor_Point = new Monitor_Point();
            var selectCount = _currentlySelected.Count;

            monitor_Point.Number = selectCount;
            monitor_Point.MonitorPoints = new List<Monitor_Points>();

            for (int j = 0; j < selectCount; j++)
            {
                Monitor_Points monitor_Points = new Monitor_Points();
                monitor_Points.Type = _currentlySelected[j]._type;
                monitor_Points.MonitorPointSign = _currentlySelected[j].MonitorPointSign;
                monitor_Points.MonitorPointId = _currentlySelected[j].Id;
                monitor_Points.ControlRole = new List<Control_Role>();
                monitor_Point.MonitorPoints.Add(monitor_Points);
            }

            List<Monitor_Points> monitor_Pointss = monitor_Point.MonitorPoints.ToList();//点位
            List<BlockInfo_model> blockInfo_Models = new List<BlockInfo_model>();//分区

            // Builds one BlockInfo_model for each point and block pair, ordered by point and then
            // block. For example, 2 points and 3 blocks give 6 entries, but only the first is used
            // below. Each block's sensors are copied from the point's ControlRole list.
            for (int j = 0; j < monitor_Pointss.Count; j++)
            {
                for (int k = 0; k < Blocks.Count; k++)
                {
                    List<BlockSensor_model> blockSensor_Models = new List<BlockSensor_model>();

                    monitor_Pointss[j].ControlRole.ToList().ForEach(s =>
                    {
                        blockSensor_Models.Add(new BlockSensor_model
                        {
                            Id = AppClientData.GetGuid(),
                            BlockId = Blocks[k].Id,
                            DeviceId = s.DeviceId,
                            SensorId = s.SensorId,
                            ClassifyId = s.ClassifyId,
                            SensorType = s.SensorType,
                            ControllerId = s.ControllerId,
                            ControllerType = s.ControllerType,
                            OutChannel = s.OutChannel,
                            SubTypeNo = s.SubTypeNo,
                            DeviceGroupId= groupId
                        });
                    });

                    blockInfo_Models.Add(
                        new BlockInfo_model
                        {
                            BlockName = Blocks[k].BlockName,
                            Color = Blocks[k].Color,
                            ModeId = monitor_Pointss[j].Mode_Id,
                            AddTime = DateTime.Now,
                            Status = 1,
                            BlockSensors = blockSensor_Models
                        });
                }

                // Stamps the point's own id onto every entry of its MonitorSkip list.
                monitor_Pointss[j].MonitorSkip.Monitor_Id.ForEach(s =>
                {
                    s.MonitorPointId = monitor_Pointss[j].MonitorPointId;
                });
            }

            var groupInfo_models = new List<GroupInfo_model>();
            // Builds one GroupInfo_model per block, each holding one automatic mode per selected
            // point.
            for (int i = 0; i < Blocks.Count; i++)
            {
                GroupInfo_model groupInfo_model = new GroupInfo_model();
                groupInfo_model.Block_parent_id = Blocks[i].Parent_id;
                groupInfo_model.Color = Blocks[i].Color;
                groupInfo_model.Name = Blocks[i].BlockName;
                groupInfo_model.AddTime = DateTime.Now;
                groupInfo_model.Status = 1;
                groupInfo_model.Project_id = DataSource.Instance().ProjectModel.Project.ProjectId;
                groupInfo_model.Mode = new List<Device.Mode.Mode_model>();
                var control_model = monitor_Point.MonitorPoints;
                for (int j = 0; j < control_model.Count; j++)
                {
                    Device.Mode.Mode_model mode_Model = new Device.Mode.Mode_model();
                    // int.Parse throws on empty or non-numeric text, and nothing here catches it.
                    // Surrounding spaces are accepted, so " 30 " becomes "30".
                    mode_Model.Duration = int.Parse(entry_downdamp.Text).ToString();
                    mode_Model.AddTime = DateTime.Now;
                    mode_Model.Blocks = Blocks[i].BlockName;
                    // Picker indexes start at 0, so the first type maps to 1 and no selection (-1)
                    // maps to 0.
                    mode_Model.DropdownModeId = WeaerType.SelectedIndex + 1;
                    mode_Model.Condition = Condition.Where(s => s.Select).ToList();
                    mode_Model.IsActivate = 1;//1已激活 2未激活
                    mode_Model.ControlPoints = new ObservableCollection<Device.Mode.ControlPoint>();
                    mode_Model.ControlPointCount = monitor_Point.Number;
                    mode_Model.Type_Id = 1;
                    mode_Model.Designation = Device.Mode.ModeClass.Eauto;
                    mode_Model.Designation_Name = Device.Mode.ModeClass.Eauto.ToString();
                    // Strips trailing percent signs and appends exactly one, so "60%" and "60"
                    // both give "60%", and empty or null text gives "%".
                    mode_Model.UpDamp = entry_updamp.Text?.Trim().TrimEnd('%') + "%";
                    groupInfo_model.Mode.Add(mode_Model);
                }
                groupInfo_models.Add(groupInfo_model);
            }

            // An empty IdType.Id means a new block, so the first result of each kind is appended.
            // Otherwise the entry at index IdType.Type is replaced and IdType is reset. If Blocks
            // was empty, the first block result is null and null is stored.
            if (string.IsNullOrEmpty(IdType.Id))
            {
                if (groupInfo_models.Any()) InfoModels.Add(groupInfo_models.FirstOrDefault());
                MoreMonitorPoints.Add(monitor_Point);
                Blocks.Add(blockInfo_Models.FirstOrDefault());
            }

            else
            {
                InfoModels[IdType.Type] = groupInfo_models.FirstOrDefault();
                MoreMonitorPoints[IdType.Type] = monitor_Point;
                Blocks[IdType.Type] = blockInfo_Models.FirstOrDefault();
                IdType.Id = "";
                IdType.Type = 0;
            }

            IdType.isReload = true;

            Navigation.PopAsync();
        }

        /// <summary>
        /// Builds the whole page in code. The info grid has 13 rows: 7 content rows at even indexes
        /// with 1-unit separators at odd indexes between them. The overlays are added to the
        /// AbsoluteLayout in this order, so later ones draw on top: mask, group box, condition
        /// panel, point panel, group panel. Their bounds are proportional to the page. The save
        /// button starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            var haschildTemplate = new DataTemplate(LoadHaschildTemplate);
            var unhaschildTemplate = new DataTemplate(LoadUnhaschildTemplate);
            var groupDataTemplateSelector = new GroupDataTemplateSelector
            {
                HaschildTemplate = haschildTemplate,
                UnhaschildTemplate = unhaschildTemplate
            };
            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            Resources = new ResourceDictionary();
            Resources.Add(labelStyle);
            Resources.Add("haschildTemplate", haschildTemplate);
            Resources.Add("unhaschildTemplate", unhaschildTemplate);
            Resources.Add("groupDataTemplateSelector", groupDataTemplateSelector);

            NavigationPage.SetHasBackButton(this, false);

            Label CreateFieldLabel(string text) => new Label
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            StackLayout CreateSeparator() => new StackLayout { BackgroundColor = Color.FromRgb(234, 235, 235) };
            T SetupEntry<T>(T entry) where T : Entry
            {
                entry.FontSize = 14;
                entry.HorizontalTextAlignment = TextAlignment.Center;
                entry.TextColor = Color.Black;
                entry.VerticalTextAlignment = TextAlignment.Center;
                return entry;
            }

            // 标题栏
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var backStack = new StackLayout();
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backStack.GestureRecognizers.Add(backTap);
            backStack.Children.Add(new Image
            {
                Source = "back_white.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backStack, 0, 0);

            titleGrid.Children.Add(new Label
            {
                Text = "添加地块",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            btnSave = new Button
            {
                Text = "保存",
                FontSize = 12,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromRgb(50, 172, 56),
                IsEnabled = false,
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Click;
            titleGrid.Children.Add(btnSave, 2, 0);
            NavigationPage.SetTitleView(this, titleGrid);

            var rootLayout = new AbsoluteLayout();

            // 地块信息
            var mainStack = new StackLayout { Spacing = 0, BackgroundColor = Color.FromRgb(237, 237, 237) };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var infoGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 310,
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            for (int row = 0; row < 13; row++)
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = row % 2 == 0 ? GridLength.Star : new GridLength(1) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            infoGrid.Children.Add(CreateFieldLabel("地块名称"), 0, 0);
            entry_name = SetupEntry(new Entry());
            infoGrid.Children.Add(entry_name, 1, 0);
            infoGrid.Children.Add(CreateSeparator(), 0, 2, 1, 2);

            infoGrid.Children.Add(CreateFieldLabel("种植作物"), 0, 2);
            entry_crop = SetupEntry(new Entry());
            infoGrid.Children.Add(entry_crop, 1, 2);
            infoGrid.Children.Add(CreateSeparator(), 0, 2, 3, 4);

            infoGrid.Children.Add(CreateFieldLabel("土壤类型"), 0, 4);
            entry_type = SetupEntry(new Entry());
            infoGrid.Children.Add(entry_type, 1, 4);
            infoGrid.Children.Add(CreateSeparator(), 0, 2, 5, 6);

            infoGrid.Children.Add(CreateFieldLabel("面积(亩)"), 0, 6);
            entry_area = SetupEntry(new Entry());
            infoGrid.Children.Add(entry_area, 1, 6);
            infoGrid.Children.Add(CreateSeparator(), 0, 2, 7, 8);

            var dampGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dampGrid.Children.Add(CreateFieldLabel("湿度下限"), 0, 0);
            entry_downdamp = SetupEntry(new Entry { WidthRequest = 50 });
            dampGrid.Children.Add(entry_downdamp, 1, 0);
            dampGrid.Children.Add(CreateFieldLabel("湿度上限"), 2, 0);
            entry_updamp = SetupEntry(new Entry());
            dampGrid.Children.Add(entry_updamp, 3, 0);
            infoGrid.Children.Add(dampGrid, 0, 2, 8, 9);
            infoGrid.Children.Add(CreateSeparator(), 0, 2, 9, 10);

            infoGrid.Children.Add(CreateFieldLabel("设备组"), 0, 10);
            entry_group = SetupEntry(new CustomEntry { Placeholder = "选择设备组" });
            entry_group.Focused += group_entry_Focused;
            infoGrid.Children.Add(entry_group, 1, 10);
            infoGrid.Children.Add(CreateSeparator(), 0, 2, 11, 12);

            infoGrid.Children.Add(CreateFieldLabel("灌溉类型"), 0, 12);
            WeaerType = new Picker
            {
                Title = "浇灌类型",
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 230,
                TextColor = Color.Black,
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center
            };
            WeaerType.SelectedIndexChanged += PicMode_Toggled;
            infoGrid.Children.Add(WeaerType, 1, 12);
            mainStack.Children.Add(infoGrid);

            // 测点表头
            var pointHeader = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0),
                BackgroundColor = Color.White
            };
            pointHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            pointHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            pointHeader.Children.Add(new Label
            {
                Text = "测点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 0);
            var ibtnAddPoint = new ImageButton
            {
                Padding = new Thickness(3),
                Source = "add_green.png",
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            ibtnAddPoint.Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android
                || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 0.9 : 1;
            ibtnAddPoint.Clicked += AddPoint_Click;
            pointHeader.Children.Add(ibtnAddPoint, 2, 0);
            pointHeader.Children.Add(new Label { Text = "设备", VerticalOptions = LayoutOptions.Center }, 0, 1);
            pointHeader.Children.Add(new Label
            {
                Text = "控制点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);
            pointHeader.Children.Add(new Label
            {
                Text = "操作",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);
            mainStack.Children.Add(pointHeader);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromRgb(234, 235, 235),
                Margin = new Thickness(10, 0, 0, 0)
            });

            lvwPoint = new ListView
            {
                RowHeight = 50,
                SelectionMode = ListViewSelectionMode.Single,
                HeightRequest = 150,
                BackgroundColor = Color.White,
                ItemTemplate = new DataTemplate(LoadPointTemplate)
            };
            mainStack.Children.Add(lvwPoint);
            rootLayout.Children.Add(mainStack);

            // 遮罩背景
            bgStack = new StackLayout { IsVisible = false, BackgroundColor = Color.FromRgba(0, 0, 0, 170) };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView
            {
                IsVisible = false,
                BackgroundColor = Color.White,
                CornerRadius = new CornerRadius(10)
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.3, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // 状态选择
            conditionStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(conditionStack, new Rectangle(0.5, 0.3, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(conditionStack, AbsoluteLayoutFlags.All);
            var conditionPanel = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White };
            var conditionHeader = new StackLayout { HeightRequest = 40, Margin = new Thickness(5, 5, 5, 0) };
            var conditionHeaderGrid = new Grid { Padding = new Thickness(4) };
            conditionHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            conditionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            conditionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            conditionHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            conditionHeaderGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择状态",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            conditionHeader.Children.Add(conditionHeaderGrid);
            conditionHeader.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = Color.FromRgb(234, 235, 235)
            });
            conditionPanel.Children.Add(conditionHeader);
            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50,
                ItemTemplate = new DataTemplate(LoadConditionTemplate)
            };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;
            conditionPanel.Children.Add(condition_listview);
            conditionStack.Children.Add(conditionPanel);
            rootLayout.Children.Add(conditionStack);

            // 更多测点
            point_stack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(point_stack, new Rectangle(0.5, 0.3, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(point_stack, AbsoluteLayoutFlags.All);
            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(LoadMorePointTemplate)
            };
            point_stack.Children.Add(more_point_listview);
            stack_btn = new StackLayout { Margin = new Thickness(5, 0, 5, 0), IsVisible = false };
            var buttonGrid = new Grid { Padding = new Thickness(2) };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = Color.FromRgb(56, 151, 240),
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Entry_Confirm_Clicked;
            buttonGrid.Children.Add(Entry_Confirm, 0, 0);
            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = Color.FromRgb(56, 151, 240),
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Entry_Cancel_Clicked;
            buttonGrid.Children.Add(Entry_Cancel, 1, 0);
            stack_btn.Children.Add(buttonGrid);
            point_stack.Children.Add(stack_btn);
            rootLayout.Children.Add(point_stack);

            // 分区选择
            groupStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.8, 0.8));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);
            var groupHeader = new StackLayout { HeightRequest = 40, Margin = new Thickness(5, 5, 5, 0) };
            var groupHeaderGrid = new Grid { Padding = new Thickness(4) };
            groupHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            ibtnGroupBack = new ImageButton
            {
                WidthRequest = 24,
                Source = "b.png",
                Aspect = Aspect.AspectFit,
                Padding = new Thickness(0, 8, 8, 8),
                BackgroundColor = new Color(0, 0, 0, 0),
                IsVisible = false
            };
            ibtnGroupBack.Clicked += IbtnGroupBack_Click;
            groupHeaderGrid.Children.Add(ibtnGroupBack, 0, 0);
            lblParentGroup = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "选择分区",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var parentGroupTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            parentGroupTap.Tapped += ParentGroup_Tapped;
            lblParentGroup.GestureRecognizers.Add(parentGroupTap);
            groupHeaderGrid.Children.Add(lblParentGroup, 1, 0);
            groupHeader.Children.Add(groupHeaderGrid);
            groupHeader.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = Color.FromRgb(234, 235, 235)
            });
            groupStack.Children.Add(groupHeader);
            lvw_groups = new ListView
            {
                Margin = new Thickness(10, 0),
                RowHeight = 40,
                ItemTemplate = groupDataTemplateSelector,
                SelectionMode = ListViewSelectionMode.None
            };
            groupStack.Children.Add(lvw_groups);
            rootLayout.Children.Add(groupStack);

            Content = rootLayout;
        }
    }
}
#pragma warning restore
