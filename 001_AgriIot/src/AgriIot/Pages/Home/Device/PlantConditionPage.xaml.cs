/*
 * Builds the page in code: a title bar, a device switch row bound to Name, UpdateTime,
 * BooleanValue and Switching1, a pest summary, and a three-column point list whose item templates
 * a selector picks.
 */
using IOTPlatform.Pages.Home;
using IOTPlatform.View;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantConditionPage : ContentPage
    {
        private Label lblTitle;
        private StackLayout Stack_Layout;
        private Grid grid_switch;
        private Grid pestimg_grid;
        private Label lbl_kind;
        private Label lbl_total;
        private CollectionView CvwPoints;

        public PlantConditionPage()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Shows the shell navigation bar again before the default back handling runs.
            Shell.SetNavBarIsVisible(this, true);
            return base.OnBackButtonPressed();
        }

        private void InitializeComponent()
        {
            var lightGray = Color.FromHex("#F9F9F9");
            var green = Color.FromHex("#23AC38");
            var transparent = Color.FromHex("#00000000");

            // Resources
            var resources = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            resources.Add(labelStyle);

            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = transparent });
            resources.Add(imageStyle);

            var normalLoader = new NormalTemplateLoader { root = this };
            var normalTemplate = new DataTemplate(normalLoader.LoadDataTemplate);
            normalLoader.parentValues = new object[] { normalTemplate, resources, this };
            resources.Add("nomalTemplate", normalTemplate);

            var boolLampLoader = new BoolLampTemplateLoader { root = this };
            var boolLampTemplate = new DataTemplate(boolLampLoader.LoadDataTemplate);
            boolLampLoader.parentValues = new object[] { boolLampTemplate, resources, this };
            resources.Add("boollampTemplate", boolLampTemplate);

            var nonUnitLoader = new NonUnitTemplateLoader { root = this };
            var nonUnitTemplate = new DataTemplate(nonUnitLoader.LoadDataTemplate);
            nonUnitLoader.parentValues = new object[] { nonUnitTemplate, resources, this };
            resources.Add("nonUnitTemplate", nonUnitTemplate);

            var templateSelector = new PlantConditionDataTemplateSelector
            {
                BoolLampTemplate = boolLampTemplate,
                NormalTemplate = normalTemplate,
                NonUnitTemplate = nonUnitTemplate
            };
            resources.Add("kilampDataTemplateSelector", templateSelector);

            Resources = resources;

            // Title bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var backLayout = new StackLayout();
            Grid.SetRow(backLayout, 0);
            Grid.SetColumn(backLayout, 0);
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backLayout.GestureRecognizers.Add(backTap);
            backLayout.Children.Add(new Image
            {
                Source = "back_white.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backLayout);

            lblTitle = new Label
            {
                Text = "虫情测报",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(lblTitle, 0);
            Grid.SetColumn(lblTitle, 1);
            titleGrid.Children.Add(lblTitle);

            var moreLayout = new StackLayout();
            Grid.SetRow(moreLayout, 0);
            Grid.SetColumn(moreLayout, 2);
            var moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            moreTap.Tapped += IbtnMore_Click;
            moreLayout.GestureRecognizers.Add(moreTap);
            moreLayout.Children.Add(new Image
            {
                Source = "more.png",
                Scale = 0.7,
                BackgroundColor = transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(moreLayout);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Content
            Stack_Layout = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };

            // Device switch row
            grid_switch = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = lightGray,
                Margin = new Thickness(10),
                RowSpacing = 0,
                HeightRequest = 50
            };
            grid_switch.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_switch.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
            grid_switch.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_switch.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
            var switchRowTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            switchRowTap.Tapped += First_Switch_TapGestureRecognizer_Tapped;
            grid_switch.GestureRecognizers.Add(switchRowTap);

            var nameLabel = new Label
            {
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid_switch.Children.Add(nameLabel);

            var updateTimeLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(updateTimeLabel, 1);
            updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
            grid_switch.Children.Add(updateTimeLabel);

            var switchLayout = new StackLayout
            {
                BackgroundColor = transparent,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetColumn(switchLayout, 2);
            var switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            switchTap.Tapped += Switch_Tapped;
            switchLayout.GestureRecognizers.Add(switchTap);

            var deviceSwitch = new Switch
            {
                Scale = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? 1.3
                    : Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 1.1
                    : 1.0,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = green
            };
            deviceSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
            switchLayout.Children.Add(deviceSwitch);

            var switchingIndicator = new ActivityIndicator
            {
                Scale = 0.8,
                BackgroundColor = transparent,
                Color = green
            };
            switchingIndicator.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
            switchingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
            switchLayout.Children.Add(switchingIndicator);
            grid_switch.Children.Add(switchLayout);

            var arrowImage = new Image
            {
                Source = "arrow_right.png",
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Scale = 1.2
            };
            Grid.SetColumn(arrowImage, 3);
            grid_switch.Children.Add(arrowImage);

            Stack_Layout.Children.Add(grid_switch);

            // Pest information
            pestimg_grid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                ColumnSpacing = 10,
                BackgroundColor = Color.White,
                RowSpacing = 0,
                Margin = new Thickness(10, 0, 10, 10),
                HeightRequest = 140
            };
            pestimg_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pestimg_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var infoGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = lightGray,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(infoGrid, 1);
            for (int row = 0; row < 4; row++)
            {
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            }
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var kindCaption = new Label { Text = "虫情种类：", FontSize = 13 };
            Grid.SetRow(kindCaption, 0);
            Grid.SetColumn(kindCaption, 0);
            infoGrid.Children.Add(kindCaption);

            lbl_kind = new Label { Text = "功能未开启", FontSize = 13, HorizontalTextAlignment = TextAlignment.Start };
            Grid.SetRow(lbl_kind, 0);
            Grid.SetColumn(lbl_kind, 1);
            infoGrid.Children.Add(lbl_kind);

            var totalCaption = new Label { Text = "虫情数量：", FontSize = 13 };
            Grid.SetRow(totalCaption, 1);
            Grid.SetColumn(totalCaption, 0);
            infoGrid.Children.Add(totalCaption);

            lbl_total = new Label { Text = "功能未开启", FontSize = 13, HorizontalTextAlignment = TextAlignment.Start };
            Grid.SetRow(lbl_total, 1);
            Grid.SetColumn(lbl_total, 1);
            infoGrid.Children.Add(lbl_total);

            var timeCaption = new Label { Text = "更新时间：", FontSize = 13 };
            Grid.SetRow(timeCaption, 2);
            Grid.SetColumn(timeCaption, 0);
            infoGrid.Children.Add(timeCaption);

            var dataTimeLabel = new Label { FontSize = 13, HorizontalTextAlignment = TextAlignment.Start };
            Grid.SetRow(dataTimeLabel, 2);
            Grid.SetColumn(dataTimeLabel, 1);
            dataTimeLabel.SetBinding(Label.TextProperty, "DataTime");
            infoGrid.Children.Add(dataTimeLabel);

            var viewMoreLayout = new StackLayout { BackgroundColor = Color.Green };
            Grid.SetRow(viewMoreLayout, 3);
            Grid.SetColumn(viewMoreLayout, 1);
            var viewMoreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            viewMoreTap.Tapped += More_TapGestureRecognizer_Tapped;
            viewMoreLayout.GestureRecognizers.Add(viewMoreTap);
            viewMoreLayout.Children.Add(new Label
            {
                Text = "查看更多>",
                TextColor = Color.White,
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            infoGrid.Children.Add(viewMoreLayout);

            pestimg_grid.Children.Add(infoGrid);
            Stack_Layout.Children.Add(pestimg_grid);

            // Data points
            CvwPoints = new CollectionView
            {
                Margin = new Thickness(10),
                BackgroundColor = lightGray,
                ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical),
                ItemTemplate = templateSelector,
                HeightRequest = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ? 500
                    : Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? 550
                    : -1
            };
            Stack_Layout.Children.Add(CvwPoints);

            // Named elements
            INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            void RegisterName(string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }
            RegisterName("lblTitle", lblTitle);
            RegisterName("Stack_Layout", Stack_Layout);
            RegisterName("grid_switch", grid_switch);
            RegisterName("pestimg_grid", pestimg_grid);
            RegisterName("lbl_kind", lbl_kind);
            RegisterName("lbl_total", lbl_total);
            RegisterName("CvwPoints", CvwPoints);

            Content = new ScrollView { Content = Stack_Layout };
        }
    }
}
