/*
 * Builds in code a page for editing a timing program: a title bar with back and save buttons,
 * fields bound to Name, StartDate, EndDate and Mode, and lists bound to Spans and Points. Hidden
 * overlay panels for choosing points, setting time spans and picking a time sit over the content.
 */
using AgriIot.Models;
using AgriIot.Pages.System.Device;
using AgriIot.Resources;
using AgriIot.Services;
using AgriIot.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingEditPage : ContentPage
    {
        private Label lblName;
        private Button btnSave;
        private Entry entry_name;
        private DatePicker dpStartDate;
        private DatePicker dpEndDate;
        private Entry entry_model;
        private ListView lvw_timespans;
        private ListView lvw_points;
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout pointStack;
        private ListView more_point_listview;
        private Grid stack_btn;
        private Button Entry_Confirm;
        private Button Entry_Cancel;
        private StackLayout pop_timelen_view;
        private CustomEntry time_point;
        private CustomEntry time_len;
        private StackLayout customView;
        private CustomTimePicker new_timepicker;

        public TimingEditPage()
        {
            // This creates time_point, time_len and new_timepicker, so it must run before the
            // focus handlers below are attached.
            InitializeComponent();
            time_point.Focused += (sender, e) => { time_point.IsEnabled = false; };
            time_len.Focused += (sender, e) => { time_len.IsEnabled = false; };
            new_timepicker.Focused += new_timepicker_Focused;
        }

        /// <summary>
        /// Children added later to the AbsoluteLayout draw above earlier ones, so the dimmed
        /// background and the pop-up panels cover mainStack once they are made visible.
        /// </summary>
        private void InitializeComponent()
        {
            var lineColor = Color.FromHex("#EAEBEB");
            var clear = new Color(0, 0, 0, 0);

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

            lblName = new Label
            {
                Text = "定时程序编辑",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleGrid.Children.Add(lblName, 1, 0);

            btnSave = new Button
            {
                Text = "保存",
                FontSize = 12,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = Color.FromHex("#32AC38"),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += SaveTiming_Tapped;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var layout = new AbsoluteLayout { BackgroundColor = lineColor };

            // Main content
            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var infoGrid = new Grid
            {
                Padding = new Thickness(10, 0),
                HeightRequest = 160,
                MinimumHeightRequest = 160,
                RowSpacing = 0,
                ColumnSpacing = 5,
                BackgroundColor = Color.White
            };
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = 1 });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 70 });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            infoGrid.Children.Add(new Label
            {
                Text = "程序名称",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 0);

            entry_name = new Entry
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            entry_name.SetBinding(Entry.TextProperty, "Name");
            Grid.SetColumnSpan(entry_name, 2);
            infoGrid.Children.Add(entry_name, 2, 0);

            var firstLine = new StackLayout { BackgroundColor = lineColor };
            Grid.SetColumnSpan(firstLine, 4);
            infoGrid.Children.Add(firstLine, 0, 1);

            infoGrid.Children.Add(new Label
            {
                Text = "开启日期",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 2);

            dpStartDate = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            dpStartDate.SetBinding(DatePicker.DateProperty, "StartDate");
            infoGrid.Children.Add(dpStartDate, 1, 2);

            infoGrid.Children.Add(new Label
            {
                Text = "结束日期",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, 2, 2);

            dpEndDate = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            dpEndDate.SetBinding(DatePicker.DateProperty, "EndDate");
            infoGrid.Children.Add(dpEndDate, 3, 2);

            var secondLine = new StackLayout { BackgroundColor = lineColor };
            Grid.SetColumnSpan(secondLine, 4);
            infoGrid.Children.Add(secondLine, 0, 3);

            infoGrid.Children.Add(new Label
            {
                Text = "间隔天数",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 4);

            var intervalGrid = new Grid { ColumnSpacing = 0 };
            intervalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });
            intervalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            intervalGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 25 });

            intervalGrid.Children.Add(new Label
            {
                Text = "隔",
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            }, 0, 0);

            entry_model = new Entry
            {
                Placeholder = "0",
                TextColor = Color.Black,
                FontSize = 15,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center
            };
            entry_model.SetBinding(Entry.TextProperty, "Mode");
            intervalGrid.Children.Add(entry_model, 1, 0);

            intervalGrid.Children.Add(new Label
            {
                Text = "天",
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            }, 2, 0);

            infoGrid.Children.Add(intervalGrid, 3, 4);

            var thirdLine = new StackLayout { BackgroundColor = lineColor };
            Grid.SetColumnSpan(thirdLine, 4);
            infoGrid.Children.Add(thirdLine, 0, 5);

            mainStack.Children.Add(infoGrid);

            // Time spans header
            var spanHeader = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.White
            };
            spanHeader.RowDefinitions.Add(new RowDefinition { Height = 45 });
            spanHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            spanHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            spanHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            var spanTitle = new Label
            {
                Text = "添加时间段(开启时间—开启时长)",
                TextColor = Color.Gray,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumnSpan(spanTitle, 3);
            spanHeader.Children.Add(spanTitle, 0, 0);

            var addSpanButton = new ImageButton
            {
                Source = "add_green.png",
                Scale = 0.8,
                Aspect = Aspect.AspectFit,
                BackgroundColor = clear,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            addSpanButton.Clicked += AddTimespan_Click;
            spanHeader.Children.Add(addSpanButton, 2, 0);

            mainStack.Children.Add(spanHeader);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                Margin = new Thickness(10, 0, 0, 0),
                BackgroundColor = lineColor
            });

            lvw_timespans = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HeightRequest = 150,
                RowHeight = 50,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None
            };
            lvw_timespans.SetBinding(ListView.ItemsSourceProperty, "Spans");
            var timespanLoader = new dp { root = this };
            var timespanTemplate = new DataTemplate(timespanLoader.LoadDataTemplate);
            timespanLoader.parentValues = new object[] { timespanTemplate, lvw_timespans, mainStack, layout, this };
            lvw_timespans.ItemTemplate = timespanTemplate;
            mainStack.Children.Add(lvw_timespans);

            // Linked points header
            var pointHeader = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0),
                BackgroundColor = Color.White
            };
            pointHeader.RowDefinitions.Add(new RowDefinition { Height = 45 });
            pointHeader.RowDefinitions.Add(new RowDefinition { Height = 40 });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pointHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            pointHeader.Children.Add(new Label
            {
                Text = "关联测点",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 0, 0);

            var addPointButton = new ImageButton
            {
                Source = "add_green.png",
                Scale = 0.8,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = clear
            };
            addPointButton.Clicked += AddTimingDevice_Tapped;
            pointHeader.Children.Add(addPointButton, 2, 0);

            pointHeader.Children.Add(new Label
            {
                Text = "设备",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 0, 1);

            pointHeader.Children.Add(new Label
            {
                Text = "控制点",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            }, 1, 1);

            pointHeader.Children.Add(new Label
            {
                Text = "操作",
                FontSize = 14,
                Padding = new Thickness(10, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);

            mainStack.Children.Add(pointHeader);

            mainStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = lineColor,
                Margin = new Thickness(10, 0, 0, 0)
            });

            lvw_points = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 70,
                SelectionMode = ListViewSelectionMode.Single,
                BackgroundColor = Color.White
            };
            lvw_points.SetBinding(ListView.ItemsSourceProperty, "Points");
            var pointLoader = new dq { root = this };
            var pointTemplate = new DataTemplate(pointLoader.LoadDataTemplate);
            pointLoader.parentValues = new object[] { pointTemplate, lvw_points, mainStack, layout, this };
            lvw_points.ItemTemplate = pointTemplate;
            mainStack.Children.Add(lvw_points);

            layout.Children.Add(mainStack);

            // Dimmed background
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
            layout.Children.Add(bgStack);

            groupView = new BoxView
            {
                IsVisible = false,
                BackgroundColor = Color.White,
                CornerRadius = new CornerRadius(10)
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.5));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            layout.Children.Add(groupView);

            // Point selection panel
            pointStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(pointStack, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(pointStack, AbsoluteLayoutFlags.All);

            more_point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.None
            };
            var morePointLoader = new dr { root = this };
            var morePointTemplate = new DataTemplate(morePointLoader.LoadDataTemplate);
            morePointLoader.parentValues = new object[] { morePointTemplate, more_point_listview, pointStack, layout, this };
            more_point_listview.ItemTemplate = morePointTemplate;
            pointStack.Children.Add(more_point_listview);

            stack_btn = new Grid
            {
                RowSpacing = 0,
                Margin = new Thickness(5, 0, 5, 0)
            };
            stack_btn.RowDefinitions.Add(new RowDefinition { Height = 40 });
            stack_btn.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stack_btn.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Entry_Confirm = new Button
            {
                WidthRequest = 80,
                Text = "确定",
                BackgroundColor = Color.FromHex("#3897F0"),
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Entry_Confirm_Clicked;
            stack_btn.Children.Add(Entry_Confirm, 0, 0);

            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = Color.FromHex("#3897F0"),
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Entry_Cancel_Clicked;
            stack_btn.Children.Add(Entry_Cancel, 1, 0);

            pointStack.Children.Add(stack_btn);
            layout.Children.Add(pointStack);

            // Time span settings panel
            pop_timelen_view = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(pop_timelen_view, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(pop_timelen_view, AbsoluteLayoutFlags.All);

            var timeGrid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 0
            };
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = 60 });
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            timeGrid.RowDefinitions.Add(new RowDefinition { Height = 60 });
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            timeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var timeHeader = new Frame
            {
                Margin = new Thickness(-24, 0),
                CornerRadius = 10f,
                BackgroundColor = Color.Green,
                Content = new Label
                {
                    Text = "时间段设置",
                    Margin = new Thickness(0, -8),
                    FontSize = 16,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center
                }
            };
            Grid.SetColumnSpan(timeHeader, 2);
            timeGrid.Children.Add(timeHeader, 0, 0);

            timeGrid.Children.Add(new Label
            {
                Padding = new Thickness(0, 0, 20, 0),
                Text = "开启时刻",
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 1);

            time_point = new CustomEntry
            {
                Margin = new Thickness(0, 0, 30, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                PlaceholderColor = Color.FromHex("#BABABA"),
                FontSize = 16
            };
            time_point.Focused += time_Focused;
            timeGrid.Children.Add(time_point, 1, 1);

            timeGrid.Children.Add(new Label
            {
                Padding = new Thickness(0, 0, 20, 0),
                Text = "开启时长",
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center
            }, 0, 2);

            time_len = new CustomEntry
            {
                Margin = new Thickness(0, 0, 30, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                PlaceholderColor = Color.FromHex("#BABABA"),
                FontSize = 16
            };
            time_len.Focused += time_Focused;
            timeGrid.Children.Add(time_len, 1, 2);

            var timeCancelButton = new Button
            {
                Margin = new Thickness(30, 10, 30, 0),
                FontSize = 15,
                Text = "取消",
                BackgroundColor = Color.FromHex("#25AB38"),
                TextColor = Color.White
            };
            timeCancelButton.Clicked += TimeSettingConcel_Clicked;
            timeGrid.Children.Add(timeCancelButton, 0, 3);

            var timeConfirmButton = new Button
            {
                Margin = new Thickness(30, 10, 30, 0),
                FontSize = 15,
                Text = "确定",
                BackgroundColor = Color.FromHex("#25AB38"),
                TextColor = Color.White
            };
            timeConfirmButton.Clicked += TimeSettingConfirm_Clicked;
            timeGrid.Children.Add(timeConfirmButton, 1, 3);

            pop_timelen_view.Children.Add(timeGrid);
            layout.Children.Add(pop_timelen_view);

            // Time picker panel
            customView = new StackLayout
            {
                BackgroundColor = Color.White,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(customView, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(customView, AbsoluteLayoutFlags.All);

            var pickerGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            pickerGrid.RowDefinitions.Add(new RowDefinition { Height = 200 });
            pickerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            pickerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            new_timepicker = new CustomTimePicker();
            Grid.SetColumnSpan(new_timepicker, 3);
            pickerGrid.Children.Add(new_timepicker, 0, 0);

            var pickerCancelButton = new Button
            {
                Text = "取消",
                BackgroundColor = clear,
                TextColor = Color.FromHex("#23AC38"),
                FontSize = 16
            };
            pickerCancelButton.Clicked += SlBackground_Tapped;
            pickerGrid.Children.Add(pickerCancelButton, 1, 1);

            var pickerConfirmButton = new Button
            {
                Text = "确定",
                BackgroundColor = clear,
                TextColor = Color.FromHex("#23AC38"),
                FontSize = 16
            };
            pickerConfirmButton.Clicked += ConfirmButton_Clicked;
            pickerGrid.Children.Add(pickerConfirmButton, 2, 1);

            customView.Children.Add(pickerGrid);
            layout.Children.Add(customView);

            Content = layout;
        }
    }
}
