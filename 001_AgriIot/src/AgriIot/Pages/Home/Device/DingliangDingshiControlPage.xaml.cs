/*
 * Builds a page that lists a device's points and lets the user read and write one hex-packed
 * setting made of an amount, a minute count and a start time. Selecting the point with control
 * code "00000005" fetches its stored record on a background task, fills the switch, entries and
 * time picker from fixed character offsets, then shows the time overlay. SureEvent packs the same
 * fields back into the same offsets and sends them under that code. Overlays are shared fields
 * shown and hidden from several handlers, and most view changes are posted to the main thread.
 */
using AgriIot.ApiServices;
using AgriIot.Models;
using AgriIot.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DingliangDingshiControlPage : ContentPage
    {
        #region Private Fields

        /// <summary>
        /// Set after InitializeComponent runs, so view construction must not read it.
        /// </summary>
        private readonly DeviceModel _selectedGroupDevice;

        private Label lblTitle;
        private ActivityIndicator indicator;
        private ListView lvwPoints;
        private StackLayout bgStack;
        private BoxView groupView;
        private Grid groupStack;
        private Switch sw_tog;
        private Entry entry_dl;
        private Entry entry_ds;
        private Grid timeView;
        private CustomTimePicker new_timepicker;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DingliangDingshiControlPage"/> class.
        /// </summary>
        /// <param name="selectedGroupDevice">Selected group device.</param>
        public DingliangDingshiControlPage(DeviceModel selectedGroupDevice)
        {
            InitializeComponent();

            _selectedGroupDevice = selectedGroupDevice;
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Builds all views in code on one AbsoluteLayout, so the order children are added sets
        /// stacking: list, then the tap-to-close backdrop, then the overlays, which share the
        /// bounds (0.5, 0.6, 0.8, 0.4), with timeView on top.
        /// </summary>
        private void InitializeComponent()
        {
            var themeColor = Color.FromHex("#23AC38");
            var clearColor = new Color(0, 0, 0, 0);

            // 标题栏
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

            var rootLayout = new AbsoluteLayout();

            // 点位列表
            var listStack = new StackLayout { BackgroundColor = Color.White };
            AbsoluteLayout.SetLayoutBounds(listStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listStack, AbsoluteLayoutFlags.All);

            indicator = new ActivityIndicator
            {
                IsRunning = true,
                BackgroundColor = clearColor,
                Color = themeColor
            };
            listStack.Children.Add(indicator);

            lvwPoints = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 120,
                SelectionMode = ListViewSelectionMode.Single
            };
            AbsoluteLayout.SetLayoutBounds(lvwPoints, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(lvwPoints, AbsoluteLayoutFlags.SizeProportional);
            lvwPoints.ItemSelected += LvwPoints_ItemSelected;
            lvwPoints.ItemTemplate = new DataTemplate(CreatePointCell);
            listStack.Children.Add(lvwPoints);

            rootLayout.Children.Add(listStack);

            // 遮罩
            bgStack = new StackLayout { IsVisible = false };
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
                CornerRadius = 10
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.6, 0.8, 0.4));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // 定量定时设置
            groupStack = new Grid
            {
                RowSpacing = 5,
                IsVisible = false,
                ColumnSpacing = 0,
                Padding = new Thickness(20, 10, 20, 0)
            };
            AbsoluteLayout.SetLayoutBounds(groupStack, new Rectangle(0.5, 0.6, 0.8, 0.4));
            AbsoluteLayout.SetLayoutFlags(groupStack, AbsoluteLayoutFlags.All);
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.2, GridUnitType.Star) });
            groupStack.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            groupStack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            groupStack.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var lblDingliang = CreateFieldLabel("是否定量");
            Grid.SetRow(lblDingliang, 0);
            Grid.SetColumn(lblDingliang, 0);
            groupStack.Children.Add(lblDingliang);

            sw_tog = new Switch
            {
                IsEnabled = true,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                ThumbColor = Color.FromHex("#B0C4DE"),
                OnColor = themeColor
            };
            sw_tog.SetBinding(Switch.IsToggledProperty, "BooleanValue");
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android
                || Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
            {
                sw_tog.Scale = 1.2;
            }
            Grid.SetRow(sw_tog, 0);
            Grid.SetColumn(sw_tog, 1);
            groupStack.Children.Add(sw_tog);

            var lblValue = CreateFieldLabel("定量值(立方米)");
            Grid.SetRow(lblValue, 1);
            Grid.SetColumn(lblValue, 0);
            groupStack.Children.Add(lblValue);

            entry_dl = new Entry
            {
                Text = "",
                Placeholder = "0.1~1000",
                PlaceholderColor = Color.LightGray,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(entry_dl, 1);
            Grid.SetColumn(entry_dl, 1);
            groupStack.Children.Add(entry_dl);

            var lblTime = CreateFieldLabel("定时(分钟)");
            Grid.SetRow(lblTime, 2);
            Grid.SetColumn(lblTime, 0);
            groupStack.Children.Add(lblTime);

            entry_ds = new Entry
            {
                Placeholder = "1~1440",
                PlaceholderColor = Color.LightGray,
                Text = "",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                TextColor = themeColor,
                VerticalTextAlignment = TextAlignment.Center
            };
            entry_ds.Focused += entry_ds_Focused;
            Grid.SetRow(entry_ds, 2);
            Grid.SetColumn(entry_ds, 1);
            groupStack.Children.Add(entry_ds);

            var lineStack = new StackLayout { Padding = new Thickness(0, 0, 0, 8) };
            Grid.SetRow(lineStack, 3);
            Grid.SetColumn(lineStack, 0);
            Grid.SetColumnSpan(lineStack, 2);
            lineStack.Children.Add(new StackLayout
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("#EAEBEB"),
                VerticalOptions = LayoutOptions.EndAndExpand
            });
            groupStack.Children.Add(lineStack);

            var btnGroupConfirm = new Button
            {
                Text = "确定",
                TextColor = themeColor,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = clearColor,
                FontSize = 14
            };
            btnGroupConfirm.Clicked += ConfirmButton_Clicked;
            Grid.SetRow(btnGroupConfirm, 4);
            Grid.SetColumn(btnGroupConfirm, 1);
            groupStack.Children.Add(btnGroupConfirm);

            var btnGroupCancel = new Button
            {
                Text = "取消",
                TextColor = themeColor,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = clearColor,
                FontSize = 14
            };
            btnGroupCancel.Clicked += SlBackground_Tapped;
            Grid.SetRow(btnGroupCancel, 4);
            Grid.SetColumn(btnGroupCancel, 0);
            groupStack.Children.Add(btnGroupCancel);

            rootLayout.Children.Add(groupStack);

            // 时间选择
            timeView = new Grid
            {
                BackgroundColor = Color.White,
                IsVisible = false
            };
            AbsoluteLayout.SetLayoutBounds(timeView, new Rectangle(0.5, 0.6, 0.8, 0.4));
            AbsoluteLayout.SetLayoutFlags(timeView, AbsoluteLayoutFlags.All);
            timeView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            timeView.RowDefinitions.Add(new RowDefinition { Height = 45 });
            timeView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            timeView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            new_timepicker = new CustomTimePicker();
            Grid.SetRow(new_timepicker, 0);
            Grid.SetColumn(new_timepicker, 0);
            Grid.SetColumnSpan(new_timepicker, 2);
            timeView.Children.Add(new_timepicker);

            var btnTimeConfirm = new Button
            {
                Text = "确定",
                BackgroundColor = clearColor,
                TextColor = themeColor,
                FontSize = 16
            };
            btnTimeConfirm.Clicked += Confirm_Clicked;
            Grid.SetRow(btnTimeConfirm, 1);
            Grid.SetColumn(btnTimeConfirm, 1);
            timeView.Children.Add(btnTimeConfirm);

            var btnTimeCancel = new Button
            {
                Text = "取消",
                BackgroundColor = clearColor,
                TextColor = themeColor,
                FontSize = 16
            };
            btnTimeCancel.Clicked += Delete_Clicked;
            Grid.SetRow(btnTimeCancel, 1);
            Grid.SetColumn(btnTimeCancel, 0);
            timeView.Children.Add(btnTimeCancel);

            rootLayout.Children.Add(timeView);

            Content = rootLayout;
        }

        private static Label CreateFieldLabel(string text)
        {
            return new Label
            {
                Text = text,
                WidthRequest = 80,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start
            };
        }

        private void BackItemTapped(object sender, EventArgs e)
        {
            CloseTime();
        }

        /// <summary>
        /// Hides only the time overlay and backdrop; groupView and groupStack keep their
        /// visibility.
        /// </summary>
        private void CloseTime()
        {
            _ = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
            {
                timeView.IsVisible = false;
                bgStack.IsVisible = false;
            });
        }

        /// <summary>
        /// Returns true whenever the service call succeeds, even if no record has code "00000005";
        /// the view updates are posted without awaiting, so they may land after this returns.
        /// </summary>
        private async Task<bool> GetControlData()
        {
            bool result = false;

            var (success, resultControlData) = await CustomDataService.GetCustomDataList(_selectedGroupDevice.SN, _selectedGroupDevice.DataType);

            if (success)
            {
                _ = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                {
                    foreach (var item in resultControlData)
                    {
                        if (item.ControlParam == "00000005")
                        {
                            // The switch follows characters 2 to 9 read as a decimal number; only
                            // a non-zero value fills the other fields, otherwise they keep their
                            // old text.
                            sw_tog.IsToggled = (int.Parse(item.Data.Substring(2, 8)) != 0);

                            if (int.Parse(item.Data.Substring(2, 8)) != 0)
                            {
                                // Offsets match the layout SureEvent writes: 4–11 minutes entry,
                                // 20–27 amount times 100, 28–31 picker minutes. For example,
                                // "000000FA" at 20 gives 250 / 100 = 2.5.
                                entry_dl.Text = (int.Parse(item.Data.Substring(20, 8), System.Globalization.NumberStyles.HexNumber) / 100.0).ToString();

                                entry_ds.Text = int.Parse(item.Data.Substring(4, 8), System.Globalization.NumberStyles.HexNumber).ToString();

                                new_timepicker.Time = new TimeSpan(
                                    0,
                                    int.Parse(item.Data.Substring(28, 4), System.Globalization.NumberStyles.HexNumber),
                                    0);
                            }
                        }
                    }
                });

                result = true;
            }

            return result;
        }

        private async void InitData()
        {
            SetIndicatorStates(true);

            try
            {
                await DataInit();

                _ = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                {
                    // Clearing ItemsSource first makes the list rebind even if PointModels is the
                    // same instance.
                    lvwPoints.ItemsSource = null;
                    lvwPoints.ItemsSource = PointModels;
                    bgStack.IsVisible = false;
                });
            }
            catch (Exception ex)
            {
                _ = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                {
                    bgStack.IsVisible = false;
                });

                // On failure the alert shows the exception text, and the indicator is still turned
                // off below.
                _ = DisplayAlert("通知", ex.Message, "确定");
            }

            SetIndicatorStates(false);
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is null) return;

            var selectedPointMode = e.SelectedItem as PointModel;

            if (selectedPointMode.ControlParam != "00000005") return;

            // Runs the fetch on a background task; the overlay and backdrop open only when the
            // fetch succeeded.
            _ = Task.Run(async () =>
            {
                SetIndicatorStates(true);

                var controlFlag = await GetControlData();

                _ = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                {
                    timeView.IsVisible = controlFlag;
                    bgStack.IsVisible = controlFlag;
                    SetIndicatorStates(false);
                });
            });
        }

        private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Snaps the slider to whole numbers; the handler is detached while setting Value so
            // the assignment does not re-enter it.
            double value = Math.Round(e.NewValue, 0);
            slider.ValueChanged -= Slider_ValueChanged;
            slider.Value = value;
            slider.ValueChanged += Slider_ValueChanged;
        }

        /// <summary>
        /// 确定事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void SureEvent(object sender, EventArgs e)
        {
            SetIndicatorStates(true);

            string data;
            if (sw_tog.IsToggled)
            {
                // The picker's hours and minutes are flattened to total minutes, e.g. 01:30 gives
                // 90, written as "005A".
                int minutes = (new_timepicker.Time.Hours * 60) + new_timepicker.Time.Minutes;

                if (!int.TryParse(entry_ds.Text, out int ds) || !double.TryParse(entry_dl.Text, out double dl))
                {
                    SetIndicatorStates(false);
                    _ = DisplayAlert("通知", "请输入有效的数值", "确定");
                    return;
                }

                // Builds "0101", the minutes entry as 8 hex digits, eight zeros, the amount times
                // 100 truncated to 8 hex digits, then 4 hex minutes. For example, ds 30, dl 2.5
                // and 01:30 give "01010000001E00000000000000FA005A".
                data = $"0101{ds.ToString("X").PadLeft(8, '0')}00000000{((int)(dl * 100)).ToString("X").PadLeft(8, '0')}{minutes.ToString("X").PadLeft(4, '0')}";
            }
            else
            {
                // With the switch off, only eight zeros are sent, clearing the setting.
                data = "00000000";
            }

            var resultSetControlData = await CustomDataService.SetControlData(
                    _selectedGroupDevice.SN,
                    _selectedGroupDevice.DataType,
                    "00000005",
                    MyParser.GetNoSpaceHexString(data));

            _ = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
            {
                SetIndicatorStates(false);

                // The overlay closes only on success, so a failed save keeps the entered values
                // for another try.
                if (resultSetControlData.Success)
                {
                    timeView.IsVisible = false;
                    bgStack.IsVisible = false;
                }
                else
                {
                    DisplayAlert("通知", "数据保存失败，请稍后再试", "确定");
                }
            });
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            CloseTime();
        }

        #endregion Private Methods

        /// <summary>
        /// Clamps the minute entry to 1–1440 when it gains focus: "0" becomes "1", "2000" becomes
        /// "1440", and non-numeric text becomes "24".
        /// </summary>
        private void entry_ds_Focused(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            if (entry is null) return;

            try
            {
                int result;
                if (entry.Text == null || entry.Text == "")
                {
                    // Empty text maps to 24, which is within range, so the entry is left empty
                    // rather than filled.
                    result = 24;
                }
                else
                {
                    result = int.Parse(entry.Text);
                }
                if (result < 1)
                {
                    entry.Text = "1";
                }
                if (result > 1440)
                {
                    entry.Text = "1440";
                }
            }
            catch (Exception)
            {
                entry.Text = "24";

                return;
            }
        }
    }
}
