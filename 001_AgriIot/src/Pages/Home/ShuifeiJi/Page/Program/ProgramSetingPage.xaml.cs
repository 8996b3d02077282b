/*
 * Builds the program management page in code: a title bar with back and add buttons, a two-option
 * segmented control, a busy indicator and a program list whose rows use a template selector. It
 * also adds a hidden overlay with a two-choice panel.
 */
using AgriIot.Serve;
using Plugin.Segmented.Control;
using Plugin.Segmented.Event;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSetingPage : ContentPage,IDataUpdatable
    {
        private SegmentedControl SegmentedControl;
        private ActivityIndicator indicator;
        private ListView lvw_program;
        /// <summary>
        /// Stacked after the list, so it covers it; starts hidden, like groupView and groupGrid.
        /// </summary>
        private StackLayout bgStack;
        private BoxView groupView;
        private Grid groupGrid;

        public ProgramSetingPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var lightGray = Color.FromHex("#EAEBEB");
            var transparent = Color.FromHex("#00000000");

            // 资源
            var resources = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            resources.Add(labelStyle);

            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = transparent });
            resources.Add(imageStyle);

            var commonTemplate = new DataTemplate(LoadCommonTemplate);
            resources.Add("commonTemplate", commonTemplate);
            var commonLinkTemplate = new DataTemplate(LoadCommonLinkTemplate);
            resources.Add("commonLinkTemplate", commonLinkTemplate);
            var roundingTemplate = new DataTemplate(LoadRoundingTemplate);
            resources.Add("roundingTemplate", roundingTemplate);

            var programDataTemplateSelector = new ProgramDataTemplateSelector
            {
                CommonDataTemplate = commonTemplate,
                CommonLinkDataTemplate = commonLinkTemplate,
                RoundingDataTemplate = roundingTemplate
            };
            resources.Add("programDataTemplateSelector", programDataTemplateSelector);

            Resources = resources;

            // 标题栏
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
                Text = "程序管理",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            var addStack = new StackLayout();
            var addTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addTap.Tapped += AddProgram_Tapped;
            addStack.GestureRecognizers.Add(addTap);
            addStack.Children.Add(new Image
            {
                Source = "add.png",
                Scale = 0.9,
                BackgroundColor = transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(addStack, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // 内容
            var absoluteLayout = new AbsoluteLayout();

            var mainStack = new StackLayout { BackgroundColor = lightGray };

            SegmentedControl = new SegmentedControl
            {
                TintColor = Color.FromHex("#40B8EC"),
                TextColor = Color.White,
                SelectedTextColor = Color.White,
                BorderColor = transparent,
                BackgroundColor = Color.FromHex("#B8B8B8"),
                BorderWidth = 0,
                FontSize = 16,
                Margin = new Thickness(3)
            };
            SegmentedControl.OnSegmentSelected += SegmentedControl_OnSegmentSelected;
            SegmentedControl.Children.Add(new SegmentedControlOption { Text = "普通程序" });
            SegmentedControl.Children.Add(new SegmentedControlOption { Text = "轮灌程序" });
            mainStack.Children.Add(SegmentedControl);

            indicator = new ActivityIndicator
            {
                IsRunning = true,
                BackgroundColor = transparent,
                Color = Color.FromHex("#23AC38")
            };
            mainStack.Children.Add(indicator);

            lvw_program = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = programDataTemplateSelector,
                HasUnevenRows = true,
                BackgroundColor = lightGray,
                SelectionMode = ListViewSelectionMode.Single,
                SeparatorVisibility = SeparatorVisibility.None
            };
            lvw_program.ItemTapped += LvwDevices_ItemTapped;
            mainStack.Children.Add(lvw_program);

            absoluteLayout.Children.Add(mainStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            bgStack = new StackLayout { IsVisible = false };
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            absoluteLayout.Children.Add(bgStack, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            groupView = new BoxView
            {
                BackgroundColor = Color.White,
                IsVisible = false,
                CornerRadius = 10
            };
            absoluteLayout.Children.Add(groupView, new Rectangle(0.5, 0.5, 0.8, 0.3), AbsoluteLayoutFlags.All);

            groupGrid = new Grid
            {
                Padding = new Thickness(20),
                IsVisible = false
            };
            groupGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            groupGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            groupGrid.RowDefinitions.Add(new RowDefinition { Height = 45 });
            groupGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });

            var normalLabel = new Label
            {
                Text = "普通程序",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var normalTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            normalTap.Tapped += Normal_Tapped;
            normalLabel.GestureRecognizers.Add(normalTap);
            groupGrid.Children.Add(normalLabel, 0, 0);

            groupGrid.Children.Add(new StackLayout { BackgroundColor = lightGray }, 0, 1);

            var lunGuanLabel = new Label
            {
                Text = "轮灌程序",
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            var lunGuanTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            lunGuanTap.Tapped += LunGuan_Tapped;
            lunGuanLabel.GestureRecognizers.Add(lunGuanTap);
            groupGrid.Children.Add(lunGuanLabel, 0, 2);

            groupGrid.Children.Add(new StackLayout { BackgroundColor = lightGray }, 0, 3);

            absoluteLayout.Children.Add(groupGrid, new Rectangle(0.5, 0.5, 0.8, 0.3), AbsoluteLayoutFlags.All);

            Content = absoluteLayout;
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            // Returns to the previous page on the navigation stack.
            await Navigation.PopAsync();
        }

        /// <summary>
        /// 添加程序按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void AddProgram_Tapped(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new IrrigatorPopup());
           
        }
    }
}
