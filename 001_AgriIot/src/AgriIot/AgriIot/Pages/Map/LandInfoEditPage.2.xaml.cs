/*
 * Builds the plot-editing page entirely in code. The page has a title bar with back and save
 * buttons, a grid of entries bound by property path to the page's binding context, and a point
 * list bound to "Points". Hidden overlay panels for state and point selection sit over the main
 * content in an AbsoluteLayout. Save reads the entries, requires and parses both humidity values,
 * then broadcasts a ConfirmLandEvent. Adding a point and deleting the plot are also only sent as
 * Messenger messages. Confirm, cancel and a background tap all hide the bgStack and groupView
 * overlay pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AgriIot.EventArg;
using AgriIot.Models;
using AgriIot.Services;
using AgriIot.Utils;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandInfoEditPage : ContentPage
    {
        /// <summary>
        /// Entries bound through CreateFieldEntry; BtnSave_Click reads their Text directly rather
        /// than the bound model.
        /// </summary>
        private Entry entry_name;
        private Entry entry_crop;
        private Entry entry_type;
        private Entry entry_water;
        private Entry entry_area;
        private Entry entry_dowmdamp;
        private Entry entry_updamp;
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

        public LandInfoEditPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The info grid uses row pairs: each even row holds a field and the following 1-unit row
        /// holds a separator. Six pairs give 12 rows, so the humidity row lands at 10 and its
        /// separator at 11.
        /// </summary>
        private void InitializeComponent()
        {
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

            var titleLabel = new Label
            {
                Text = "地块详情",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleGrid.Children.Add(titleLabel, 1, 0);

            var saveButton = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromHex("#23AC38"),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            saveButton.Clicked += BtnSave_Click;
            titleGrid.Children.Add(saveButton, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new AbsoluteLayout();

            // 地块信息
            var mainStack = new StackLayout { Spacing = 0, BackgroundColor = Color.FromHex("#EDEDED") };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var infoGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 260,
                BackgroundColor = Color.White,
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            for (var row = 0; row < 6; row++)
            {
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            }
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            entry_name = CreateFieldEntry("Name");
            AddField(infoGrid, 0, "地块名称", entry_name);
            entry_crop = CreateFieldEntry("Crop");
            AddField(infoGrid, 2, "种植作物", entry_crop);
            entry_type = CreateFieldEntry("SoilType");
            AddField(infoGrid, 4, "土壤类型", entry_type);
            entry_water = CreateFieldEntry("WaterType");
            AddField(infoGrid, 6, "灌溉类型", entry_water);
            entry_area = CreateFieldEntry("Area");
            AddField(infoGrid, 8, "面积(亩)", entry_area);

            var humidityGrid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            humidityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            humidityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            humidityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            humidityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            humidityGrid.Children.Add(CreateFieldLabel("凋萎系数(%)"), 0, 0);
            entry_dowmdamp = CreateFieldEntry("LowHumi");
            entry_dowmdamp.WidthRequest = 50;
            humidityGrid.Children.Add(entry_dowmdamp, 1, 0);
            humidityGrid.Children.Add(CreateFieldLabel("田间持水量(%)"), 2, 0);
            entry_updamp = CreateFieldEntry("HighHumi");
            humidityGrid.Children.Add(entry_updamp, 3, 0);
            infoGrid.Children.Add(humidityGrid, 0, 2, 10, 11);
            infoGrid.Children.Add(CreateSeparator(), 0, 2, 11, 12);
            mainStack.Children.Add(infoGrid);

            // 测点列表标题
            var pointHeaderGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0),
                BackgroundColor = Color.White
            };
            pointHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            pointHeaderGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            pointHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

            pointHeaderGrid.Children.Add(new Label
            {
                Text = "测点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 0);

            var addPointButton = new ImageButton
            {
                Padding = new Thickness(3),
                Source = "add_green.png",
                Scale = Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS ? 0.9 : 1d,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            addPointButton.Clicked += AddPoint_Click;
            pointHeaderGrid.Children.Add(addPointButton, 2, 0);

            pointHeaderGrid.Children.Add(new Label
            {
                Text = "设备",
                VerticalOptions = LayoutOptions.Center
            }, 0, 1);
            pointHeaderGrid.Children.Add(new Label
            {
                Text = "控制点",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);
            pointHeaderGrid.Children.Add(new Label
            {
                Text = "操作",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);
            mainStack.Children.Add(pointHeaderGrid);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#EAEBEB"),
                Margin = new Thickness(10, 0, 0, 0)
            });

            lvwPoint = new ListView
            {
                RowHeight = 60,
                SelectionMode = ListViewSelectionMode.Single,
                HeightRequest = 150,
                BackgroundColor = Color.White
            };
            lvwPoint.SetBinding(ListView.ItemsSourceProperty, "Points");
            var pointTemplateLoader = new PointItemTemplate { root = this };
            lvwPoint.ItemTemplate = new DataTemplate(pointTemplateLoader.LoadDataTemplate);
            pointTemplateLoader.parentValues = new object[] { lvwPoint.ItemTemplate, lvwPoint, mainStack, rootLayout, this };
            mainStack.Children.Add(lvwPoint);

            // 删除地块
            var deleteStack = new StackLayout
            {
                HeightRequest = 50,
                Margin = new Thickness(0, 5, 0, 0),
                BackgroundColor = Color.White
            };
            var deleteLabel = new Label
            {
                Text = "删除地块",
                FontSize = 15,
                TextColor = Color.Red,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteTap.Tapped += Delete_Land_Tapped;
            deleteLabel.GestureRecognizers.Add(deleteTap);
            deleteStack.Children.Add(deleteLabel);
            mainStack.Children.Add(deleteStack);
            rootLayout.Children.Add(mainStack);

            // 遮罩层
            bgStack = new StackLayout { IsVisible = false, BackgroundColor = Color.FromHex("#AA000000") };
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
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.7));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // 状态选择
            conditionStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(conditionStack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(conditionStack, AbsoluteLayoutFlags.All);

            var conditionContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            var conditionHeader = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            var conditionTitleGrid = new Grid { Padding = new Thickness(4) };
            conditionTitleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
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
                BackgroundColor = Color.FromHex("#EAEBEB")
            });
            conditionContent.Children.Add(conditionHeader);

            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50
            };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;
            var conditionTemplateLoader = new ConditionItemTemplate { root = this };
            condition_listview.ItemTemplate = new DataTemplate(conditionTemplateLoader.LoadDataTemplate);
            conditionTemplateLoader.parentValues = new object[] { condition_listview.ItemTemplate, condition_listview, conditionContent, conditionStack, rootLayout, this };
            conditionContent.Children.Add(condition_listview);
            conditionStack.Children.Add(conditionContent);
            rootLayout.Children.Add(conditionStack);

            // 测点选择
            point_stack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(point_stack, new Rectangle(0.5, 0.5, 0.7, 0.7));
            AbsoluteLayout.SetLayoutFlags(point_stack, AbsoluteLayoutFlags.All);

            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None
            };
            var morePointTemplateLoader = new MorePointItemTemplate { root = this };
            more_point_listview.ItemTemplate = new DataTemplate(morePointTemplateLoader.LoadDataTemplate);
            morePointTemplateLoader.parentValues = new object[] { more_point_listview.ItemTemplate, more_point_listview, point_stack, rootLayout, this };
            point_stack.Children.Add(more_point_listview);

            stack_btn = new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                IsVisible = false
            };
            var buttonGrid = new Grid { Padding = new Thickness(2) };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = Color.FromHex("#3897F0"),
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Entry_Confirm_Clicked;
            buttonGrid.Children.Add(Entry_Confirm, 0, 0);

            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = Color.FromHex("#3897F0"),
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Entry_Cancel_Clicked;
            buttonGrid.Children.Add(Entry_Cancel, 1, 0);

            stack_btn.Children.Add(buttonGrid);
            point_stack.Children.Add(stack_btn);
            rootLayout.Children.Add(point_stack);

            Content = rootLayout;
        }

        /// <summary>
        /// Puts the label in column 0 and the entry in column 1, with a separator spanning both
        /// columns in the next row. For example, row 4 puts its separator in row 5, so callers must
        /// pass even rows.
        /// </summary>
        private static void AddField(Grid grid, int row, string title, Entry entry)
        {
            grid.Children.Add(CreateFieldLabel(title), 0, row);
            grid.Children.Add(entry, 1, row);
            grid.Children.Add(CreateSeparator(), 0, 2, row + 1, row + 2);
        }

        private static Label CreateFieldLabel(string text)
        {
            return new Label
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        /// <summary>
        /// The path resolves against the page's BindingContext, and Entry.Text binds two-way by
        /// default.
        /// </summary>
        private static Entry CreateFieldEntry(string path)
        {
            var entry = new Entry
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            entry.SetBinding(Entry.TextProperty, path);
            return entry;
        }

        /// <summary>
        /// Has no height of its own; it takes the 1-unit grid row it is placed in.
        /// </summary>
        private static StackLayout CreateSeparator()
        {
            return new StackLayout { BackgroundColor = Color.FromHex("#EAEBEB") };
        }

        /// <summary>
        /// Pops a modal page if any are on the modal stack, otherwise pops the navigation stack;
        /// the returned task is not awaited.
        /// </summary>
        private void IbtnBack_Click(object sender, System.EventArgs e)
        {
            if (Navigation.ModalStack.Count > 0)
            {
                Navigation.PopModalAsync();
            }
            else
            {
                Navigation.PopAsync();
            }

        }

        private void AddPoint_Click(object sender, System.EventArgs e)
        {
            // 添加地块测点
            var points = (IList<Point>)lvwPoint.ItemsSource;
            // Uses >= against the limit: with a limit of 5, a list of 5 is refused and a list of 4
            // still sends the event.
            if (points.Count >= FeatureApi.GetMaxPointNumber())
            {
                IEasyloggerClient.GetInstance().Debug($"AddPoint_Click 最多只能添加{FeatureApi.GetMaxPointNumber()}个测点");
                DisplayAlert(null, $"最多只能添加{FeatureApi.GetMaxPointNumber()}个测点", "OK");
                return;
            }
            // No point is added here; only the event is broadcast.
            Messenger.Default.Send<AddPointEvent>(new AddPointEvent());

        }
        private void BtnSave_Click(object sender, System.EventArgs e)
        {
            IEasyloggerClient.GetInstance().Debug("BtnSave_Click");
            var data = new LandInfo();
            data.Name = entry_name.Text;
            data.Crop = entry_crop.Text;
            data.Area = entry_area.Text;
            data.WaterType = entry_water.Text;
            data.SoilType = entry_type.Text;
            // The other fields are copied unchecked. The high value is validated before the low
            // one, and the first failure shows an alert and returns without sending.
            if (string.IsNullOrEmpty(entry_updamp.Text))
            {
                IEasyloggerClient.GetInstance().Error($"高湿地数据为空 HighHumi.Text = {entry_updamp.Text}");
                DisplayAlert("", "高湿数不能为空", "好的");
                return;
            }
            try
            {
                data.HighHumi = Convert.ToDouble(entry_updamp.Text);
            }
            catch (Exception ex)
            {
                IEasyloggerClient.GetInstance().Error($"高湿地数据转换失败 {entry_updamp.Text}");
                DisplayAlert("", "输入的数据格式不正确", "好的");
                return;
         
            }
            if (string.IsNullOrEmpty(entry_dowmdamp.Text))
            {
                IEasyloggerClient.GetInstance().Error($"低湿地数据为空 LowHumi.Text = {entry_dowmdamp.Text}");
                DisplayAlert("", "低湿数不能为空", "好的");
                return;
            }
            try
            {
                data.LowHumi = Convert.ToDouble(entry_dowmdamp.Text);
            }
            catch (Exception ex)
            {
                IEasyloggerClient.GetInstance().Error($"低湿地数据转换失败 {entry_dowmdamp.Text}");
                DisplayAlert("", "输入的数据格式不正确", "好的");
                return;

            }

            IEasyloggerClient.GetInstance().Debug($"地块信息不能为空 data={data}");
            Messenger.Default.Send<ConfirmLandEvent>(new ConfirmLandEvent(data));
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Writes the plot-name entry text onto the selected point, then closes the overlay
            // pair.
            IEasyloggerClient.GetInstance().Debug($"已选中的测点选项{entry_name.Text}");

            ((Point)lvwPoint.SelectedItem).Name = entry_name.Text;
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var states = (IList<PointState>)condition_listview.ItemsSource;
            foreach (var item in states)
            {
                // Flags every state whose Status equals the chosen one and clears the rest, so a
                // single choice shows as selected.
                item.IsSelected = item.Status == ((PointState)e.SelectedItem).Status;
            }
        }

        private void Delete_Land_Tapped(object sender, EventArgs e)
        {
            // Sent at once; this page asks for no confirmation.
            Messenger.Default.Send(new DeleteLandMessage());

        }
    }
}
