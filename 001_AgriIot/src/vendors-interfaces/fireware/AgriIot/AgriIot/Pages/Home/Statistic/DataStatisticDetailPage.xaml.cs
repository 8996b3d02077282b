/*
 * Builds the statistic detail page in code: a custom title bar with a back tap area and a query
 * button, labelled 50-unit form rows for the query conditions, a cumulative-total line, two
 * header-and-list pairs for results and a no-data label. The title and the point label bind to
 * Name and PointName on the page's binding context. Control events go to handlers on this partial
 * class.
 */
using System;
using System.Collections.Generic;
using AgriIot.Common;
using AgriIot.Entity;
using AgriIot.Models;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Statistic 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataStatisticDetailPage : ContentPage
    {
        private static readonly Color AccentColor = Color.FromRgb(50, 172, 56);
        private static readonly Color SeparatorColor = Color.FromRgb(234, 235, 235);

        private Button btnSave;
        private Label lbl_tjpoint;
        private CustomEntry one_entry_ld2;
        private Grid grid_year;
        private Entry entry_year;
        private Grid grid_month;
        private DatePicker picker_month;
        private Grid grid_day;
        private DatePicker picker_day;
        private Grid grid_times;
        private DatePicker start_day;
        private DatePicker end_day;
        private Label lbl_acount;
        private Grid day_header;
        private Grid month_timespan_header;
        private ListView listview_day;
        private ListView listview_month_span;
        private Label lbl_nodata;
        private StackLayout bgStack;
        private BoxView groupView;
        private StackLayout conditionStack;
        private ListView condition_listview;

        /// <summary>
        /// Layers are added to rootLayout in draw order, so the dimmed bgStack covers the form,
        /// groupView sits above it and conditionStack is topmost; all three start hidden, and with
        /// proportional flags a bound of (0.5, 0.5, 0.8, 0.5) centres a box 80% wide and half the
        /// page tall.
        /// </summary>
        private void InitializeComponent()
        {
            // Navigation bar
            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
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
                Source = "back_white.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backStack);

            var nameSpan = new Span { FontSize = 14, TextColor = Color.White };
            nameSpan.SetBinding(Span.TextProperty, new Binding("Name"));
            var titleText = new FormattedString();
            titleText.Spans.Add(nameSpan);
            titleText.Spans.Add(new Span { FontSize = 14, Text = "统计", TextColor = Color.White });
            var titleLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FormattedText = titleText
            };
            Grid.SetRow(titleLabel, 0);
            Grid.SetColumn(titleLabel, 1);
            titleGrid.Children.Add(titleLabel);

            btnSave = new Button
            {
                Text = "查询",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = AccentColor,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(btnSave, 0);
            Grid.SetColumn(btnSave, 2);
            btnSave.Clicked += BtnSave_Clicked;
            titleGrid.Children.Add(btnSave);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Page content
            var rootLayout = new AbsoluteLayout();

            var mainStack = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            // Statistic point
            var pointGrid = CreateFormRow(new Thickness(10, 0, 10, 0));
            pointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            pointGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var pointCaption = CreateCaption("统计点");
            Grid.SetColumn(pointCaption, 0);
            pointGrid.Children.Add(pointCaption);
            lbl_tjpoint = new Label
            {
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(lbl_tjpoint, 1);
            lbl_tjpoint.SetBinding(Label.TextProperty, new Binding("PointName"));
            pointGrid.Children.Add(lbl_tjpoint);
            mainStack.Children.Add(pointGrid);
            mainStack.Children.Add(CreateSeparator());

            // Date type
            var typeGrid = CreateFormRow(new Thickness(10, 0, 5, 0));
            typeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            typeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var typeCaption = CreateCaption("日期类型");
            Grid.SetColumn(typeCaption, 0);
            typeGrid.Children.Add(typeCaption);
            var typeStack = new StackLayout
            {
                Padding = new Thickness(2, 2, 0, 2),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            Grid.SetColumn(typeStack, 1);
            one_entry_ld2 = new CustomEntry
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 80,
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 40,
                Placeholder = "选择类型",
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 14,
                PlaceholderColor = Color.LightGray,
                TextColor = AccentColor
            };
            one_entry_ld2.Focused += one_entry_ld2_Focused;
            typeStack.Children.Add(one_entry_ld2);
            typeGrid.Children.Add(typeStack);
            mainStack.Children.Add(typeGrid);
            mainStack.Children.Add(CreateSeparator());

            // Year
            grid_year = CreateFormRow(new Thickness(10, 0, 10, 0));
            grid_year.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_year.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(230) });
            var yearCaption = CreateCaption("请选择年份");
            Grid.SetColumn(yearCaption, 0);
            grid_year.Children.Add(yearCaption);
            entry_year = new Entry
            {
                FontSize = 14,
                Placeholder = "输入年份",
                HorizontalTextAlignment = TextAlignment.Center,
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black
            };
            Grid.SetColumn(entry_year, 1);
            grid_year.Children.Add(entry_year);
            mainStack.Children.Add(grid_year);
            mainStack.Children.Add(CreateSeparator());

            // Month
            grid_month = CreateFormRow(new Thickness(10, 0, 10, 0));
            grid_month.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_month.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(230) });
            var monthCaption = CreateCaption("请选择年月份");
            Grid.SetColumn(monthCaption, 0);
            grid_month.Children.Add(monthCaption);
            picker_month = new DatePicker
            {
                Format = "yyyy-MM",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(picker_month, 1);
            grid_month.Children.Add(picker_month);
            mainStack.Children.Add(grid_month);
            mainStack.Children.Add(CreateSeparator());

            // Day
            grid_day = CreateFormRow(new Thickness(10, 0, 10, 0));
            grid_day.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_day.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(230) });
            var dayCaption = CreateCaption("请选择日期");
            Grid.SetColumn(dayCaption, 0);
            grid_day.Children.Add(dayCaption);
            picker_day = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(picker_day, 1);
            grid_day.Children.Add(picker_day);
            mainStack.Children.Add(grid_day);
            mainStack.Children.Add(CreateSeparator());

            // Period
            grid_times = CreateFormRow(new Thickness(10, 0, 10, 0));
            grid_times.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            grid_times.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_times.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            grid_times.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var startCaption = new Label
            {
                Text = "开始时间",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            Grid.SetColumn(startCaption, 0);
            grid_times.Children.Add(startCaption);
            start_day = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(start_day, 1);
            grid_times.Children.Add(start_day);
            var endCaption = new Label
            {
                Text = "结束时间",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            Grid.SetColumn(endCaption, 2);
            grid_times.Children.Add(endCaption);
            end_day = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(end_day, 3);
            grid_times.Children.Add(end_day);
            mainStack.Children.Add(grid_times);
            mainStack.Children.Add(CreateSeparator());

            // Cumulative value
            var totalStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                MinimumHeightRequest = 50,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            totalStack.Children.Add(new Label
            {
                Text = "累积统计值",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            });
            lbl_acount = new Label
            {
                Text = "",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            };
            totalStack.Children.Add(lbl_acount);
            mainStack.Children.Add(totalStack);
            mainStack.Children.Add(CreateSeparator());

            // List headers
            day_header = CreateHeader("开始时间", "结束时间", "持续时间", "数据");
            mainStack.Children.Add(day_header);
            month_timespan_header = CreateHeader("日期", "持续时间", "次数", "数据");
            mainStack.Children.Add(month_timespan_header);
            mainStack.Children.Add(CreateSeparator());

            // Result lists
            listview_day = new ListView
            {
                RowHeight = 50,
                SelectionMode = ListViewSelectionMode.None
            };
            listview_day.ItemTemplate = new DataTemplate(new DayItemTemplate
            {
                parentValues = new object[] { listview_day, mainStack, rootLayout, this },
                root = this
            }.LoadDataTemplate);
            mainStack.Children.Add(listview_day);

            listview_month_span = new ListView
            {
                RowHeight = 50,
                SelectionMode = ListViewSelectionMode.Single
            };
            listview_month_span.ItemTapped += listview_month_span_ItemTapped;
            listview_month_span.ItemTemplate = new DataTemplate(new MonthSpanItemTemplate
            {
                parentValues = new object[] { listview_month_span, mainStack, rootLayout, this },
                root = this
            }.LoadDataTemplate);
            mainStack.Children.Add(listview_month_span);

            lbl_nodata = new Label
            {
                Text = "暂无查询数据",
                HeightRequest = 80,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };
            mainStack.Children.Add(lbl_nodata);
            rootLayout.Children.Add(mainStack);

            // Dimmed background behind the popup
            bgStack = new StackLayout
            {
                BackgroundColor = Color.FromRgba(0, 0, 0, 170),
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
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.5));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // Condition popup
            conditionStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(conditionStack, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(conditionStack, AbsoluteLayoutFlags.All);

            var conditionBody = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            var conditionTitleStack = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            var conditionTitleGrid = new Grid { Padding = new Thickness(4) };
            conditionTitleGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(32) });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            conditionTitleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });
            var conditionTitle = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择条件",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(conditionTitle, 0);
            Grid.SetColumn(conditionTitle, 1);
            conditionTitleGrid.Children.Add(conditionTitle);
            conditionTitleStack.Children.Add(conditionTitleGrid);
            conditionTitleStack.Children.Add(new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                HeightRequest = 1,
                BackgroundColor = SeparatorColor
            });
            conditionBody.Children.Add(conditionTitleStack);

            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50
            };
            condition_listview.ItemTapped += condition_listview_ItemTapped;
            condition_listview.ItemTemplate = new DataTemplate(new ConditionItemTemplate
            {
                parentValues = new object[] { condition_listview, conditionBody, conditionStack, rootLayout, this },
                root = this
            }.LoadDataTemplate);
            conditionBody.Children.Add(condition_listview);
            conditionStack.Children.Add(conditionBody);
            rootLayout.Children.Add(conditionStack);

            Content = rootLayout;
        }

        /// <summary>
        /// Every form row shares a fixed 50-unit height and a 2-unit column gap; callers add their
        /// own column definitions afterwards.
        /// </summary>
        private static Grid CreateFormRow(Thickness padding)
        {
            return new Grid
            {
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                ColumnSpacing = 2,
                Padding = padding
            };
        }

        private static Label CreateCaption(string text)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// A one-unit-tall filled StackLayout draws a horizontal rule, inset 10 units from the
        /// left.
        /// </summary>
        private static StackLayout CreateSeparator()
        {
            return new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = SeparatorColor,
                Margin = new Thickness(10, 0, 0, 0)
            };
        }

        /// <summary>
        /// Each caption gets an equal star column, so four captions each take a quarter of the
        /// width, with the text centred in its column.
        /// </summary>
        private static Grid CreateHeader(params string[] captions)
        {
            var header = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HeightRequest = 40,
                MinimumHeightRequest = 40
            };
            for (int column = 0; column < captions.Length; column++)
            {
                header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }
            for (int column = 0; column < captions.Length; column++)
            {
                var caption = new Label
                {
                    Text = captions[column],
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(caption, column);
                header.Children.Add(caption);
            }
            return header;
        }
    }
}
