/*
 * Lists a pump house's operating points and walks the user from picking a point to starting
 * supervision on it. The constructor copies `points` into three collections: `ItemCollection` and
 * `_points` hold the same objects, while `item_datas` holds fresh display copies. It then attaches
 * tap handlers to each row. A tap starts a shared countdown that ends in `ColorAnimation`, which
 * refreshes the rows every second. `WifiCommand` records the chosen point in `TempData`, builds a
 * Wi-Fi payload as the binding context and opens `pop_view`. Confirming the entry runs `btnLogin`,
 * which checks the typed text and the running state before marking the point running. The static
 * `CacheSource` and the `boo` flag carry state between these steps.
 */
using AgriIot.Common;
using AgriIot.Manager;
using AgriIot.Model;
using AgriIot.Model.Custom;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangSetingPage : ContentPage
    {
        /// <summary>
        /// `InitializeComponent` must run first because every later line uses named controls.
        /// Binding to the page itself exposes `WifiCommand` and the collections to the XAML. Each
        /// row is given 30 units and the popup 40 more, so 4 points give a list of 120 and a popup
        /// of 160.
        /// </summary>
        public BengFangSetingPage()
        {
            InitializeComponent();
            this.BindingContext = this;
            IsButtonClickUnFinished = true;
            ItemCollection = new ObservableCollection<PointData>();
            ItemCollection.AddRange(points);
            item_datas = new ObservableCollection<PointData>();
            _points = new List<PointData>();
            _points.AddRange(points);
            pop_view.HeightRequest = points.Count * 30 + 40;
            lvwPoints.HeightRequest = points.Count * 30;
            lvwPoints.ItemsSource = item_datas;
            foreach (PointData temp in points)
            {
                // The display copies start with `boo` false, so selection changes never touch the
                // shared `points` objects. A null name becomes a fixed prefix followed by the
                // patch value.
                item_datas.Add(new PointData { number = temp.number, patch = temp.patch, name = temp.name == null ? "工况" + temp.patch : temp.name, boo = false, flag = temp.flag });
            }
            // `CacheSource` is static, so an entry added by an earlier page's `WifiCommand` and
            // never cleared by cancel or confirm survives here. In that case no tap handlers are
            // attached and the alert reads `points[0]`, which needs a non-empty list.
            if (CacheSource == null || CacheSource.Count == 0)
            {
                lvwPoints.ItemSelected += new EventHandler<SelectedItemChangedEventArgs>(myListView_ItemSelected);
                // `TemplatedItems` is read right after `ItemsSource` was set, so the cells exist
                // when the tap handlers are attached.
                item_clickEvent();
            }
            else
            {
                HidePopLoadingView();
                    if (GlobalSettings.Lang == "zh-hans")
                    {
                        App.Current.MainPage.DisplayAlert("标题", "当前正在设置(" + points[0].name + ")、、请您需要重新进入设置", "确定");
                    }
                    else
                    {
                        App.Current.MainPage.DisplayAlert("Heading", "Settings Are In Progress (" + points[0].name + "), Please Setings Again", "OK");
                    }
            }
        }
        /// <summary>
        /// A shallow copy, so setting `IsRun` or `number` here in `btnLogin` changes the same
        /// objects held in `points` and `ItemCollection`.
        /// </summary>
        public List<PointData> _points;
        /// <summary>
        /// Shared by every page instance. It is filled in `WifiCommand` and emptied by cancel, by a
        /// start attempt that reaches its try block, and by wrong input.
        /// </summary>
        public static List<PointData> CacheSource { get; set; } = new List<PointData>();
        public ObservableCollection<PointData> item_datas { get; set; }
        private void myListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }
        /// <summary>
        /// Computed once per page and used as the SSID inside both Wi-Fi payloads built by
        /// `WifiCommand`.
        /// </summary>
        public string SsidName { get; set; } = "SE2WIFIDC" + MobileTool.GetAndroidUniqueID();

        private bool IsAtBenfang { get; set; } = false;
        private bool IsClicking { get; set; }
        private bool IsGifIntervalFinished { get; set; }
        private bool IsButtonClickUnFinished { get; set; }
        /// <summary>
        /// 点击的PointData
        /// </summary>
        private PointData TempData { get; set; }
        /// <summary>
        /// 点击时间间隔
        /// </summary>
        private int ClickTime { get; set; } = 3;
        public ObservableCollection<PointData> ItemCollection { get; set; }
        /// <summary>
        /// The property creates a new `Command` each time it is read, and its can-execute result
        /// comes from `IsButtonClickUnFinished`. If `obj` is not a `PointData`, `TempData.name`
        /// throws, and the catch below logs it.
        /// </summary>
        public Command WifiCommand => new Command(async (obj) =>
        {

            try
            {
                TempData = obj as PointData;
                List<PointData> temp = new List<PointData>();
                temp.Add(TempData);
                ShowPopLoadingView();
                // A point counts as being at a pump house when its name contains any `Fast_name`.
                // `IsAtBenfang` then stays true for later calls until a failure path in `btnLogin`
                // resets it.
                foreach (BengFang item in Choose.false_Bengfangs)
                {
                    if (TempData.name.Contains(item.Fast_name))
                    {
                        IsAtBenfang = true;
                        CacheSource.Add(temp[0]);
                        break;
                    }
                }
                // The two branches differ in three ways. The pump-house branch adds the point to
                // `CacheSource` and leaves the entry blank. The other branch first waits for an
                // alert, then pre-fills the entry with number + 1, so number 2 shows "3".
                if (IsAtBenfang)
                {
                    WeixinTwodimensionCode weixinTwodimensionCode = new WeixinTwodimensionCode
                    {
                        transfer_type = "wifi",
                        wifi_data = new WifiData { ssid = SsidName, password = printf(TempData), encryption = "WPA", hidden = false },
                        widget_type = "View",
                        is_fullscreen = true,
                        gray_mode = true,
                        width = 100,
                        height = 100
                    };
                    Entry_Number.Text = "";
                    pop_view.IsVisible = true;
                    // Only rows whose patch matches get `flag` set to true; all other rows keep
                    // their current flag.
                    foreach (var item in ItemCollection)
                    {
                        if (item.patch == TempData.patch)
                            item.flag = true;
                    }
                    lvwPoints.ItemsSource = ItemCollection;
                    // From here on, page bindings resolve against the payload object instead of
                    // the page.
                    this.BindingContext = weixinTwodimensionCode;
                }
                else
                {
                    if (GlobalSettings.Lang == "zh-hans")
                    {
                        await App.Current.MainPage.DisplayAlert("标题", "准备监管" + TempData.name, "确定");
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert("Heading", "Ready To Supervise" + TempData.name, "OK");
                    }
                    WeixinTwodimensionCode weixinTwodimensionCode = new WeixinTwodimensionCode
                    {
                        transfer_type = "wifi",
                        wifi_data = new WifiData { ssid = SsidName, password = printf(TempData), encryption = "WPA", hidden = false },
                        widget_type = "View",
                        is_fullscreen = true,
                        gray_mode = true,
                        width = 100,
                        height = 100
                    };
                    Entry_Number.Text = (TempData.number + 1).ToString();
                    pop_view.IsVisible = true;
                    foreach (var item in ItemCollection)
                    {
                        if (item.patch == TempData.patch)
                            item.flag = true;
                    }
                    lvwPoints.ItemsSource = ItemCollection;
                    this.BindingContext = weixinTwodimensionCode;
                }
                await Task.CompletedTask;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLogToFile(ex);
            }
        }, action => IsButtonClickUnFinished);
        public bool boo;
        /// <summary>
        /// Finds the tapped row's patch through its binding context. It then sets `boo` true on the
        /// matching entry and false on the rest, in both `items` and `item_datas`. This relies on
        /// the two lists sharing index order.
        /// </summary>
        private void Tapped_ItemProcess(object sender, EventArgs e)
        {
            // Clearing the page flag lets the countdown loops run; `ColorAnimation` sets it back
            // to true, which stops every countdown still running.
            boo = false;
            var stackLayout = sender as StackLayout;
            var patch_num = (stackLayout.BindingContext as PointData).patch;
            foreach (PointData point in items)
            {
                if (point.patch == patch_num)
                {
                    int i = items.IndexOf(point);
                    items[i].boo = true;
                    item_datas[i].boo = true;
                }
                else
                {
                    int i = items.IndexOf(point);
                    items[i].boo = false;
                    item_datas[i].boo = false;
                }
            }

            lvwPoints.ItemsSource = item_datas;

            foreach (PointData item in item_datas)
            {
                if (item.patch == patch_num)
                {
                    IsClicking = true;
                    // One background loop starts per matching row. `ClickTime` is shared by all
                    // loops, so overlapping taps drain the same counter. Starting from 3, it
                    // counts 2, 1, 0 over three one-second delays, and the next pass calls
                    // `ColorAnimation` and resets the counter to 3.
                    Task.Factory.StartNew(async () =>
                    {
                        while (true)
                        {
                            // Written on every pass, so the dispatcher flag stays false for as
                            // long as a countdown runs.
                            MessageDispatcher.Instance.Flag = false;
                            if (boo == false)
                            {
                                if (ClickTime == 0)
                                {
                                    ColorAnimation(item);
                                    ClickTime = 3;
                                    Console.WriteLine("3秒后执行");
                                    break;
                                }
                                // With an empty `item_datas` the counter never drops, so the loop
                                // waits until another action sets `boo` to true.
                                if (item_datas != null && item_datas.Count > 0)
                                {
                                    ClickTime--;
                                }
                                await Task.Delay(1000);
                            }
                            else
                            {
                                Console.WriteLine("外终止进程");
                                break;
                            }
                        }
                        Console.WriteLine("监管任务结束");
                    }, TaskCreationOptions.None);
                }
            }
        }

        /// <summary>
        /// Setting `boo` to true ends the countdown loops. The refresh loop runs only when the
        /// point with the same patch in `points` is not already running. `FirstOrDefault` returns
        /// null when no patch matches, and reading `IsRun` would then throw.
        /// </summary>
        private void ColorAnimation(PointData item)
        {
            boo = true;

            item.boo = false;
            var point = points.Where(m => m.patch == item.patch).FirstOrDefault();

            if (point.IsRun == false)
            {
                IsClicking = true;
                Task.Factory.StartNew(async () =>
                {
                    // The loop continues while `boo` stays true and the page still has a parent,
                    // so a new tap or leaving the page stops it.
                    while (boo && Parent != null)
                    {
                        // UI changes are posted to the main thread because this loop runs on a
                        // pool thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                        // 执行比较耗时的UI操作  操作
                        if (item_datas != null && item_datas.Count > 0)
                        {
                            // Each row is rebuilt from `points` at the same index, so current
                            // `Value` and `IsRun` appear in the list. The row that equals
                            // `TempData` under `PointData.Equals` loses its flag, and every other
                            // row keeps the flag from `points`.
                            for (int i = 0; i < item_datas.Count; i++)
                            {
                                if (!item_datas[i].Equals(TempData))
                                {
                                    item_datas[i] = new PointData { Value = points[i].Value, number = points[i].number, patch = points[i].patch, name = points[i].name == null ? "工况" + points[i].patch : points[i].name, boo = false, flag = points[i].flag, IsRun = points[i].IsRun };
                                }
                                else
                                {
                                    item_datas[i] = new PointData { Value = points[i].Value, number = points[i].number, patch = points[i].patch, name = points[i].name == null ? "工况" + points[i].patch : points[i].name, boo = false, flag = false, IsRun = points[i].IsRun };
                                }
                            }
                        }
                        lvwPoints.ItemsSource = item_datas;
                        });

                        await Task.Delay(1000);
                    }
                }, TaskCreationOptions.None);

            }


        }

        /// <summary>
        /// Attaches a tap recognizer to each realized cell. A cell whose view is not a
        /// `StackLayout` throws on the cast and is skipped silently, so that row never gets a tap
        /// handler.
        /// </summary>
        private void item_clickEvent()
        {
            for (int i = 0; i < lvwPoints.TemplatedItems.Count; ++i)
            {
                try
                {
                    ViewCell viewCell = ((ViewCell)lvwPoints.TemplatedItems[i]);
                    StackLayout bindableObject = (StackLayout)viewCell.View;

                    var tapEvent = new TapGestureRecognizer();
                    tapEvent.Tapped += Tapped_ItemProcess;
                    bindableObject.GestureRecognizers.Add(tapEvent);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Pressing return in the entry does the same as the confirm button.
        /// </summary>
        private void Entry_Current_Completed(object sender, EventArgs e)
        {
            btnLogin();
        }
        /// <summary>
        /// 点击 --->设为当前工况
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            btnLogin();
        }
        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            _Entry_Cancel_Clicked(sender, e);
        }
        /// <summary>
        /// Hides the popup and empties the shared `CacheSource`, so the next page instance attaches
        /// tap handlers again.
        /// </summary>
        private void _Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            pop_view.IsVisible = false;
            CacheSource.Clear();

        }
        LoginModel loginModel = new LoginModel();
        /// <summary>
        /// The entry text decides among three outcomes. Matching `BengFang` does nothing except the
        /// final screen setting. Matching `SettingPassWord` attempts the start. Anything else shows
        /// an error and resets the page state.
        /// </summary>
        private void btnLogin()
        {
            string client_ID = loginModel.BengFang;
            string client_Secret = loginModel.SettingPassWord;
            if (Entry_Number.Text == client_ID)
            {

            }
            else if (Entry_Number.Text == client_Secret)
            {
                // The preference is stored as a string and defaults to "true". `Convert.ToBoolean`
                // accepts "true" or "false" in any case and throws on other text.
                IsGifIntervalFinished = Convert.ToBoolean(Preferences.Get("IsGifIntervalFinished", "true"));
                if (!IsGifIntervalFinished)
                {
                    if (GlobalSettings.Lang == "zh-hans")
                    {
                        App.Current.MainPage.DisplayAlert("标题", "启动失败、不能启动当前工况、请按照工况间隔执行动作", "确定");
                    }
                    else
                    {
                        App.Current.MainPage.DisplayAlert("Heading", "Start Failed, The Current Condition Cannot Be Started, Please Follow The Condition Interval Execution", "OK");
                    }
                    return;
                }
                // An empty `_points` starts the reconnect command but does not return, so
                // execution continues to the running check below.
                bool boo = _points.Count == 0 ? false : true;
                if (!boo)
                {
                    IsButtonClickUnFinished = false;

                    ShowPopLoadingView();

                    AddExceptionData.ExecuteCommand(ReConnectNetWork);
                }
                // `ItemsSource` is either `ItemCollection` or `item_datas`, depending on which
                // action last assigned it. Any row with `IsRun` true aborts the start and also
                // triggers a reconnect.
                foreach (var item in lvwPoints.ItemsSource)
                {
                    PointData valueTuple = (PointData)item;
                    bool boo_ing = valueTuple.IsRun;
                    if (boo_ing)
                    {
                        IsButtonClickUnFinished = false;
                        ShowPopLoadingView();
                        AddExceptionData.ExecuteCommand(ReConnectNetWork);
                        if (GlobalSettings.Lang == "zh-hans")
                        {
                            App.Current.MainPage.DisplayAlert("标题", "启动失败、当前泵房正在监管状态、请按照工况间隔执行动作", "确定");
                        }
                        else
                        {
                            App.Current.MainPage.DisplayAlert("Heading", "Start Failed, The Current Pump House Active Supervision state, Please Follow The Condition Interval Execution", "OK");
                        }
                        return;
                    }
                }
                // Picks the first `_points` entry whose non-null name is contained in
                // `TempData.name`, and falls back to index 0. With names null, "A" and a chosen
                // name of "A-1", `idx` becomes 1.
                int idx = 0;
                for (int i = 0; i < _points.Count; i++)
                {
                    if (_points[i].name != null && TempData.name.Contains(_points[i].name))
                    {
                        idx = i;
                        break;
                    }
                }
                // `num` is parsed from the same text that matched `SettingPassWord`.
                int num = Convert.ToInt32(Entry_Number.Text);
                CacheSource.Clear();
                try
                {
                    SendTimeInfo.ClearValue();
                    MessageDispatcher.ExecuteCommand("ChangeConnect");
                    _points[idx].IsRun = true;

                    // If the typed number equals the stored one, that number goes to the analysis
                    // thread. Otherwise the typed number is stored and 0 is passed; for example,
                    // stored 2 and typed 3 gives number 3 and a thread started with 0.
                    if (_points[idx].number == num)
                    {
                        //监管
                        StartAnalysisDataThread(_points[idx].number);
                        RunStatus(_points, null, ItemCollection);
                        this.pop_view.IsVisible = false;
                        this.indicator.IsRunning = false;

                    }
                    else
                    {
                        _points[idx].number = num;
                        StartAnalysisDataThread(0);
                        RunStatus(_points, null, ItemCollection);
                        this.pop_view.IsVisible = false;
                        this.indicator.IsRunning = false;
                    }


                    //跳转路由
                    tool.toGlobalRoute(loginModel.IgniteRoute);
                }
                catch (Exception ex)
                {
                    // Any failure in the start sequence restores the state so `WifiCommand` can
                    // run again and the popup closes.
                    LogHelper.WriteLogToFile(ex);


                    if (GlobalSettings.Lang == "zh-hans")
                    {
                        App.Current.MainPage.DisplayAlert("标题", "启动失败", "确定");
                    }
                    else
                    {
                        App.Current.MainPage.DisplayAlert("Heading", "Start Failed", "OK");
                    }
                    this.pop_view.IsVisible = false;
                    IsAtBenfang = false;
                    SendTimeInfo.ClearValue();
                    IsButtonClickUnFinished = true;
                    HidePopLoadingView();
                }
            }
            else
            {
                if (GlobalSettings.Lang == "zh-hans")
                {
                    App.Current.MainPage.DisplayAlert("标题", "数据不正确", "确定");
                }
                else
                {
                    App.Current.MainPage.DisplayAlert("Heading", "The Data Is Incorrect", "OK");
                }
                // The reset matches the catch path above, and it also empties `CacheSource`.
                CacheSource.Clear();
                this.pop_view.IsVisible = false;
                IsAtBenfang = false;
                SendTimeInfo.ClearValue();
                IsButtonClickUnFinished = true;
                HidePopLoadingView();
            }
            // Reached on every path except the two early returns, which leave the screen setting
            // unchanged.
            DeviceDisplay.KeepScreenOn = false;
        }
        /// <summary>
        /// 弹出加载视图
        /// </summary>
        private void ShowPopLoadingView()
        {
            this.indicator.IsRunning = true;
        }
        /// <summary>
        /// 隐藏加载视图
        /// </summary>
        private void HidePopLoadingView()
        {
            this.indicator.IsRunning = false;
        }
        /// <summary>
        /// 调转扫描二维码
        /// </summary>
        /// <param name="ssid"></param>
        /// <returns></returns>
        private async Task ScanPrint(string ssid)
        {
            await Navigation.PushAsync(new ScanPrintPage(ssid));
        }
        /// <summary>
        /// 参数列表项模板
        /// </summary>
        /// <returns></returns>
        private DataTemplate CreateParameterItemTemplate()
        {
            // Each row has two equal star columns, a fixed 140 column and a fixed 10 column. They
            // hold the `Name`, `BooleanValue` and `UpdateTime` bindings and a static arrow image.
            return new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10, 0), VerticalOptions = LayoutOptions.Center };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

                var nameLabel = new Label { TextColor = Color.Black };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // The switch is disabled, so it only shows the bound value and the user cannot
                // toggle it.
                var stateSwitch = new Switch { IsEnabled = false, HorizontalOptions = LayoutOptions.Center, Scale = 1.3 };
                stateSwitch.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                Grid.SetColumn(stateSwitch, 1);
                grid.Children.Add(stateSwitch);

                var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                Grid.SetColumn(timeLabel, 2);
                grid.Children.Add(timeLabel);

                var arrowImage = new Image { Source = "arrow_right.png", Aspect = Aspect.AspectFit, Scale = 1.2 };
                Grid.SetColumn(arrowImage, 3);
                grid.Children.Add(arrowImage);

                return new ViewCell { View = grid };
            });
        }
    }
}
