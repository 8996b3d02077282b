/*
 * Shows an irrigation-volume statistic for one equipment item over a chosen date range. The page
 * builds its whole layout in code, and Init then fills a list with one record per day around the
 * current date. A query click filters that list by the two date pickers, writes the rounded total
 * of releaseDoseValue into the sum label and hands the filtered records to the list view's cell
 * template. A popup of presets sets the dates and the status, and the status decides how a query
 * orders its rows. InitializeComponent has to run before anything touches the pickers, and Init
 * has to run before a query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using AgriIot.Models;
using AgriIot.Pages.Common;
using AgriIot.Equipment;
using AgriIot.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using ZXing.Net.Mobile.Forms;
using AgriIot.Serve;
using AgriIot.Controls;
using AgriIot.CusAdapter;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANORODataStatisticPage : ContentPage, IDataUpdatable
    {

        /// <summary>
        /// Not read anywhere in this page.
        /// </summary>
        private static String TAG = nameof(DRANORODataStatisticPage);

        private Button btnSave;
        private AgriIot.Views.CustomEntry type_entry;
        private DatePicker start_day;
        private DatePicker end_day;
        /// <summary>
        /// A Span inside the total label's FormattedString, so setting its Text changes only the
        /// number and leaves the "(m³)" unit span after it.
        /// </summary>
        private Span lbl_Sum;
        private ListView lv_statistic;
        /// <summary>
        /// Semi-transparent full-page overlay that hides itself when tapped; while it is visible,
        /// focusing the type entry does not open the popup.
        /// </summary>
        private StackLayout bgStack;
        /// <summary>
        /// White rounded box laid out behind the type popup; it is shown and hidden together with
        /// typeStack.
        /// </summary>
        private BoxView groupView;
        /// <summary>
        /// Centred popup holding the list of statistic-type presets.
        /// </summary>
        private StackLayout typeStack;
        private ListView type_listview;

        Models.Equipment device;

        /// <summary>
        /// Selects the query mode: 1 keeps the date-range order, 2 regroups rows by weekday, and
        /// any other value (0 or 4) falls to the plain range filter.
        /// </summary>
        int status;
        bool isBack = false;

        /// <summary>
        /// Per-day records built by Init; every query filters this list and never changes it.
        /// </summary>
        List<StatisticModel> statisticModelList;


        /// <summary>
        /// Has an empty body, so a call leaves the page unchanged.
        /// </summary>
        public void UpdateDateCallback(string deviceCode)
        {
        }

       

        /// <summary>
        /// Leaves status at 0 and the pickers at their default dates, so a query runs the plain
        /// range filter on whatever dates the user picks.
        /// </summary>
        public DRANORODataStatisticPage(Models.Equipment device)
        {
            InitializeComponent();

            // The device becomes the binding context, so the list's
            // "Data.DRANORODataStatisticInfoList" binding resolves against this device.
            BindingContext = this.device = device;

            Init();


        }

        /// <summary>
        /// Opens the page on a range derived from selectDay; status 1 is that single day, 2 is a
        /// week, 3 is its calendar month, and anything else falls back to a default.
        /// </summary>
        public DRANORODataStatisticPage(Models.Equipment device, DateTime selectDay, int status)
        {
            // Must run first, because start_day and end_day are only created inside this method.
            InitializeComponent();

            BindingContext = this.device = device;

            if (status == 1)
            {
                end_day.Date = selectDay;
                start_day.Date = selectDay;
            }

            if (status == 2)
            {
                // The week is inclusive, so selectDay plus 6 days gives 7 days in total.
                end_day.Date = selectDay.AddDays(6);
                start_day.Date = selectDay;
            }

            if (status == 3)
            {
                // For a selectDay in a 30-day month, firstDay is the 1st and lastDay is the 1st
                // plus one month minus one day, which is the 30th.
                var firstDay = new DateTime(selectDay.Year, selectDay.Month, 1);
                var lastDay = firstDay.AddMonths(1).AddDays(-1);
                end_day.Date = lastDay;
                start_day.Date = firstDay;
            }


            Init();
            // Out-of-range statuses get yesterday through today and are stored as 1, so a query
            // then takes the range-order branch.
            if (status < 1 || status > 3)
            {
                end_day.Date = DateTime.Now;
                start_day.Date = DateTime.Now.AddDays(-1);
                status = 1;
            }
            this.status = status;


        }

        /// <summary>
        /// Builds the whole visual tree in code and registers the label and image styles and the
        /// valve/program template selector as resources. The title bar, with its back tap area,
        /// title and query button, goes into the NavigationPage title view. The body is an
        /// AbsoluteLayout whose children are added in layering order: the main stack (type row,
        /// date row, total row, statistic list), then the dim overlay, the white box and the type
        /// popup, so each later child draws above the earlier ones. Proportional bounds such as
        /// (0.5, 0.5, 0.8, 0.5) centre the white box at 80% of the width and half the height.
        /// </summary>
        private void InitializeComponent()
        {
            var lineColor = Color.FromHex("#EAEBEB");
            var greenColor = Color.FromHex("#32AC38");

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });

            var imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0, 0, 0, 0) });

            var valveTemplate = new DataTemplate(LoadValveTemplate);
            var programTemplate = new DataTemplate(LoadProgramTemplate);
            var statisticDataTemplateSelector = new StatisticDataTemplateSelector
            {
                ValveDataTemplate = valveTemplate,
                ProgramDataTemplate = programTemplate
            };

            Resources = new ResourceDictionary();
            Resources.Add(labelStyle);
            Resources.Add(imageStyle);
            Resources.Add("valveTemplate", valveTemplate);
            Resources.Add("programTemplate", programTemplate);
            Resources.Add("statisticDataTemplateSelector", statisticDataTemplateSelector);

            // Title bar
            var titleGrid = new Grid
            {
                Margin = new Thickness(0, 0, 10, 0),
                RowDefinitions = { new RowDefinition { Height = 44 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 60 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 60 }
                }
            };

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
                Text = "数据统计",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            titleGrid.Children.Add(titleLabel, 1, 0);

            btnSave = new Button
            {
                Text = "查询",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = greenColor,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += BtnSave_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // Page body
            var rootLayout = new AbsoluteLayout { BackgroundColor = lineColor };

            var mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            // Statistic type row
            var typeGrid = new Grid
            {
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                BackgroundColor = Color.White,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 5, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 80 },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            var typeLabel = new Label
            {
                Text = "统计类型",
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(typeLabel, 0);
            typeGrid.Children.Add(typeLabel);

            var typeEntryStack = new StackLayout
            {
                Padding = new Thickness(2, 2, 0, 2),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            type_entry = new AgriIot.Views.CustomEntry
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
                TextColor = greenColor
            };
            type_entry.Focused += entry_Focused;
            typeEntryStack.Children.Add(type_entry);
            Grid.SetColumn(typeEntryStack, 1);
            typeGrid.Children.Add(typeEntryStack);
            mainStack.Children.Add(typeGrid);

            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            // Date range row
            var dateGrid = new Grid
            {
                HeightRequest = 50,
                BackgroundColor = Color.White,
                MinimumHeightRequest = 50,
                ColumnSpacing = 2,
                Padding = new Thickness(10, 0, 10, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            var startLabel = new Label
            {
                Text = "开始时间",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray
            };
            Grid.SetColumn(startLabel, 0);
            dateGrid.Children.Add(startLabel);

            start_day = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(start_day, 1);
            dateGrid.Children.Add(start_day);

            var endLabel = new Label
            {
                Text = "结束时间",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray
            };
            Grid.SetColumn(endLabel, 2);
            dateGrid.Children.Add(endLabel);

            end_day = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(end_day, 3);
            dateGrid.Children.Add(end_day);
            mainStack.Children.Add(dateGrid);

            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            // Total row
            var sumGrid = new Grid
            {
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            var sumTitleLabel = new Label
            {
                Text = "总灌溉量",
                FontSize = 14,
                Margin = new Thickness(10, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(sumTitleLabel, 0);
            sumGrid.Children.Add(sumTitleLabel);

            lbl_Sum = new Span { Text = "0" };
            var sumValueLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 15,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        lbl_Sum,
                        new Span { Text = "(m³)" }
                    }
                }
            };
            Grid.SetColumn(sumValueLabel, 1);
            sumGrid.Children.Add(sumValueLabel);
            mainStack.Children.Add(sumGrid);

            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            // Statistic list
            var listStack = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(listStack, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listStack, AbsoluteLayoutFlags.All);
            lv_statistic = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                HasUnevenRows = true,
                ItemTemplate = statisticDataTemplateSelector,
                BackgroundColor = lineColor,
                SeparatorVisibility = SeparatorVisibility.None
            };
            lv_statistic.ItemSelected += lv_trigger_ItemSelected;
            listStack.Children.Add(lv_statistic);
            mainStack.Children.Add(listStack);

            rootLayout.Children.Add(mainStack);

            // Dimmed background
            bgStack = new StackLayout
            {
                BackgroundColor = Color.FromHex("#AA000000"),
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var bgTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            bgTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(bgTap);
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

            // Type selection popup
            typeStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(typeStack, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(typeStack, AbsoluteLayoutFlags.All);

            var typeContentStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };

            var typeHeaderStack = new StackLayout
            {
                HeightRequest = 40,
                Margin = new Thickness(5, 5, 5, 0)
            };
            var typeHeaderGrid = new Grid
            {
                Padding = new Thickness(4),
                RowDefinitions = { new RowDefinition { Height = 32 } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 20 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 20 }
                }
            };
            var typeHeaderLabel = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择类型",
                HeightRequest = 30,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            typeHeaderGrid.Children.Add(typeHeaderLabel, 1, 0);
            typeHeaderStack.Children.Add(typeHeaderGrid);
            typeHeaderStack.Children.Add(new StackLayout { Margin = new Thickness(5, 0, 5, 0), HeightRequest = 1, BackgroundColor = lineColor });
            typeContentStack.Children.Add(typeHeaderStack);

            type_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 50,
                ItemTemplate = new DataTemplate(LoadTypeTemplate)
            };
            type_listview.ItemTapped += type_listview_ItemTapped;
            typeContentStack.Children.Add(type_listview);

            typeStack.Children.Add(typeContentStack);
            rootLayout.Children.Add(typeStack);

            Content = rootLayout;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // Builds 61 records, one for each day from 30 days before to 30 days after the moment
            // Init runs. Queries compare only the .Date part, so the time of day is ignored, and a
            // range entirely outside this window gives an empty list and a total of 0.
            statisticModelList = new List<StatisticModel>()
            {
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-30), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-29), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-28), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-27), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-26), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-25), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-24), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-23), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-22), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-21), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-20), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-19), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-18), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-17), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-16), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-15), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-14), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-13), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-12), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-11), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-10), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-9), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-8), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-7), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-6), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-5), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-4), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-3), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-2), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(-1), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now, releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(1), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(2), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(3), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(4), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(5), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(6), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(7), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(8), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(9), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(10), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(11), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(12), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(13), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(14), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(15), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(16), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(17), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(18), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(19), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(20), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(21), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(22), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(23), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(24), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(25), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(26), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(27), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(28), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(29), releaseDoseValue = 0 },
               new StatisticModel{ ticket = 0 , day = DateTime.Now.AddDays(30), releaseDoseValue = 0 },
            };

        }

       


        /// <summary>
        /// Removes this page from the navigation stack after notifying subscribers.
        /// </summary>
        void IbtnBack_Click(System.Object sender, System.EventArgs e)
        {
            // Sent before the pop, so subscribers to "DataStatisticPageBack" receive the device
            // while the page is still on the stack.
            MessagingCenter.Send<DRANORODataStatisticPage, Models.Equipment>(this, "DataStatisticPageBack", this.device);
            Navigation.PopAsync();
        }

        /// <summary>
        /// Pushes a new ScanPage on top of this page.
        /// </summary>
        void IbtnScan_Click(System.Object sender, System.EventArgs e)
        {
            ScanPage firstPage = new ScanPage();
            Navigation.PushAsync(firstPage);
        }
        /// <summary>
        /// Runs the query. In every branch the records are filtered to those whose day falls
        /// inclusively between the two pickers' dates. The filtered records are totalled and
        /// rounded to two decimals, and the list's item template is replaced with a CustomCell
        /// built from those records. That CustomCell replaces the template selector set up in
        /// InitializeComponent.
        /// </summary>
        private void BtnSave_Clicked(object sender, System.EventArgs e)
        {
            List<StatisticModel> dranoroStatisticModelList;
            List<StatisticModel> time;

            if (status == 1)
            {
                dranoroStatisticModelList = (statisticModelList.Where(i => i.day.Date >= start_day.Date && i.day.Date <= end_day.Date)).ToList();
                // Math.Round(value, 2) rounds to two decimals, so a total of 12.3456 is shown as
                // 12.35; when nothing matches, the sum of an empty list gives 0.
                lbl_Sum.Text = Math.Round(dranoroStatisticModelList.Sum(x => x.releaseDoseValue), 2).ToString();
                
                lv_statistic.SeparatorVisibility = SeparatorVisibility.None;
                // The items source is rebound to the device's data on every query, while the
                // filtered records reach the view only through the CustomCell constructor.
                lv_statistic.SetBinding(ListView.ItemsSourceProperty, new Binding("Data.DRANORODataStatisticInfoList"));
                lv_statistic.ItemTemplate = new CustomCell(dranoroStatisticModelList);
                


            }
            else if (status == 2)
            {
                time = (statisticModelList.Where(i => i.day.Date >= start_day.Date && i.day.Date <= end_day.Date)).ToList();
                // Groups the range by weekday, Monday first. A 14-day range yields both Mondays,
                // then both Tuesdays, and so on through Sunday. Only the order changes, so the
                // total equals that of the unsorted range.
                dranoroStatisticModelList = time.Where(i => i.day.DayOfWeek == DayOfWeek.Monday).ToList();
                dranoroStatisticModelList.AddRange((time.Where(i => i.day.DayOfWeek == DayOfWeek.Tuesday)).ToList());
                dranoroStatisticModelList.AddRange((time.Where(i => i.day.DayOfWeek == DayOfWeek.Wednesday)).ToList());
                dranoroStatisticModelList.AddRange((time.Where(i => i.day.DayOfWeek == DayOfWeek.Thursday)).ToList());
                dranoroStatisticModelList.AddRange((time.Where(i => i.day.DayOfWeek == DayOfWeek.Friday)).ToList());
                dranoroStatisticModelList.AddRange((time.Where(i => i.day.DayOfWeek == DayOfWeek.Saturday)).ToList());
                dranoroStatisticModelList.AddRange((time.Where(i => i.day.DayOfWeek == DayOfWeek.Sunday)).ToList());
                
                lbl_Sum.Text = Math.Round(dranoroStatisticModelList.Sum(x => x.releaseDoseValue), 2).ToString();
                lv_statistic.SeparatorVisibility = SeparatorVisibility.None;
                lv_statistic.SetBinding(ListView.ItemsSourceProperty, new Binding("Data.DRANORODataStatisticInfoList"));
                lv_statistic.ItemTemplate = new CustomCell(dranoroStatisticModelList);


            }
            else
            {
                // Status 0 or 4 (custom) reaches this branch and keeps the records in date order.
                time = (statisticModelList.Where(i => i.day.Date >= start_day.Date && i.day.Date <= end_day.Date)).ToList();
                lbl_Sum.Text = Math.Round(time.Sum(x => x.releaseDoseValue), 2).ToString();
                lv_statistic.SeparatorVisibility = SeparatorVisibility.None;
                lv_statistic.SetBinding(ListView.ItemsSourceProperty, new Binding("Data.DRANORODataStatisticInfoList"));
                lv_statistic.ItemTemplate = new CustomCell(time);
            }

            // isBack stays false in this code, so the list always ends up visible.
            if(!isBack)
            {
                lv_statistic.IsVisible = !isBack;
            }
            else
            {
                lv_statistic.IsVisible = !isBack;
            }

            // Hides the dim overlay once the results are shown.
            bgStack.IsVisible = false;



        }


        /// <summary>
        /// Row index of the last tapped preset, kept so the handler can pick the matching date
        /// range.
        /// </summary>
        int type = 0;
        /// <summary>
        /// Opens the type popup when the type entry gains focus, unless the dim overlay is showing.
        /// </summary>
        void entry_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            if (bgStack.IsVisible == true)
            {
                return;
            }

            typeStack.IsVisible = true;
            groupView.IsVisible = true;

            var msgList = new List<string>();


            msgList.Add("HomeDeviceInfoPage.showSegmentedAndViewClick");
            // MessagingCenter delivers these messages only to subscribers registered for a
            // SegmentedAndViewType sender with the same message name.
            MessagingCenter.Send<SegmentedAndViewType>(SegmentedAndViewType.CHAIN_TYPE, "showSegmentedAndViewClick");

            MessagingCenter.Send<SegmentedAndViewType>(SegmentedAndViewType.CHAIN_TYPE, "color_default");

            MessagingCenter.Send<SegmentedAndViewType>(SegmentedAndViewType.WELL_STATUS, "close_well_all_update");
            MessagingCenter.Send<SegmentedAndViewType>(SegmentedAndViewType.WELL_TYPE, "close_well_all_update");

        }

        /// <summary>
        /// Maps the tapped row to a preset: 0 is the past seven days (status 2), 1 is yesterday
        /// through today (status 1), 2 is one month back through today (status 3), and 3 is custom
        /// (status 4), which keeps the current dates. Any other index changes nothing, but the
        /// popup still closes.
        /// </summary>
        void type_listview_ItemTapped(System.Object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            type = e.ItemIndex;
            if (type == 0)
            {
                // Today minus 6 days through today gives 7 inclusive days, matching the seven-day
                // label.
                start_day.Date = DateTime.Now.AddDays(-6);
                end_day.Date = DateTime.Now;
                type_entry.Text = "过去七天";
                status = 2;
            }
            else if (type == 1)
            {
                type_entry.Text = "日统计";
                start_day.Date = DateTime.Now.AddDays(-1);
                end_day.Date = DateTime.Now;
                status = 1;
            }
            else if (type == 2)
            {
                type_entry.Text = "月统计";
                // AddMonths keeps the day number and clamps it to the end of a shorter month, so
                // from the 31st it lands on the 30th of a 30-day month.
                start_day.Date = DateTime.Now.AddMonths(-1);
                end_day.Date = DateTime.Now;
                status = 3;
            }
            else if (type == 3)
            {
                type_entry.Text = "自定义";
                status = 4;
            }

            // Closes the popup only after status and dates are set, so the next query uses the new
            // preset.
            type_entryTextChange();
        }

        /// <summary>
        /// Hides the popup and its white box together, and does nothing if the popup is already
        /// closed.
        /// </summary>
        private void type_entryTextChange()
        {
            if (typeStack.IsVisible)
            {
                typeStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        void SlBackground_Tapped(System.Object sender, Xamarin.Forms.TappedEventArgs e)
        {
            if (bgStack.IsVisible)
            {
                bgStack.IsVisible = false;
            }
        }
    }
}
