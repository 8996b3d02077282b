/*
 * Adds or edits a land plot record. The constructor builds the form in code, then Refresh fills it
 * from an existing LandListModel or from a blank one. Points in lvwPoint live in controlPoints:
 * the selection popup appends devices fetched from the server, and the delete popup removes them.
 * Saving requires a name and exactly one point. It then either posts a new plot plus its point
 * links, or puts the edited plot and replaces all its links. Popups are overlays in one
 * AbsoluteLayout, opened and closed by toggling IsVisible.
 */
using AgriIot.Handler;
using AgriIot.Helper;
using AgriIot.Model.Shuifeiji;
using AgriIot.Pages.Home.ShuifeiJi.Model.Land;
using Newtonsoft.Json;
using Plugin.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Land
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandPage : ContentPage
    {
        /// <summary>
        /// Working list of chosen points: lvwPoint displays it, the popups change it, and ADD and
        /// Update send each entry as a land-device link.
        /// </summary>
        List<ControlPoint> controlPoints = new List<ControlPoint>();

        /// <summary>
        /// Scratch slot reused by every loop that builds a ControlPoint. Each iteration assigns a
        /// new instance before adding it, so list entries are never shared.
        /// </summary>
        ControlPoint landPoint;

        /// <summary>
        /// These five field rows sit in a 260-high grid of five star rows, each followed by a
        /// 1-high separator row, so each field row gets (260 - 5) / 5 = 51.
        /// </summary>
        Entry entry_name;
        Entry entry_crop;
        Entry entry_type;
        Entry entry_area;
        Entry entry_dowmdamp;
        Entry entry_updamp;
        ListView lvwPoint;
        /// <summary>
        /// The overlays are added after mainStack, so they draw above it. Bounds (0.5, 0.3, 0.7,
        /// 0.7) give a box 70% of the page each way, centred horizontally, with its top at 0.3 × (1
        /// - 0.7) = 9% of the height.
        /// </summary>
        StackLayout bgStack;
        BoxView groupView;
        StackLayout conditionStack;
        ListView condition_listview;
        StackLayout point_stack;
        ListView more_point_listview;
        StackLayout stack_btn;
        Button Entry_Confirm;
        Button Entry_Cancel;

        public AddLandPage()
        {
            // Must run before Refresh, which writes into the entries and lvwPoint created here.
            InitializeComponent();
            Refresh();
        }

        public AddLandPage(LandListModel landListModel)
        {
            InitializeComponent();

            // Assigned before Refresh so that Refresh takes the edit branch and loads this plot.
            this.landListModel = landListModel;

            Refresh();
        }

        /// <summary>
        /// Null only until Refresh runs; after that it is the edited plot or a blank model, and
        /// BtnSave_Click picks ADD or Update by its id.
        /// </summary>
        LandListModel landListModel;

        //页面布局
        private void InitializeComponent()
        {
            Label CreateFieldLabel(string text) => new Label
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };

            Entry CreateFieldEntry() => new Entry
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };

            StackLayout CreateSeparator() => new StackLayout { BackgroundColor = Color.FromRgb(234, 235, 235) };

            //标题栏
            var titleGrid = new Grid { Padding = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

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
                Text = "添加水肥机地块",
                TextColor = Color.White,
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            var btnSave = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromRgb(35, 172, 56),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Click;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new AbsoluteLayout();

            //主体
            var mainStack = new StackLayout { Spacing = 0, BackgroundColor = Color.FromRgb(237, 237, 237) };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var formGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 260,
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            for (int row = 0; row < 5; row++)
            {
                formGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                formGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            }
            formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            formGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            entry_name = CreateFieldEntry();
            formGrid.Children.Add(CreateFieldLabel("地块名称"), 0, 0);
            formGrid.Children.Add(entry_name, 1, 0);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 1, 2);

            entry_crop = CreateFieldEntry();
            formGrid.Children.Add(CreateFieldLabel("种植作物"), 0, 2);
            formGrid.Children.Add(entry_crop, 1, 2);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 3, 4);

            entry_type = CreateFieldEntry();
            formGrid.Children.Add(CreateFieldLabel("土壤类型"), 0, 4);
            formGrid.Children.Add(entry_type, 1, 4);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 5, 6);

            entry_area = CreateFieldEntry();
            formGrid.Children.Add(CreateFieldLabel("面积(亩)"), 0, 6);
            formGrid.Children.Add(entry_area, 1, 6);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 7, 8);

            var dampGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            dampGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            entry_dowmdamp = CreateFieldEntry();
            entry_dowmdamp.WidthRequest = 50;
            dampGrid.Children.Add(CreateFieldLabel("凋萎系数(%)"), 0, 0);
            dampGrid.Children.Add(entry_dowmdamp, 1, 0);

            entry_updamp = CreateFieldEntry();
            dampGrid.Children.Add(CreateFieldLabel("田间持水量(%)"), 2, 0);
            dampGrid.Children.Add(entry_updamp, 3, 0);

            formGrid.Children.Add(dampGrid, 0, 2, 8, 9);
            formGrid.Children.Add(CreateSeparator(), 0, 2, 9, 10);
            mainStack.Children.Add(formGrid);

            //测点
            var pointGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0),
                BackgroundColor = Color.White
            };
            pointGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            pointGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            pointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 50 });

            pointGrid.Children.Add(new Label
            {
                Text = "测点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 0);

            var btnAddPoint = new ImageButton
            {
                Padding = new Thickness(3),
                Source = "add_green.png",
                Scale = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ? 0.9 : 1,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            btnAddPoint.Clicked += AddPoint_Click;
            pointGrid.Children.Add(btnAddPoint, 2, 0);

            pointGrid.Children.Add(new Label
            {
                Text = "设备",
                VerticalOptions = LayoutOptions.Center
            }, 0, 1);
            pointGrid.Children.Add(new Label
            {
                Text = "控制点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);
            pointGrid.Children.Add(new Label
            {
                Text = "操作",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);
            mainStack.Children.Add(pointGrid);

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
                ItemTemplate = new DataTemplate(new PointItemTemplate { root = this }.LoadDataTemplate)
            };
            mainStack.Children.Add(lvwPoint);
            rootLayout.Children.Add(mainStack);

            //遮罩
            bgStack = new StackLayout { IsVisible = false, BackgroundColor = Color.FromRgba(0, 0, 0, 170) };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView { IsVisible = false, BackgroundColor = Color.White, CornerRadius = 10 };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.3, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            //选择设备弹窗
            conditionStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(conditionStack, new Rectangle(0.5, 0.3, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(conditionStack, AbsoluteLayoutFlags.All);

            var conditionContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White };

            var conditionHeader = new StackLayout { HeightRequest = 40, Margin = new Thickness(5, 5, 5, 0) };
            var conditionTitleGrid = new Grid { Padding = new Thickness(4) };
            conditionTitleGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            conditionTitleGrid.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择状态",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            }, 1, 0);
            conditionHeader.Children.Add(conditionTitleGrid);
            conditionHeader.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = Color.FromRgb(234, 235, 235)
            });
            conditionContent.Children.Add(conditionHeader);

            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50,
                ItemTemplate = new DataTemplate(new ConditionItemTemplate { root = this }.LoadDataTemplate)
            };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;
            conditionContent.Children.Add(condition_listview);
            conditionStack.Children.Add(conditionContent);
            rootLayout.Children.Add(conditionStack);

            //删除设备弹窗
            point_stack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(point_stack, new Rectangle(0.5, 0.3, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(point_stack, AbsoluteLayoutFlags.All);

            var pointContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White };

            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(new MorePointItemTemplate { root = this }.LoadDataTemplate)
            };
            pointContent.Children.Add(more_point_listview);

            stack_btn = new StackLayout { Margin = new Thickness(5, 0, 5, 0), IsVisible = false };
            var buttonGrid = new Grid { Padding = new Thickness(2) };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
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
            pointContent.Children.Add(stack_btn);
            point_stack.Children.Add(pointContent);
            rootLayout.Children.Add(point_stack);

            Content = rootLayout;
        }

        //页面刷新
        async void Refresh()
        {
            if (landListModel != null)
            {
                entry_name.Text = landListModel.name;
                entry_crop.Text = landListModel.crop;
                entry_type.Text = landListModel.type;
                entry_area.Text = landListModel.area;
                entry_updamp.Text = landListModel.upampLimit;
                entry_dowmdamp.Text = landListModel.damp;

                // Cleared before rebuilding so the list holds exactly this plot's devices followed
                // by its terminals.
                controlPoints.Clear();

                // Devices get PointType 0 and terminals 1; ADD and Update send this value as the
                // link's mode.
                foreach (var item in landListModel.devices)
                {
                    landPoint = new ControlPoint();
                    landPoint.deviceName = item.deviceName;
                    landPoint.pointName = item.pointName;
                    landPoint.dtuId = item.dtuId;
                    landPoint.pointId = item.pointId;
                    landPoint.PointType = 0;
                    controlPoints.Add(landPoint);
                }

                foreach (var item in landListModel.terminals)
                {
                    landPoint = new ControlPoint();
                    landPoint.deviceName = item.deviceName;
                    landPoint.pointName = item.pointName;
                    landPoint.dtuId = item.dtuId;
                    landPoint.pointId = item.pointId;
                    landPoint.PointType = 1;

                    controlPoints.Add(landPoint);
                }

                // Setting ItemsSource to null first forces a rebind, since a plain List raises no
                // change notifications; the same pattern follows every change to controlPoints.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = controlPoints;
            }
            else
            {
                // A new plot starts with empty strings rather than nulls; the entries are left
                // untouched.
                landListModel = new LandListModel();
                landListModel.name = "";
                landListModel.crop = "";
                landListModel.type = "";
                landListModel.area = "";
                landListModel.upampLimit = "";
                landListModel.damp = "";
            }

            // Fills getCodeTypes; only items whose rootCode is crop_type feed cropList.
            await CodeHelper.GetCodeList(getCodeTypes);

            if (getCodeTypes.Count > 0)
            {
                codeList.ItemsSource = getCodeTypes.FindAll(x => false).Select(x => x.itemName).ToList();
                cropList.ItemsSource = getCodeTypes.FindAll(x => x.rootCode == "crop_type").Select(x => x.itemName).ToList();
            }
        }

        //添加控制点
        List<DeviceModel> deviceModels = new List<DeviceModel>();
        /// <summary>
        /// Fetches devices ordered by PointType and opens the selection popup. After a failed
        /// request deviceModels keeps its old contents; if it is empty, a toast is shown instead of
        /// the popup.
        /// </summary>
        private async void AddPoint_Click(object sender, EventArgs e)
        {
            HttpHelper ZM = new HttpHelper();
            var result = await ZM.HttpSend(HttpMethod.Get, PortInformation.GetServerIP + ODataHelper.ODataPath(typeof(DeviceModel)), orderBy: "PointType ASC");
            if (result.IsSuccessStatusCode)
            {
                var content = await result.Content.ReadAsStringAsync();
                deviceModels = JsonConvert.DeserializeObject<List<DeviceModel>>(content);
            }

            if (deviceModels.Count == 0)
            {
                Toast.MakeText("没有控制点").Show();
                return;
            }
            condition_listview.ItemsSource = deviceModels;
            conditionStack.IsVisible = true;
        }

        #region 大标题
        private void BtnSave_Click(object sender, EventArgs e)
        {
            // Unfocusing every entry ends editing before the texts are read and checked.
            entry_name.Unfocus();
            entry_crop.Unfocus();
            entry_type.Unfocus();
            entry_area.Unfocus();
            entry_updamp.Unfocus();
            entry_dowmdamp.Unfocus();

            if (string.IsNullOrEmpty(entry_name.Text))
            {
                Toast.MakeText("请填写名称").Show();
                return;
            }

            // Together with the next check, a save needs exactly one point; zero or two or more
            // are refused with a toast.
            if (controlPoints.Count == 0)
            {
                Toast.MakeText("没有控制点").Show();
                return;
            }

            if (controlPoints.Count > 1)
            {
                Toast.MakeText($"只支持选择1个控制点").Show();
                return;
            }

            // An id of 0 marks a plot not yet stored on the server.
            if (landListModel == null || landListModel.id == 0)
            {
                ADD();
            }
            else
            {
                Update();
            }
        }

        //新增地块
        async void ADD()
        {
            landRequest = new LandListModel();
            landRequest.id = 0;
            landRequest.name = entry_name.Text;
            landRequest.crop = entry_crop.Text;
            landRequest.type = entry_type.Text;
            landRequest.area = entry_area.Text;
            landRequest.upampLimit = entry_updamp.Text;
            landRequest.damp = entry_dowmdamp.Text;
            landRequest.addTime = DateTime.Now;

            HttpHelper ZM = new HttpHelper();
            var result = await ZM.HttpSend(HttpMethod.Post, PortInformation.GetServerIP + PortInformation.GET_LandPath, landRequest);
            if (!result.IsSuccessStatusCode)
            {
                Toast.MakeText("添加失败").Show();
                return;
            }
            // The plot must be posted before its links, because the server's reply supplies the id
            // each link uses as landId.
            landRequest = JsonConvert.DeserializeObject<LandListModel>(await result.Content.ReadAsStringAsync());

            // Each link uses the point id as both componentId and pointId; the page closes after
            // the last post.
            foreach (var item in controlPoints)
            {
                LandDeviceModel landDeviceModel = new LandDeviceModel();
                landDeviceModel.id = 0;
                landDeviceModel.landId = landRequest.id;
                landDeviceModel.dtuId = item.dtuId;
                landDeviceModel.componentId = item.pointId;
                landDeviceModel.pointId = item.pointId;
                landDeviceModel.mode = item.PointType;
                await ZM.HttpSend(HttpMethod.Post, PortInformation.GetServerIP + PortInformation.GET_LANDDEVICEPath, landDeviceModel);
            }

            await Navigation.PopAsync();
        }

        //修改地块
        async void Update()
        {
            // Same fields as ADD, but keeps the stored id so the PUT overwrites that plot.
            landRequest = new LandListModel();
            landRequest.id = landListModel.id;
            landRequest.name = entry_name.Text;
            landRequest.crop = entry_crop.Text;
            landRequest.type = entry_type.Text;
            landRequest.area = entry_area.Text;
            landRequest.upampLimit = entry_updamp.Text;
            landRequest.damp = entry_dowmdamp.Text;
            landRequest.addTime = DateTime.Now;

            HttpHelper ZM = new HttpHelper();
            var result1 = await ZM.HttpSend(HttpMethod.Put, PortInformation.GetServerIP + PortInformation.GET_LandPath, landRequest);
            // If the PUT fails, nothing else happens and the page stays open.
            if (result1.IsSuccessStatusCode)
            {
                // Links are replaced, not merged: every link matching this plot's LandId is
                // fetched and deleted by id, then the current controlPoints are posted anew.
                var result2 = await ZM.HttpSend(HttpMethod.Get, PortInformation.GetServerIP + PortInformation.GET_LANDDEVICEPath,
                $"LandId =={landListModel.id}", orderBy: "Mode DESC");
                if (result2.IsSuccessStatusCode)
                {
                    var content2 = await result2.Content.ReadAsStringAsync();

                    var landDeviceModels = JsonConvert.DeserializeObject<List<LandDeviceModel>>(content2);
                    if (landDeviceModels.Count > 0)
                    {
                        foreach (var item in landDeviceModels)
                            await ZM.HttpSend(HttpMethod.Delete, PortInformation.GetServerIP + PortInformation.GET_LANDDEVICEPath, item.id.ToString());
                    }
                    foreach (var item in controlPoints)
                    {
                        LandDeviceModel landDeviceModel = new LandDeviceModel();
                        landDeviceModel.id = 0;
                        landDeviceModel.landId = landListModel.id;
                        landDeviceModel.dtuId = item.dtuId;
                        landDeviceModel.componentId = item.pointId;
                        landDeviceModel.pointId = item.pointId;
                        landDeviceModel.mode = item.PointType;
                        await ZM.HttpSend(HttpMethod.Post, PortInformation.GetServerIP + PortInformation.GET_LANDDEVICEPath, landDeviceModel);
                    }
                }
                // Reached whenever the PUT succeeded, even if the link query failed and the old
                // links were left as they were.
                await Navigation.PopAsync();
            }
        }
        #endregion

        #region 选择设备
        LandListModel landRequest;
        List<CodeModel> getCodeTypes = new List<CodeModel>();//获取从表数据对象

        //筛选状态
        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises this event again with null, which this guard
            // ignores.
            if (e.SelectedItem == null)
            {
                return;
            }

            deviceModel = (DeviceModel)condition_listview.SelectedItem;
            landPoint = new ControlPoint();
            landPoint.deviceName = deviceModel.deviceName;
            // The device's address becomes the point name and its id becomes pointId; PointType is
            // not set here.
            landPoint.pointName = deviceModel.address;
            landPoint.dtuId = deviceModel.dtuId;
            landPoint.pointId = deviceModel.id;
            // Each pick is appended even if already present; BtnSave_Click enforces the one-point
            // limit.
            controlPoints.Add(landPoint);
            lvwPoint.ItemsSource = null;
            lvwPoint.ItemsSource = controlPoints;
            condition_listview.SelectedItem = null;
            conditionStack.IsVisible = false;
        }
        #endregion

        #region 删除设备
        //删除设备/阀门
        private void Point_ChangeText(object sender, EventArgs e)
        {
            // The tapped Image carries the ControlPoint it is bound to, which is kept for
            // Entry_Confirm_Clicked to remove.
            moredeviceModel = (ControlPoint)(sender as Image).BindingContext;
            stack_btn.IsVisible = true;
            Entry_Confirm.IsVisible = true;
            Entry_Cancel.IsVisible = true;
            point_stack.IsVisible = true;

            morePointList.Clear();

            // The popup lists copies, so nothing done to its rows changes controlPoints.
            foreach (var item in controlPoints)
            {
                landPoint = new ControlPoint();
                landPoint.deviceName = item.deviceName;
                landPoint.pointName = item.pointName;
                landPoint.dtuId = item.dtuId;
                landPoint.pointId = item.pointId;
                landPoint.PointType = item.PointType;
                morePointList.Add(landPoint);
            }
            more_point_listview.ItemsSource = null;
            more_point_listview.ItemsSource = morePointList;
        }

        private void MorePointListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            Entry_Confirm.IsVisible = true;
            Entry_Cancel.IsVisible = true;
            point_stack.IsVisible = false;
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Emptying deviceModels means the next AddPoint_Click shows the no-points toast unless
            // its fetch succeeds.
            deviceModels.Clear();
            // Drops the point kept by Point_ChangeText; the change is not stored until
            // BtnSave_Click.
            controlPoints.Remove(moredeviceModel);
            lvwPoint.ItemsSource = null;
            lvwPoint.ItemsSource = controlPoints;
            Entry_Confirm.IsVisible = false;
            Entry_Cancel.IsVisible = false;
            stack_btn.IsVisible = false;
            point_stack.IsVisible = false;
        }

        /// <summary>
        /// Closes the delete popup and leaves controlPoints as it was.
        /// </summary>
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            Entry_Confirm.IsVisible = false;
            Entry_Cancel.IsVisible = false;
            point_stack.IsVisible = false;
            stack_btn.IsVisible = false;
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            // Leaves without saving, so added or removed points are lost.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// 关闭列表弹窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the mask closes the selection and delete popups and the delete buttons.
            conditionStack.IsVisible = false;
            point_stack.IsVisible = false;
            stack_btn.IsVisible = false;
        }

        #endregion
    }
}
