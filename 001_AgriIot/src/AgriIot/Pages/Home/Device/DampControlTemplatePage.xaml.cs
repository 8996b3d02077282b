/*
 * Builds the page in code: a title bar with a back tap area, a point list under a loading spinner,
 * and a hidden humidity linkage dialog.
 */
using System;
using AgriIot.Common;
using System.Diagnostics;
using System.Linq;
using AgriIot.Comman;
using AgriIot.Entity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DampControlTemplatePage : ContentPage
    {
        private Label lblTitle;
        private ActivityIndicator indicator;
        private ListView lvwPoints;
        private StackLayout bgStack;
        private BoxView groupView;
        private Grid groupStack;
        private Xamarin.Forms.Switch sw_tog;
        private Entry entry_high;
        private Entry entry_low;

        /// <summary>
        /// Later children of the AbsoluteLayout draw on top, so the hidden bgStack, groupView and
        /// groupStack cover the list once made visible.
        /// </summary>
        private void InitializeComponent()
        {
            Color themeGreen = Color.FromHex("#23AC38");

            // Navigation bar title view
            var titleGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0)
            };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(44) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            var backStack = new StackLayout();
            Grid.SetRow(backStack, 0);
            Grid.SetColumn(backStack, 0);
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backStack.GestureRecognizers.Add(backTap);
            backStack.Children.Add(new Image
            {
                Source = ImageSource.FromFile("back_white.png"),
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backStack);

            lblTitle = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(lblTitle, 0);
            Grid.SetColumn(lblTitle, 1);
            titleGrid.Children.Add(lblTitle);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Page content
            var rootLayout = new AbsoluteLayout();

            var listStack = new StackLayout
            {
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(listStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listStack, AbsoluteLayoutFlags.All);

            indicator = new ActivityIndicator
            {
                IsRunning = true,
                BackgroundColor = Color.Transparent,
                Color = themeGreen
            };
            listStack.Children.Add(indicator);

            lvwPoints = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 110,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvwPoints.ItemSelected += LvwPoints_ItemSelected;
            lvwPoints.ItemTemplate = new DataTemplate(CreatePointCell);
            listStack.Children.Add(lvwPoints);
            rootLayout.Children.Add(listStack);

            bgStack = new StackLayout
            {
                IsVisible = false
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
                CornerRadius = new CornerRadius(10)
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.4));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // Humidity linkage dialog
            groupStack = new Grid
            {
                IsVisible = false,
                RowSpacing = 3,
                ColumnSpacing = 0,
                Padding = new Thickness(20, 10, 20, 0)
            };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.5, 0.8, 0.4));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupStack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var switchLabel = new Label
            {
                Text = "联动开关",
                WidthRequest = 80,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(switchLabel, 0);
            Grid.SetColumn(switchLabel, 0);
            groupStack.Children.Add(switchLabel);

            sw_tog = new Xamarin.Forms.Switch
            {
                IsEnabled = true,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = themeGreen
            };
            sw_tog.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "BooleanValue");
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                sw_tog.Scale = 1.2;
            }
            Grid.SetRow(sw_tog, 0);
            Grid.SetColumn(sw_tog, 1);
            groupStack.Children.Add(sw_tog);

            var highLabel = new Label
            {
                Text = "湿度上限(%)",
                WidthRequest = 80,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(highLabel, 1);
            Grid.SetColumn(highLabel, 0);
            groupStack.Children.Add(highLabel);

            entry_high = new Entry
            {
                Text = "",
                Placeholder = "0~100",
                PlaceholderColor = Color.LightGray,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeGreen,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(entry_high, 1);
            Grid.SetColumn(entry_high, 1);
            groupStack.Children.Add(entry_high);

            var lowLabel = new Label
            {
                Text = "湿度下限(%)",
                WidthRequest = 80,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(lowLabel, 2);
            Grid.SetColumn(lowLabel, 0);
            groupStack.Children.Add(lowLabel);

            entry_low = new Entry
            {
                Text = "",
                Placeholder = "0~100",
                PlaceholderColor = Color.LightGray,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeGreen,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(entry_low, 2);
            Grid.SetColumn(entry_low, 1);
            groupStack.Children.Add(entry_low);

            var separatorStack = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 4)
            };
            Grid.SetRow(separatorStack, 3);
            Grid.SetColumn(separatorStack, 0);
            Grid.SetColumnSpan(separatorStack, 2);
            separatorStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#EAEBEB"),
                VerticalOptions = LayoutOptions.EndAndExpand
            });
            groupStack.Children.Add(separatorStack);

            var confirmButton = new Button
            {
                Text = "确定",
                TextColor = themeGreen,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                FontSize = 14
            };
            confirmButton.Clicked += ConfirmButton_Clicked;
            Grid.SetRow(confirmButton, 4);
            Grid.SetColumn(confirmButton, 1);
            groupStack.Children.Add(confirmButton);

            var cancelButton = new Button
            {
                Text = "取消",
                TextColor = themeGreen,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Transparent,
                FontSize = 14
            };
            cancelButton.Clicked += SlBackground_Tapped;
            Grid.SetRow(cancelButton, 4);
            Grid.SetColumn(cancelButton, 0);
            groupStack.Children.Add(cancelButton);

            rootLayout.Children.Add(groupStack);

            Content = rootLayout;
        }
    }
}
