/*
 * Builds the trigger page in code: a scrolling form for name, condition, device, trigger values
 * and alarm level, all inside one AbsoluteLayout. Above the form sit a dimmed backdrop and
 * centered device, point and condition pickers. All of these overlays and both value entries start
 * hidden, and Save starts disabled.
 */
using AgriIot.Class;
using AgriIot.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDRANOROTriggerPage : ContentPage
    {
        private Button btnSave;
        private Entry lbl_entryName;
        private StackLayout stack_condition;
        private Label lbl_condition;
        private CustomEntry device_entry_ld1;
        private CustomEntry entry_a;
        private CustomEntry entry_b;
        private CustomEntry alarm_entry_level;
        private StackLayout bgStack;
        /// <summary>
        /// A white rounded card at 0.8 by 0.7 of the page, slightly larger than the 0.7 by 0.7
        /// pickers it sits behind.
        /// </summary>
        private BoxView groupView;
        private StackLayout groupStack;
        private ListView dev_listview;
        private StackLayout pointStack;
        private ListView more_point_listview;
        private StackLayout stack_btn;
        private Button Entry_Confirm;
        private Button Entry_Cancel;
        private StackLayout conditionStack;
        private ListView condition_listview;

        public AddDRANOROTriggerPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var lineColor = Color.FromHex("#EAEBEB");
            var buttonColor = Color.FromHex("#3897F0");

            Label CreateRowLabel(string text) => new Label
            {
                Text = text,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };

            CustomEntry CreateEntry(string placeholder, TextAlignment alignment) => new CustomEntry
            {
                Placeholder = placeholder,
                HorizontalTextAlignment = alignment,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };

            StackLayout CreateSeparator() => new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                Margin = new Thickness(10, 0, 0, 0)
            };

            Grid CreateFormGrid(params GridLength[] widths)
            {
                var grid = new Grid
                {
                    HeightRequest = 50,
                    ColumnSpacing = 2,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                foreach (var width in widths)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
                return grid;
            }

            StackLayout CreatePopupHeader()
            {
                var headerGrid = new Grid { Padding = new Thickness(4) };
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = 32 });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
                headerGrid.Children.Add(new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Text = "请选择",
                    HeightRequest = 30,
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                }, 1, 0);

                var header = new StackLayout
                {
                    HeightRequest = 40,
                    Margin = new Thickness(5, 5, 5, 0)
                };
                header.Children.Add(headerGrid);
                header.Children.Add(new StackLayout
                {
                    Margin = new Thickness(5, 0, 5, 0),
                    HeightRequest = 1,
                    BackgroundColor = lineColor
                });
                return header;
            }

            void PlaceFull(View view)
            {
                AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            }

            void PlacePopup(View view, double width, double height)
            {
                AbsoluteLayout.SetLayoutBounds(view, new Rectangle(0.5, 0.5, width, height));
                AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            }

            // Title bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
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
                Text = "添加水肥机触发器",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            btnSave = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromHex("#32AC38"),
                BackgroundColor = Color.White,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Form
            var formStack = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0
            };
            PlaceFull(formStack);

            var nameStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            nameStack.Children.Add(CreateRowLabel("名称"));
            lbl_entryName = new Entry
            {
                FontSize = 14,
                Placeholder = "输入名称",
                WidthRequest = 220,
                PlaceholderColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End
            };
            nameStack.Children.Add(lbl_entryName);
            formStack.Children.Add(nameStack);

            formStack.Children.Add(new StackLayout
            {
                HeightRequest = 8,
                Padding = new Thickness(-8, 0, 0, 0),
                BackgroundColor = lineColor
            });

            stack_condition = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 50
            };
            var conditionTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            conditionTap.Tapped += CondtionTapGestureRecognizer_Tapped;
            stack_condition.GestureRecognizers.Add(conditionTap);
            stack_condition.Children.Add(CreateRowLabel("触发条件"));
            lbl_condition = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            stack_condition.Children.Add(lbl_condition);
            formStack.Children.Add(stack_condition);

            formStack.Children.Add(CreateSeparator());

            var deviceGrid = CreateFormGrid(GridLength.Star, 220);
            deviceGrid.Children.Add(CreateRowLabel("触发设备"), 0, 0);
            device_entry_ld1 = CreateEntry("选择设备", TextAlignment.End);
            device_entry_ld1.Focused += Device_Focused;
            deviceGrid.Children.Add(device_entry_ld1, 1, 0);
            formStack.Children.Add(deviceGrid);

            formStack.Children.Add(CreateSeparator());

            var valueGrid = CreateFormGrid(GridLength.Star, 80, 80);
            valueGrid.Children.Add(CreateRowLabel("触发值"), 0, 0);
            entry_a = CreateEntry("A", TextAlignment.Center);
            entry_a.IsVisible = false;
            valueGrid.Children.Add(entry_a, 1, 0);
            entry_b = CreateEntry("B", TextAlignment.Center);
            entry_b.IsVisible = false;
            valueGrid.Children.Add(entry_b, 2, 0);
            formStack.Children.Add(valueGrid);

            formStack.Children.Add(CreateSeparator());

            var levelGrid = CreateFormGrid(GridLength.Star, 220);
            levelGrid.Children.Add(CreateRowLabel("报警级别"), 0, 0);
            alarm_entry_level = CreateEntry("选择级别", TextAlignment.End);
            alarm_entry_level.Focused += Level_Focused;
            levelGrid.Children.Add(alarm_entry_level, 1, 0);
            formStack.Children.Add(levelGrid);

            var scrollView = new ScrollView
            {
                BackgroundColor = lineColor,
                Content = formStack
            };
            PlaceFull(scrollView);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(scrollView);

            // Dimmed background behind the pop-ups
            bgStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#AA000000"),
                IsVisible = false
            };
            PlaceFull(bgStack);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = 10
            };
            PlacePopup(groupView, 0.8, 0.7);
            rootLayout.Children.Add(groupView);

            // Device picker
            groupStack = new StackLayout { IsVisible = false };
            PlacePopup(groupStack, 0.7, 0.7);
            var deviceContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            deviceContent.Children.Add(CreatePopupHeader());
            dev_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 60,
                ItemTemplate = new DataTemplate(new DeviceItemTemplate { root = this }.LoadDataTemplate)
            };
            dev_listview.ItemSelected += ListView_ItemSelected;
            deviceContent.Children.Add(dev_listview);
            groupStack.Children.Add(deviceContent);
            rootLayout.Children.Add(groupStack);

            // Point picker
            pointStack = new StackLayout { IsVisible = false };
            PlacePopup(pointStack, 0.7, 0.7);
            var pointContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = new DataTemplate(new PointItemTemplate { root = this }.LoadDataTemplate)
            };
            pointContent.Children.Add(more_point_listview);

            stack_btn = new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                IsVisible = false
            };
            var buttonGrid = new Grid { Padding = new Thickness(2) };
            buttonGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            buttonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = buttonColor,
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Entry_Confirm_Clicked;
            buttonGrid.Children.Add(Entry_Confirm, 0, 0);
            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = buttonColor,
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Entry_Cancel_Clicked;
            buttonGrid.Children.Add(Entry_Cancel, 1, 0);
            stack_btn.Children.Add(buttonGrid);
            pointContent.Children.Add(stack_btn);
            pointStack.Children.Add(pointContent);
            rootLayout.Children.Add(pointStack);

            // Condition picker
            conditionStack = new StackLayout { IsVisible = false };
            PlacePopup(conditionStack, 0.7, 0.7);
            var conditionContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            conditionContent.Children.Add(CreatePopupHeader());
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

            Content = rootLayout;
        }
    }
}
