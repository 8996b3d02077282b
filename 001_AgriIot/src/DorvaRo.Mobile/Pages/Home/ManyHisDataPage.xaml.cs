/*
 * Builds a history page in code that shows humidity and temperature readings over a start/end date
 * range. Each reading type gets a line chart and a collapsible table with one column per layer.
 * The constructor builds the view tree first and only then seeds the date pickers, because the
 * picker fields are created during that build. A confirmed date range is checked, then HumiitBind
 * and TempBind are started. Each fetches one data set through the injected sensor service, fills
 * its list and chart, and shares one busy indicator. The show and hide bars swap the visibility of
 * their own bar pair, header and list.
 */
using AgriIot.Model;
using AgriIot.Model.Services;
using AgriIot.Views;
using Microcharts;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManyHisDataPage : ContentPage
    {
        /// <summary>
        /// Also used for the separators, so they read as gaps between white panels rather than as
        /// drawn lines.
        /// </summary>
        private static readonly Color PageBackground = Color.FromHex("#EAEBEB");

        List<RoomHumiditySensorData> RoomHumiditySensorDatas = new List<RoomHumiditySensorData>();
        private readonly ISensorHttpService _sensorHttpService;

        private Label lblTitle;
        private DatePicker dpStartDate;
        private DatePicker dpEndDate;
        private ChartView chartView;
        private StackLayout ShowHumidity;
        private StackLayout HideHumidity;
        private StackLayout DataTitle;
        private ListView lvwData;
        private ChartView temp_chartView;
        private StackLayout ShowTemperature;
        private StackLayout HideTemperature;
        private StackLayout DataTitleTwo;
        private ListView lvwDataTwo;
        private StackLayout slIndicator;
        private ActivityIndicator indicator;

        /// <summary>
        /// The service is only stored here; no data is fetched until a date range is confirmed.
        /// </summary>
        public ManyHisDataPage(ISensorHttpService sensorHttpService)
        {
            InitializeComponent();
            _sensorHttpService = sensorHttpService;
            // The default range is the last two days. CreateDatePicker has already attached
            // DateSelected, so a date that changes here can reach that handler before the page is
            // shown.
            this.dpStartDate.Date = DateTime.Now.AddDays(-2);
            this.dpEndDate.Date = DateTime.Now;
        }

        /// <summary>
        /// Builds the whole view tree by hand. The title grid uses 60/star/60 columns so the title
        /// stays centred beside the back image, and the system back button is hidden. Each of the
        /// humidity and temperature blocks stacks a chart, a visible show bar, a hidden hide bar,
        /// and a header and list that both start hidden. The content and the loading overlay both
        /// get proportional bounds 0,0,1,1 in the root AbsoluteLayout. The overlay is added last,
        /// so it sits on top.
        /// </summary>
        private void InitializeComponent()
        {
            var backButton = new StackLayout();
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backButton.GestureRecognizers.Add(backTap);
            backButton.Children.Add(new Image
            {
                Source = "back_white.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });

            lblTitle = new Label
            {
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            var titleView = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleView.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleView.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleView.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleView.Children.Add(backButton, 0, 0);
            titleView.Children.Add(lblTitle, 1, 0);
            NavigationPage.SetTitleView(this, titleView);
            NavigationPage.SetHasBackButton(this, false);

            var dateGrid = new Grid
            {
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 50,
                MinimumHeightRequest = 50,
                BackgroundColor = Color.White
            };
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            dateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            dateGrid.Children.Add(new Label
            {
                Text = "开始日期",
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            }, 0, 0);
            dpStartDate = CreateDatePicker();
            dateGrid.Children.Add(dpStartDate, 1, 0);
            dateGrid.Children.Add(new Label
            {
                Text = "结束日期",
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            }, 2, 0);
            dpEndDate = CreateDatePicker();
            dateGrid.Children.Add(dpEndDate, 3, 0);

            var content = new StackLayout { BackgroundColor = PageBackground, Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(content, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(content, AbsoluteLayoutFlags.All);
            content.Children.Add(dateGrid);

            chartView = CreateChartView();
            content.Children.Add(chartView);
            content.Children.Add(CreateSeparator(8));
            ShowHumidity = CreateToggleBar("显示数据", "add_green.png", BtnShowShi_Click, true);
            content.Children.Add(ShowHumidity);
            HideHumidity = CreateToggleBar("隐藏数据", "jianhao.png", BtnHideShi_Click, false);
            content.Children.Add(HideHumidity);
            content.Children.Add(CreateSeparator(8));
            DataTitle = CreateDataTitle("湿度", new Thickness(10, 0));
            content.Children.Add(DataTitle);
            content.Children.Add(CreateSeparator(1));
            lvwData = CreateDataList(CreateHumidityItem);
            content.Children.Add(lvwData);

            temp_chartView = CreateChartView();
            content.Children.Add(temp_chartView);
            content.Children.Add(CreateSeparator(8));
            ShowTemperature = CreateToggleBar("显示数据", "add_green.png", BtnShowWen_Click, true);
            content.Children.Add(ShowTemperature);
            HideTemperature = CreateToggleBar("隐藏数据", "jianhao.png", BtnHideWen_Click, false);
            content.Children.Add(HideTemperature);
            content.Children.Add(CreateSeparator(8));
            DataTitleTwo = CreateDataTitle("温度", new Thickness(10, 0, 0, 0));
            content.Children.Add(DataTitleTwo);
            content.Children.Add(CreateSeparator(1));
            lvwDataTwo = CreateDataList(CreateTemperatureItem);
            content.Children.Add(lvwDataTwo);

            indicator = new ActivityIndicator
            {
                IsRunning = true,
                BackgroundColor = new Color(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.FromHex("#23AC38")
            };
            slIndicator = new StackLayout { BackgroundColor = new Color(0, 0, 0, 0) };
            AbsoluteLayout.SetLayoutBounds(slIndicator, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(slIndicator, AbsoluteLayoutFlags.All);
            slIndicator.Children.Add(indicator);

            var root = new AbsoluteLayout { BackgroundColor = PageBackground };
            root.Children.Add(content);
            root.Children.Add(slIndicator);
            Content = root;
        }

        /// <summary>
        /// Both pickers share one DateSelected handler, so a change to either date goes to the same
        /// place.
        /// </summary>
        private DatePicker CreateDatePicker()
        {
            var picker = new DatePicker
            {
                Format = "yyyy-MM-dd",
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            picker.DateSelected += DatePicker_Selected;
            return picker;
        }

        /// <summary>
        /// Each call returns a new 200-unit-tall host, so the humidity and temperature charts can
        /// be assigned independently.
        /// </summary>
        private ChartView CreateChartView()
        {
            return new ChartView
            {
                HeightRequest = 200,
                Margin = new Thickness(0, 2),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
        }

        /// <summary>
        /// Height 8 separates the blocks; height 1 sits under the headers.
        /// </summary>
        private StackLayout CreateSeparator(double height)
        {
            return new StackLayout { HeightRequest = height, BackgroundColor = PageBackground };
        }

        /// <summary>
        /// Makes one tappable bar with its label and icon pushed to the right by EndAndExpand. The
        /// visible argument sets the starting state. Callers pass true for the show bar and false
        /// for the hide bar, so exactly one of each pair is on screen.
        /// </summary>
        private StackLayout CreateToggleBar(string text, string icon, EventHandler tapped, bool visible)
        {
            var bar = new StackLayout
            {
                HeightRequest = 50,
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White,
                IsVisible = visible
            };
            // The whole bar is the tap target, not just the icon.
            var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tap.Tapped += tapped;
            bar.GestureRecognizers.Add(tap);
            bar.Children.Add(new Label
            {
                Text = text,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand
            });
            bar.Children.Add(new Image
            {
                Source = icon,
                Margin = new Thickness(0, 0, 10, 0),
                WidthRequest = 20,
                Scale = 1.2,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.EndAndExpand
            });
            return bar;
        }

        /// <summary>
        /// The header row lines up with the list rows. Column 0 holds the time at 2.5 star,
        /// followed by six one-star columns. The time column therefore takes 2.5/8.5 of the width,
        /// about 29%. The unit text is appended to every layer label, and the header starts hidden
        /// until a show handler reveals it.
        /// </summary>
        private StackLayout CreateDataTitle(string unit, Thickness gridPadding)
        {
            var grid = new Grid { Padding = gridPadding, BackgroundColor = Color.White };
            grid.RowDefinitions.Add(new RowDefinition { Height = 36 });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.5, GridUnitType.Star) });
            for (int layer = 1; layer <= 6; layer++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }
            grid.Children.Add(new Label { Text = "时间", TextColor = Color.Black, FontSize = 12 }, 0, 0);
            for (int layer = 1; layer <= 6; layer++)
            {
                // The column index equals the layer, so layer 1 lands in column 1, directly after
                // the time column.
                grid.Children.Add(new Label { Text = layer + "层" + unit, TextColor = Color.Black, FontSize = 10 }, layer, 0);
            }

            var title = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0),
                BackgroundColor = Color.White,
                HeightRequest = 24,
                IsVisible = false
            };
            title.Children.Add(grid);
            return title;
        }

        /// <summary>
        /// RecycleElement reuses row cells while scrolling, so the template's views get new binding
        /// contexts instead of being rebuilt. Rows are 36 high to match the header row, and
        /// selection is disabled.
        /// </summary>
        private ListView CreateDataList(Func<object> loadItem)
        {
            return new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 36,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.White,
                IsVisible = false,
                ItemTemplate = new DataTemplate(loadItem)
            };
        }

        /// <summary>
        /// Requests devices with the argument "1". The list gets every returned item, but the chart
        /// only plots items whose SensorData is non-empty, using SensorData[0] of each. On an
        /// unsuccessful response only the indicator changes, and the previous chart and list stay
        /// as they were. It is async void, so callers cannot await it.
        /// </summary>
        private async void HumiitBind()
        {
            this.indicator.IsRunning = true;

            var sensorDevices_Hu = await _sensorHttpService.GetSensorDevice("1");

            if (sensorDevices_Hu.Success)
            {
                int i = 1;
                List<SensorDataEntry> hu_entries = new List<SensorDataEntry>();
                List<string> hu_curStr = new List<string>();
                // i is fixed at 1, so both colour lookups hit case 1 and every point uses the same
                // colour.
                var dotnetColor = GetXamarinDrawingColor((int)i);
                var xamarinColor = GetSkColor((int)i);
                lvwData.ItemsSource = sensorDevices_Hu.Data;
                foreach (var item in sensorDevices_Hu.Data.Where(p => p.SensorData.Count > 0))
                {
                    var sensorDevice = item;
                    // A value that fails to parse, including null, is plotted at 0 while
                    // ValueLabel still shows the raw text. For example, "abc" is drawn at 0 and
                    // labelled "abc".
                    float.TryParse(sensorDevice.SensorData[0].Value, out float value);
                    // Label starts as a placeholder and is replaced with DataStr after the chart
                    // is assigned.
                    var entry = new SensorDataEntry(value)
                    {
                        Color = xamarinColor,
                        ValueLabel = sensorDevice.SensorData[0].Value,
                        ValueLabelColor = dotnetColor.ToSKColor(),
                        Label = " ",
                        SubHeadingColor = dotnetColor.ToSKColor()
                    };
                    hu_entries.Add(entry);

                    // This is added in the same iteration as the entry, so hu_curStr[k] belongs to
                    // hu_entries[k].
                    hu_curStr.Add(sensorDevice.DataStr);
                }
                this.chartView.Chart = new LineChart() { Entries = hu_entries, LabelTextSize = 16, Margin = 20 };
                // The labels are written in a second pass by index. Both lists have the same
                // length, so k never runs past hu_entries.
                for (int k = 0; k < hu_curStr.Count; k++)
                {
                    hu_entries[k].Label = hu_curStr[k];
                }
            }
            // TempBind uses the same indicator, so whichever load finishes first stops it while
            // the other may still be running.
            this.indicator.IsRunning = false;
        }

        /// <summary>
        /// Follows the same flow as HumiitBind, with the argument "4" and the temperature widgets.
        /// The difference is that items whose first value is null or empty are skipped.
        /// </summary>
        private async void TempBind()
        {
            this.indicator.IsRunning = true;
            var sensorDevice_Tmp = await _sensorHttpService.GetSensorDevice("4");
            if (sensorDevice_Tmp.Success)
            {
                int i = 1;
                List<SensorDataEntry> entries = new List<SensorDataEntry>();
                List<string> curStr = new List<string>();
                var dotnetColor = GetXamarinDrawingColor((int)i);
                var xamarinColor = GetSkColor((int)i);
                lvwDataTwo.ItemsSource = sensorDevice_Tmp.Data;
                foreach (var item in sensorDevice_Tmp.Data.Where(p => p.SensorData.Count > 0))
                {
                    var sensorDevice = item;
                    // Skipping here also skips the curStr add below, so entries and curStr stay
                    // paired by index. The list still shows these items.
                    if (string.IsNullOrEmpty(sensorDevice.SensorData[0].Value)) { continue; }
                    float.TryParse(sensorDevice.SensorData[0].Value, out float value);
                    var entry = new SensorDataEntry(value)
                    {
                        Color = xamarinColor,
                        ValueLabel = sensorDevice.SensorData[0].Value,
                        ValueLabelColor = dotnetColor.ToSKColor(),
                        Label = " ",
                        SubHeadingColor = dotnetColor.ToSKColor()
                    };
                    entries.Add(entry);

                    curStr.Add(sensorDevice.DataStr);
                }
                this.temp_chartView.Chart = new LineChart() { Entries = entries, LabelTextSize = 16, Margin = 20 };
                for (int k = 0; k < curStr.Count; k++)
                {
                    entries[k].Label = curStr[k];
                }
            }
            this.indicator.IsRunning = false;
        }

        /// <summary>
        /// Ignores a range whose start is after its end, or whose span exceeds 30 days. For
        /// example, 1 March to 5 April is 35 days and returns without loading, while exactly 30
        /// days passes. Both loads are started without awaiting, so they run concurrently.
        /// </summary>
        private async void btnSureDate_Clicked(object sender, EventArgs e)
        {
            if (this.dpStartDate.Date > this.dpEndDate.Date) return;
            if ((this.dpEndDate.Date - this.dpStartDate.Date).TotalDays > 30) return;
            HumiitBind();
            TempBind();
        }

        /// <summary>
        /// Keeps the humidity show and hide bars mutually exclusive, and showing also reveals the
        /// header and list.
        /// </summary>
        async void BtnShowShi_Click(object sender, EventArgs e)
        {
            this.ShowHumidity.IsVisible = false;
            this.HideHumidity.IsVisible = true;
            this.DataTitle.IsVisible = true;
            this.lvwData.IsVisible = true;
        }

        async void BtnHideShi_Click(object sender, EventArgs e)
        {
            this.HideHumidity.IsVisible = false;
            this.ShowHumidity.IsVisible = true;
            this.DataTitle.IsVisible = false;
            this.lvwData.IsVisible = false;
        }

        /// <summary>
        /// Does the same for the temperature block, acting on the second header and list.
        /// </summary>
        async void BtnShowWen_Click(object sender, EventArgs e)
        {
            this.ShowTemperature.IsVisible = false;
            this.HideTemperature.IsVisible = true;
            this.DataTitleTwo.IsVisible = true;
            this.lvwDataTwo.IsVisible = true;
        }

        async void BtnHideWen_Click(object sender, EventArgs e)
        {
            this.HideTemperature.IsVisible = false;
            this.ShowTemperature.IsVisible = true;
            this.DataTitleTwo.IsVisible = false;
            this.lvwDataTwo.IsVisible = false;
        }

        /// <summary>
        /// Colour table for ids 1 to 12. Any other id, including 0 or a negative value, falls back
        /// to the id 1 colour. Its values match GetXamarinDrawingColor, so lines and labels agree
        /// for the same id.
        /// </summary>
        private SKColor GetSkColor(int id)
        {
            switch (id)
            {
                case 1:
                    return SKColor.Parse("#00848B"); ;
                case 2:
                    return SKColor.Parse("#7CFC00");
                case 3:
                    return SKColor.Parse("#FFA500");
                case 4:
                    return SKColor.Parse("#0000FF");
                case 5:
                    return SKColor.Parse("#A020F0");
                case 6:
                    return SKColor.Parse("#8B0000");
                case 7:
                    return SKColor.Parse("#D3D3D3");
                case 8:
                    return SKColor.Parse("#FF0000");
                case 9:
                    return SKColor.Parse("#00FFFF");
                case 10:
                    return SKColor.Parse("#F0FFFF");
                case 11:
                    return SKColor.Parse("#F5DEB3");
                case 12:
                    return SKColor.Parse("#FFD700");
                default:
                    return SKColor.Parse("#00848B");
            }
        }

        /// <summary>
        /// Holds the same table as GetSkColor in System.Drawing form. Callers convert the result
        /// with ToSKColor for the value labels and subheadings.
        /// </summary>
        private System.Drawing.Color GetXamarinDrawingColor(int id)
        {
            switch (id)
            {
                case 1:
                    return System.Drawing.ColorTranslator.FromHtml("#00848B");
                case 2:
                    return System.Drawing.ColorTranslator.FromHtml("#7CFC00");
                case 3:
                    return System.Drawing.ColorTranslator.FromHtml("#FFA500");
                case 4:
                    return System.Drawing.ColorTranslator.FromHtml("#0000FF");
                case 5:
                    return System.Drawing.ColorTranslator.FromHtml("#A020F0");
                case 6:
                    return System.Drawing.ColorTranslator.FromHtml("#8B0000");
                case 7:
                    return System.Drawing.ColorTranslator.FromHtml("#D3D3D3");
                case 8:
                    return System.Drawing.ColorTranslator.FromHtml("#FF0000");
                case 9:
                    return System.Drawing.ColorTranslator.FromHtml("#00FFFF");
                case 10:
                    return System.Drawing.ColorTranslator.FromHtml("#F0FFFF");
                case 11:
                    return System.Drawing.ColorTranslator.FromHtml("#F5DEB3");
                case 12:
                    return System.Drawing.ColorTranslator.FromHtml("#FFD700");
                default:
                    return System.Drawing.ColorTranslator.FromHtml("#00848B");
            }
        }

        /// <summary>
        /// Replaces the hidden system back button by popping this page. The returned task is not
        /// awaited.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
