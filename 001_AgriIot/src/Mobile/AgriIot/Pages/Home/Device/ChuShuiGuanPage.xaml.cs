/*
 * Builds a device control page in code with a title bar, web view, three-column item grid, bound
 * switch rows and a hidden input dialog.
 */
using AgriIot.Common;
using AgriIot.Models;
using AgriIot.Views;
using Plugin.Badge.Abstractions;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChuShuiGuanPage : ContentPage
    {
        public ChuShuiGuanPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The switches are disabled, so taps on their enclosing grids raise Switch_Toggled
        /// instead.
        /// </summary>
        private void InitializeComponent()
        {
            var accentColor = Color.FromHex("#23AC38");
            var switchOnColor = Color.FromHex("#32AC38");
            var switchThumbColor = Color.FromHex("#B0C4DE");
            var lightGray = Color.FromHex("#F5F5F5");
            var separatorColor = Color.FromHex("#EAEBEB");
            var buttonColor = Color.FromHex("#3897F0");
            var clear = new Color(0, 0, 0, 0);

            // Page resources
            var resources = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            resources.Add(labelStyle);

            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = clear });
            resources.Add(imageStyle);

            var nomalLoader = new NormalTemplateLoader { root = this };
            var nomalTemplate = new DataTemplate(nomalLoader.LoadDataTemplate);
            nomalLoader.parentValues = new object[] { nomalTemplate, resources, this };
            resources.Add("nomalTemplate", nomalTemplate);

            var boolLampLoader = new BoolLampImageTemplateLoader { root = this };
            var boolLampImageTemplate = new DataTemplate(boolLampLoader.LoadDataTemplate);
            boolLampLoader.parentValues = new object[] { boolLampImageTemplate, resources, this };
            resources.Add("boollampImageTemplate", boolLampImageTemplate);

            var templateSelector = new ChuShuiGuanDataTemplateSelector
            {
                NormalTemplate = nomalTemplate,
                BoolLampImageTemplate = boolLampImageTemplate
            };
            resources.Add("chushuiguanDataTemplateSelector", templateSelector);

            Resources = resources;

            // Title bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            var backStack = new StackLayout();
            Grid.SetRow(backStack, 0);
            Grid.SetColumn(backStack, 0);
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
            titleGrid.Children.Add(backStack);

            lblTitle = new Label
            {
                Text = "智能储水罐",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(lblTitle, 0);
            Grid.SetColumn(lblTitle, 1);
            titleGrid.Children.Add(lblTitle);

            var moreStack = new StackLayout();
            Grid.SetRow(moreStack, 0);
            Grid.SetColumn(moreStack, 2);
            var moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            moreTap.Tapped += IbtnMore_Click;
            moreStack.GestureRecognizers.Add(moreTap);
            moreStack.Children.Add(new Image
            {
                Source = "more.png",
                Scale = 0.7,
                BackgroundColor = clear,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(moreStack);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Main content
            var rootLayout = new AbsoluteLayout();

            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            cus_wkview = new CustomWKWebView { HeightRequest = 200 };
            mainStack.Children.Add(cus_wkview);

            var scrollView = new ScrollView();

            Stack_Layout = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };

            var collectionView = new CollectionView
            {
                ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical),
                Margin = new Thickness(8),
                HeightRequest = 300,
                BackgroundColor = lightGray,
                ItemTemplate = templateSelector
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "NormalModel");
            Stack_Layout.Children.Add(collectionView);

            var controlStack = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };

            // Automatic mode row
            grid_auto = new Grid
            {
                ColumnSpacing = 0,
                HeightRequest = 40,
                Margin = new Thickness(5, 0, 10, 0),
                Padding = new Thickness(6, 0, 0, 0)
            };
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            var autoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            autoTap.Tapped += Switch_Toggled;
            grid_auto.GestureRecognizers.Add(autoTap);

            var autoNameLabel = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(autoNameLabel, 0);
            autoNameLabel.SetBinding(Label.TextProperty, "AutoHandleControl.Name");
            grid_auto.Children.Add(autoNameLabel);

            var autoLampLabel = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(autoLampLabel, 1);
            autoLampLabel.SetBinding(Label.TextProperty, "AutoHandleControl.BoolLamp");
            grid_auto.Children.Add(autoLampLabel);

            var autoIndicator = new ActivityIndicator
            {
                Color = accentColor,
                BackgroundColor = clear,
                Scale = 1.2
            };
            Grid.SetColumn(autoIndicator, 2);
            autoIndicator.SetBinding(VisualElement.IsVisibleProperty, "AutoHandleControl.Switching1");
            autoIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "AutoHandleControl.Switching1");
            grid_auto.Children.Add(autoIndicator);

            var autoSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? 1.5 : 1.1,
                OnColor = switchOnColor,
                ThumbColor = switchThumbColor
            };
            Grid.SetColumn(autoSwitch, 2);
            autoSwitch.SetBinding(Switch.IsToggledProperty, "AutoHandleControl.BooleanValue");
            grid_auto.Children.Add(autoSwitch);

            controlStack.Children.Add(grid_auto);

            // Valve and pump switches
            stack_control = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 8, 5, 5)
            };

            var switchBackground = new StackLayout { BackgroundColor = lightGray };

            var switchGrid = new Grid { ColumnSpacing = 3, RowSpacing = 0 };
            switchGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });
            switchGrid.RowDefinitions.Add(new RowDefinition { Height = 80 });
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
            switchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            StackLayout CreateSeparator(int row, int column)
            {
                var separator = new StackLayout
                {
                    Margin = new Thickness(0, 15, 0, 15),
                    BackgroundColor = separatorColor
                };
                Grid.SetRow(separator, row);
                Grid.SetColumn(separator, column);
                return separator;
            }

            Grid CreateSwitchCell(string modelPath, int row, int column)
            {
                var cell = new Grid
                {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    Margin = new Thickness(0, 10, 0, 0),
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(cell, row);
                Grid.SetColumn(cell, column);
                cell.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                cell.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.3, GridUnitType.Star) });
                cell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                cell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += Switch_Toggled;
                cell.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    FontSize = 15,
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, modelPath + ".Name");
                cell.Children.Add(nameLabel);

                var indicator = new ActivityIndicator
                {
                    Color = accentColor,
                    BackgroundColor = clear
                };
                Grid.SetRow(indicator, 1);
                Grid.SetColumn(indicator, 0);
                indicator.SetBinding(VisualElement.IsVisibleProperty, modelPath + ".Switching1");
                indicator.SetBinding(ActivityIndicator.IsRunningProperty, modelPath + ".Switching1");
                cell.Children.Add(indicator);

                var valveSwitch = new Switch
                {
                    HorizontalOptions = LayoutOptions.End,
                    IsEnabled = false,
                    Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? 1.3 : 1.1,
                    OnColor = switchOnColor,
                    ThumbColor = switchThumbColor
                };
                Grid.SetRow(valveSwitch, 1);
                Grid.SetColumn(valveSwitch, 0);
                valveSwitch.SetBinding(Switch.IsToggledProperty, modelPath + ".BooleanValue");
                cell.Children.Add(valveSwitch);

                return cell;
            }

            switchGrid.Children.Add(CreateSeparator(0, 1));
            switchGrid.Children.Add(CreateSeparator(0, 3));

            sw_bushuifa = CreateSwitchCell("BuShuiFaControlModel", 0, 0);
            switchGrid.Children.Add(sw_bushuifa);

            sw_paiwufa = CreateSwitchCell("PaiWuFaControlModel", 0, 2);
            switchGrid.Children.Add(sw_paiwufa);

            sw_fangshuifa = CreateSwitchCell("FangShuiFaControlModel", 0, 4);
            switchGrid.Children.Add(sw_fangshuifa);

            switchGrid.Children.Add(CreateSeparator(1, 1));
            switchGrid.Children.Add(CreateSeparator(1, 3));

            sw_zengyabeng = CreateSwitchCell("ZengyaBengControlModel", 1, 0);
            switchGrid.Children.Add(sw_zengyabeng);

            sw_panglufa = CreateSwitchCell("PangluFaControlModel", 1, 2);
            switchGrid.Children.Add(sw_panglufa);

            switchBackground.Children.Add(switchGrid);
            stack_control.Children.Add(switchBackground);
            controlStack.Children.Add(stack_control);
            Stack_Layout.Children.Add(controlStack);
            scrollView.Content = Stack_Layout;
            mainStack.Children.Add(scrollView);
            rootLayout.Children.Add(mainStack);

            // Dimmed background of the input dialog
            bgStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#AA000000")
            };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = 2
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.2));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // Input dialog
            pop_view = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(pop_view, new Rectangle(0.5, 0.3, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(pop_view, AbsoluteLayoutFlags.All);

            var popGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popGrid.RowDefinitions.Add(new RowDefinition { Height = 48 });

            var promptLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 8),
                Text = "请输入数据",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(promptLabel, 0);
            popGrid.Children.Add(promptLabel);

            Entry_Number = new CustomEntry
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                PlaceholderColor = Color.FromHex("#BABABA"),
                FontSize = 16
            };
            Grid.SetRow(Entry_Number, 1);
            popGrid.Children.Add(Entry_Number);

            var buttonStack = new StackLayout
            {
                Margin = new Thickness(10, 10, 10, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(buttonStack, 2);

            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = buttonColor,
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Button_Clicked;
            buttonStack.Children.Add(Entry_Confirm);

            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = buttonColor,
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Button_Clicked;
            buttonStack.Children.Add(Entry_Cancel);

            popGrid.Children.Add(buttonStack);
            pop_view.Children.Add(popGrid);
            rootLayout.Children.Add(pop_view);

            Content = rootLayout;
        }
    }
}
