/*
 * Shows one automation device whose details arrive as a JSON string, and keeps it talking to the
 * server through the app's shared SignalR helpers. Each appearance starts a batch of Device
 * timers: 15-second timers set App.nSignalrType and restart the connection, and a 1-second timer
 * sends a control frame whenever a tap has raised needControlFlag. Disappearing bumps
 * timerGeneration so that batch winds down. Taps on the model picker, the type buttons and list
 * titles toggle the panels built in code by InitializeComponent and reload the data-type list from
 * _restapi.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Common;
using AgriIot.Views;
using ZXing;
using AgriIot.Models.RequestModel;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DantongdaoShuifeijiPage : ContentPage
    {
        private int nTapCount;                      // 隐蔽开关次数，超过该次数跳转到传感器调校界面

        // 将外部传入的参数user转化成ReceiveViewModel类型的变量DeviceInfo
        EleAutomationHardReceiveViewModel DeviceInfo;

        // 定时器批次，页面消失或重新出现时递增，旧批次定时器随之停止
        private int timerGeneration;

        /// <summary>
        /// Replaced with DeviceInfo.Name in the constructor, overriding the default text given in
        /// InitializeComponent.
        /// </summary>
        private Label lblTitle;
        /// <summary>
        /// Snapshot view, hidden in the constructor; Set_Url points it at the snapshot page for
        /// this device's EquipmentDeatilGuId.
        /// </summary>
        private CustomWKWebView cus_wkview;
        private StackLayout Stack_Layout;
        private StackLayout stack_control;
        private Grid grid_auto;
        private Grid grid_auto_model;
        private Label lbl_model;
        private Grid grid_damp;
        private Grid grid_water;
        private Grid grid_shuifeiji;
        private StackLayout bgStack;
        private BoxView groupView;
        /// <summary>
        /// Input popup: Select_Model_Tapped shows it, and a tap on the dim background or any type
        /// button hides it.
        /// </summary>
        private StackLayout pop_view;
        private CustomEntry Entry_Number;
        private Button Entry_Confirm;
        private Button Entry_Cancel;
        private StackLayout stack_list;
        /// <summary>
        /// Title_page_Clicked, Jump_Clicked and LoadHistoryData all set ItemsSource to null before
        /// assigning a new list.
        /// </summary>
        private ListView type_listview;

        /// <summary>
        /// InitializeComponent must run first, because it creates lblTitle, cus_wkview and
        /// Stack_Layout, which the following lines use.
        /// </summary>
        public DantongdaoShuifeijiPage(String UserInfo)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);
            NavigationPage.SetHasBackButton(this, false);

            // UserInfo must be JSON for an EleAutomationHardReceiveViewModel; DeviceInfo then
            // feeds the title, the control frames, Set_Url and the more-info handler.
            DeviceInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<EleAutomationHardReceiveViewModel>(UserInfo);
            lblTitle.Text = DeviceInfo.Name;

            //将界面隐藏 ，加入wifi加载界面，连接SignalR成功后显示界面
            cus_wkview.IsVisible = false;
            Stack_Layout.IsVisible = false;
            wifimark.IsVisible = true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NavigationPage.SetHasBackButton(this, false);           //不要显示返回按钮
            //首先将数据通道建立,和代码耦合
            AgriIot.App.SignalrConnectionInit();
            // Runs on every appearance, so each return to the page starts a fresh timer batch; the
            // connection is initialised first so the timers' SignalrConnectionStart calls have one
            // to start.
            StartReceive();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Invalidates the generation held by the running batch: the 1-second timer stops on
            // its next tick, and the two alternating 15-second timers stop on their next type-30
            // tick.
            timerGeneration++;
        }

        //启动数据接收
        void StartReceive()
        {
            // Increment and capture go together, since each timer compares its own copy with the
            // field. E.g. appear (1), disappear (2), appear (3): timers from batch 1 see 1 != 3
            // and stop.
            int generation = ++timerGeneration;
            //定时器定时发送数据
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(15), () =>
            {
                // One-shot keep-alive: a successful start sets needTimeFenceWarn to false, and
                // that value is returned, so the timer ends after one tick. It repeats only if the
                // start throws while the flag is already true. Either way it clears needwater and
                // needdamp.
                try
                {
                    App.nSignalrType = 30;
                    AgriIot.App.SignalrConnectionStart();
                    needTimeFenceWarn = false;
                }
                catch (Exception exp)
                {

                }
                needdamp = false;
                needwater = false;
                return needTimeFenceWarn;
            });

            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(15), () =>
            {
                // Alternates two requests every 15 seconds. A tick with needwater false sets it,
                // sends type 30 and keeps running only if this batch is current; the next tick
                // sends type 22 and clears it. Starting from false the sequence is 30, 22, 30, 22.
                if (needwater)          //灌溉
                {
                    try
                    {
                        App.nSignalrType = 22;
                        AgriIot.App.SignalrConnectionStart();
                        
                        needwater = false;
                        // This branch keeps the timer alive without a generation check, so a stale
                        // timer stops only on its next type-30 tick.
                        return true;
                    }
                    catch (Exception exp)
                    {

                    }
                }
                else
                {
                    needwater = true;
                    try
                    {
                        App.nSignalrType = 30;
                        AgriIot.App.SignalrConnectionStart();
                        
                    }
                    catch
                    {

                    }
                    
                    return generation == timerGeneration;
                }
                // Reached only when the type-22 start throws, which ends this timer.
                return false;
            });

            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(15), () =>
            {
                // Same alternation as the irrigation timer, sending type 12 instead of 22 on the
                // needdamp ticks.
                if (needdamp)          //开启废液回收
                {
                    try
                    {
                        App.nSignalrType = 12;
                        AgriIot.App.SignalrConnectionStart();
                        needdamp = false;
                        return true;
                    }
                    catch (Exception exp)
                    {

                    }
                }
                else
                {
                    needdamp = true;
                    try
                    {
                        App.nSignalrType = 30;
                        AgriIot.App.SignalrConnectionStart();
                        
                    }
                    catch (Exception exp)
                    {

                    }
                    return generation == timerGeneration;
                }
                // Reached only when the type-12 start throws, which ends this timer.
                return false;
            });

            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Checked first, so a batch left over from an earlier appearance stops within a
                // second.
                if (generation != timerGeneration)
                {
                    return false;
                }
                if (isOpen == true &&  needControlFlag)
                {
                    // Cleared before the frame is built, so one tap produces at most one send,
                    // even if sending throws.
                    needControlFlag = false;
                    try
                    {
                        EleAutomationHardControlModel data = new EleAutomationHardControlModel();
                        // The model is filled from DeviceInfo; REGUID is left empty and CODE and
                        // MODETYPE are fixed.
                        data.Steup = DeviceInfo.SetUp;
                        data.AutoHandleControl = DeviceInfo.AutoHandleControl;
                        data.BoolLamp = DeviceInfo.BoolLamp;
                        data.NormalModel = DeviceInfo.NormalModel;
                        data.EquipmentDeatilGuId = DeviceInfo.EquipmentDeatilGuId;
                        data.REGUID = "";
                        data.CODE = "ControlCode";
                        data.MODETYPE = 0;

                        // 发送数据的json格式字符串
                        StringBuilder sendData = new StringBuilder("");
                        // Six fields joined by "##": the fixed key string, "29", two empty fields,
                        // the serialized model and an empty last field.
                        sendData.Append("AuthKey1");
                        sendData.Append("##");
                        sendData.Append("29");
                        sendData.Append("##");
                        sendData.Append("");
                        sendData.Append("##");
                        sendData.Append("");
                        sendData.Append("##");
                        sendData.Append(Newtonsoft.Json.JsonConvert.SerializeObject(data));
                        sendData.Append("##");
                        sendData.Append("");

                        AgriIot.App.SignalrConnectionSend(sendData.ToString());
                        
                        return true;
                    }
                    catch (Exception exp)
                    {

                    }
                }
                else
                {
                    return true;
                }
                // Every path returns true, so this timer ends only through the generation check.
                return true;
            });

            
            
        }

        private Task<bool> ShowInfoAsync()
        {
            // Fetches the device record from _restapi only while RealTimeData_item is empty.
            // Otherwise it returns a task that completes with true, so callers can await either
            // case.
            var msgTask = RealTimeData_item.Count == 0 ? _restapi.GetDeviceInfoById(App.Identity, DeviceInfo.EquipmentDeatilGuId) : Task.Run(() => true);
            return msgTask;
        }

        /// <summary>
        /// The address is the web root from _restapi plus a snapshotCapture query that carries
        /// EquipmentDeatilGuId.
        /// </summary>
        private void Set_Url()
        {
            //设置url,将设备ID传递到前台,用于开启摄像头
            cus_wkview.Url = _restapi.EnvroMentCoreWeb + "snapshotCapture?deviceId=" + DeviceInfo.EquipmentDeatilGuId;
        }

        //返回主页
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Because the one-shot keep-alive timer returns needTimeFenceWarn, clearing it here
            // also stops that timer if it is still pending.
            needTimeFenceWarn = false;
            needAlertSound = false;
            PubMethod.StopTts();
            this.Navigation.PopAsync();
        }

        //设备更多信息
        private void IbtnMore_Click(object sender, EventArgs e)
        {
            try
            {
                // Skipped when the record has no id. An id that is not a GUID makes the Guid
                // constructor throw, and the empty catch swallows it, so the tap then does
                // nothing.
                if (DeviceInfo.EquipmentDeatilGuId != null)
                {
                    DependencyService.Register<HomeServices.IDevicemessageService>();
                    HomeServices.IDevicemessageService service = DependencyService.Get<HomeServices.IDevicemessageService>();
                    service.AutoHardDevice(new System.Guid(DeviceInfo.EquipmentDeatilGuId));
                }
            }
            catch (Exception exp)
            {

            }
        }




        //更多数据顶部左侧标题点击触发，将隐藏阈值设置界面的显示
        private void Title_page_Clicked(object sender, EventArgs e)
        {
            // Hides all three mode panels and both entry fields before switching the data type.
            Entry_Sufeiji.IsVisible = false;
            Entry_Wateramount.IsVisible = false;
            grid_auto.IsVisible = false;
            grid_water.IsVisible = false;
            grid_shuifeiji.IsVisible = false;
            TapGestureRecognizer ti = sender as TapGestureRecognizer;
            try
            {
                // The Confirm button carries the tapped item so its click handler can read it. A
                // sender that is not a TapGestureRecognizer leaves ti null, and the exception here
                // is swallowed.
                Entry_Confirm.CommandParameter = ti.BindingContext;
            }
            catch (Exception error)
            {

            }

            // Resets every type button to black on white except the first, which keeps its current
            // colours.
            for (int i = 0; i < typelistview.Count; i++)
            {
                if (i != 0)
                {
                    typelistview[i].BackgroundColor = Color.White;
                    typelistview[i].TextColor = Color.Black;
                }
            }
            type_listview.ItemsSource = null;
            if (ti.BindingContext != null)
            {
                MoreViewData viewData = ti.BindingContext as MoreViewData;
                if (viewData != null)
                {
                    // Loads by EquipmentTypeId, the item's EquipmentType and the gesture's
                    // CommandParameter, which sits where Jump_Clicked passes the device id, over
                    // HistoryTime.
                    IEnumerable<MoreViewData> List = _restapi.GetMoreViewInfoAsync(EquipmentTypeId, viewData.EquipmentType, ti.CommandParameter.ToString(), HistoryTime);
                    type_listview.ItemsSource = List;
                    FirstLoad = false;//第一次加载为否，避免切换数据类型时就触发选中改变
                    currentType = viewData.EquipmentType;//当前浏览的类型
                }
            }
        }

        //点击跳转
        private void Jump_Clicked(object sender, EventArgs e)
        {
            Entry_Sufeiji.IsVisible = false;
            Entry_Wateramount.IsVisible = false;
            grid_auto.IsVisible = false;
            grid_water.IsVisible = false;
            grid_shuifeiji.IsVisible = false;
            pop_view.IsVisible = false;
            ((Button)sender).BackgroundColor = Color.FromHex("#3897F0");
            ((Button)sender).TextColor = Color.White;
            // The tapped button's text is the data type. Buttons with that same text keep their
            // colours, and all others are reset.
            String TypeString = (sender as Button)?.Text?.ToString();

            for (int i = 0; i < typelistview.Count; i++)
            {
                if (typelistview[i].Text != TypeString)
                {
                    typelistview[i].BackgroundColor = Color.White;
                    typelistview[i].TextColor = Color.Black;
                }
            }

            type_listview.ItemsSource = null;
            // Unlike Title_page_Clicked, both the type id and the device id come from DeviceInfo
            // here.
            IEnumerable<MoreViewData> List = _restapi.GetMoreViewInfoAsync(DeviceInfo.EquipmentTypeId, TypeString, DeviceInfo.EquipmentDeatilGuId, HistoryTime);
            type_listview.ItemsSource = List;
            FirstLoad = false;//第一次加载为否，避免切换数据类型时就触发选中改变
            currentType = TypeString;//当前浏览的类型
        }
        //更多界面隐藏背景触发
        void SlBackground_Tapped(System.Object sender, System.EventArgs e)
        {
            pop_view.IsVisible = false;
        }
        private void Select_Model_Tapped(object sender, EventArgs e)
        {
            pop_view.IsVisible = true;
        }
        public void Select_CommandBinding(object sender, EventArgs e)
        {
            grid_auto.IsVisible = false;
            grid_water.IsVisible = false;
            grid_shuifeiji.IsVisible = false;
            Entry_Sufeiji.IsVisible = false;
            Entry_Wateramount.IsVisible = false;
            // CommandParameter picks the mode: "1" shows the manual/auto grid, "2" the irrigation
            // grid and its entry, "3" the fertigation grid and its entry. Any other value leaves
            // every panel hidden.
            string str = (sender as TapGestureRecognizer).CommandParameter.ToString();

            // NormalModel is set true for every choice, including unknown ones; only "1" also sets
            // AutoHandleControl.
            data.NormalModel = true;
            if (str.Equals("1"))
            {
                data.AutoHandleControl = true;
                grid_auto.IsVisible = true;
            }
            else if (str.Equals("2"))//灌溉
            {
                grid_water.IsVisible = true;
                

                Entry_Wateramount.IsVisible = true;
            }
            else if(str.Equals("3")){
                grid_shuifeiji.IsVisible = true;
                
                Entry_Sufeiji.IsVisible = true;
            }
        }
        // 开关控制
        private void Switch_Toggled(object sender, EventArgs e)
        {
            // Flips BoolLamp and raises needControlFlag. The 1-second timer sends a control frame
            // on its next tick, but only while isOpen is true, and the flag stays raised until
            // then.
            if (data.BoolLamp)
            {
                data.BoolLamp = false;
            }
            else
            {
                data.BoolLamp = true;
            }
            needControlFlag = true;
        }
        //LoadHistoryData用0或1区分：0-温度值，1-占空比
        private void Grid_Tapped_TemplateLoad(object sender, System.EventArgs e)
        {
            //将filter设置为others
            TabBar.ClearSelectedFilter();
            TabBar.SetFilterOthers();
            LoadHistoryData(1);
        }
         private async void LoadHistoryData(int temperature)
        {
            // is_loadFinished stays false for the whole load, and the finally block resets it even
            // when a fetch throws.
            is_loadFinished = false;
            
            // Ensures the device record is fetched, if none is cached, before history is
            // requested.
            await ShowInfoAsync();
            //获取历史数据
            var key = Identity.MallIdEntity.DeviceId(EquipmentTypeId);
            var TypeString = "";
            try
            {
                // The call fills TypeString, which supplies the current type when none has been
                // chosen yet. A null list leaves the view and the button colours unchanged.
                IEnumerable<MoreViewData> List = await GetMoreViewHistoryInfo(key, FirstLoad, currentType, ref TypeString); // 这里返回每一个当前设备的各项参数数据
                if (List != null)
                {
                    type_listview.ItemsSource = null;
                    type_listview.ItemsSource = List;

                    if (string.IsNullOrEmpty(currentType)) currentType = TypeString;
                    // Only the first comma-separated part is matched against button text. For
                    // example, "A,B" highlights the button titled "A" and resets the rest.
                    string[] typeSplit = currentType.Split(',');

                    for (int j = 0; j < typelistview.Count; j++)
                    {
                        if (typelistview[j].Text == typeSplit[0])
                        {
                            typelistview[j].BackgroundColor = Color.FromHex("#3897F0");
                            typelistview[j].TextColor = Color.White;
                        }
                        else
                        {
                            typelistview[j].BackgroundColor = Color.White;
                            typelistview[j].TextColor = Color.Black;
                        }
                    }
                }


            }
            catch (Exception exp) { }
            finally
            {
                // Runs after success, a null list or a swallowed exception alike.
                is_loadFinished = true;
            }
        }

        //界面布局
        private void InitializeComponent()
        {
            string platform = Xamarin.Forms.Device.RuntimePlatform;
            bool isMobile = platform == Xamarin.Forms.Device.Android || platform == Xamarin.Forms.Device.iOS;

            // 资源
            Resources = new ResourceDictionary();

            Style labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            labelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add(labelStyle);

            Style imageStyle = new Style(typeof(Image));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new Color(0, 0, 0, 0) });
            Resources.Add(imageStyle);

            DataTemplate nomalTemplate = new DataTemplate(CreateNomalTemplateView);
            Resources.Add("nomalTemplate", nomalTemplate);
            DataTemplate boollampImageTemplate = new DataTemplate(CreateBoolLampImageTemplateView);
            Resources.Add("boollampImageTemplate", boollampImageTemplate);
            DataTemplate writeTemplate = new DataTemplate(CreateWriteTemplateView);
            Resources.Add("writeTemplate", writeTemplate);

            DantongdaoDRANORODataTemplateSelector dantongdaoDataTemplateSelector = new DantongdaoDRANORODataTemplateSelector();
            dantongdaoDataTemplateSelector.NormalTemplate = nomalTemplate;
            dantongdaoDataTemplateSelector.WriteTemplate = writeTemplate;
            dantongdaoDataTemplateSelector.BoolLampImageTemplate = boollampImageTemplate;
            Resources.Add("dantongdaoDataTemplateSelector", dantongdaoDataTemplateSelector);

            // 标题栏
            Grid titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            StackLayout backStack = new StackLayout();
            Grid.SetRow(backStack, 0);
            Grid.SetColumn(backStack, 0);
            TapGestureRecognizer backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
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
                Text = "温室大棚",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(lblTitle, 0);
            Grid.SetColumn(lblTitle, 1);
            titleGrid.Children.Add(lblTitle);

            StackLayout moreStack = new StackLayout();
            Grid.SetRow(moreStack, 0);
            Grid.SetColumn(moreStack, 2);
            TapGestureRecognizer moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            moreTap.Tapped += IbtnMore_Click;
            moreStack.GestureRecognizers.Add(moreTap);
            moreStack.Children.Add(new Image
            {
                Source = "more.png",
                Scale = 0.7,
                BackgroundColor = new Color(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(moreStack);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // 主体
            AbsoluteLayout rootLayout = new AbsoluteLayout();

            StackLayout mainStack = new StackLayout { Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            cus_wkview = new CustomWKWebView { HeightRequest = 200 };
            mainStack.Children.Add(cus_wkview);

            ScrollView scrollView = new ScrollView();

            Stack_Layout = new StackLayout
            {
                BackgroundColor = Color.White,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 20)
            };

            CollectionView dataView = new CollectionView
            {
                ItemsLayout = new GridItemsLayout(3, ItemsLayoutOrientation.Vertical),
                ItemSizingStrategy = ItemSizingStrategy.MeasureAllItems,
                Margin = new Thickness(8),
                HeightRequest = isMobile ? 410 : -1,
                BackgroundColor = Color.FromHex("#F5F5F5"),
                ItemTemplate = dantongdaoDataTemplateSelector
            };
            dataView.SetBinding(ItemsView.ItemsSourceProperty, "NormalModel");
            Stack_Layout.Children.Add(dataView);

            stack_control = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };

            // 手自动控制
            grid_auto = new Grid
            {
                ColumnSpacing = 0,
                Margin = new Thickness(8, 0, 8, 8),
                Padding = new Thickness(6, 0, 0, 0)
            };
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_auto.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            TapGestureRecognizer switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            switchTap.Tapped += Switch_Toggled;
            grid_auto.GestureRecognizers.Add(switchTap);

            Label autoNameLabel = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(autoNameLabel, 0);
            autoNameLabel.SetBinding(Label.TextProperty, "AutoHandleControl.Name");
            grid_auto.Children.Add(autoNameLabel);

            Label autoStateLabel = new Label
            {
                FontSize = 15,
                HorizontalTextAlignment = TextAlignment.End,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(autoStateLabel, 1);
            autoStateLabel.SetBinding(Label.TextProperty, "AutoHandleControl.BoolLamp");
            grid_auto.Children.Add(autoStateLabel);

            Switch autoSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Center,
                Scale = platform == Xamarin.Forms.Device.Android ? 1.5 : platform == Xamarin.Forms.Device.iOS ? 1.1 : 1,
                OnColor = Color.FromHex("#32AC38"),
                ThumbColor = Color.FromHex("#B0C4DE")
            };
            Grid.SetColumn(autoSwitch, 2);
            autoSwitch.SetBinding(Switch.IsToggledProperty, "AutoHandleControl.BooleanValue");
            grid_auto.Children.Add(autoSwitch);
            stack_control.Children.Add(grid_auto);

            // 自动运行模式
            grid_auto_model = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#F5F5F5"),
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(6, 0, 0, 0)
            };
            grid_auto_model.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_auto_model.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_auto_model.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            TapGestureRecognizer modelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            modelTap.Tapped += Select_Model_Tapped;
            grid_auto_model.GestureRecognizers.Add(modelTap);

            Label modelTitleLabel = new Label
            {
                Text = "自动运行模式",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                TextColor = Color.Black
            };
            Grid.SetRow(modelTitleLabel, 0);
            Grid.SetColumn(modelTitleLabel, 0);
            grid_auto_model.Children.Add(modelTitleLabel);

            StackLayout modelStack = new StackLayout { HeightRequest = 50, BackgroundColor = Color.LightGray };
            Grid.SetRow(modelStack, 0);
            Grid.SetColumn(modelStack, 1);
            Grid modelGrid = new Grid { HeightRequest = 48 };
            modelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            modelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 20 });
            lbl_model = new Label
            {
                Text = "温度联动",
                TextColor = Color.Green,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(lbl_model, 0);
            modelGrid.Children.Add(lbl_model);
            Image arrowImage = new Image
            {
                Source = "arrows_down.png",
                WidthRequest = 20,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(arrowImage, 1);
            modelGrid.Children.Add(arrowImage);
            modelStack.Children.Add(modelGrid);
            grid_auto_model.Children.Add(modelStack);
            stack_control.Children.Add(grid_auto_model);

            // 温度联动
            grid_damp = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#F5F5F5"),
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(6, 0, 6, 0)
            };
            grid_damp.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_damp.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_damp.RowDefinitions.Add(new RowDefinition { Height = 40 });
            grid_damp.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_damp.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            Label upperLabel = new Label
            {
                Text = "开启温度上限",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                TextColor = Color.Black
            };
            Grid.SetRow(upperLabel, 0);
            Grid.SetColumn(upperLabel, 0);
            grid_damp.Children.Add(upperLabel);

            Label lowerLabel = new Label
            {
                Text = "关闭温度下限",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 14,
                TextColor = Color.Black
            };
            Grid.SetRow(lowerLabel, 1);
            Grid.SetColumn(lowerLabel, 0);
            grid_damp.Children.Add(lowerLabel);

            StackLayout upperBorder = new StackLayout { BackgroundColor = Color.Gray };
            Grid.SetRow(upperBorder, 0);
            Grid.SetColumn(upperBorder, 1);
            StackLayout upperBox = new StackLayout { BackgroundColor = Color.White, HeightRequest = 50 };
            upperBox.Children.Add(new Label { Text = "35", VerticalTextAlignment = TextAlignment.Center });
            upperBorder.Children.Add(upperBox);
            grid_damp.Children.Add(upperBorder);

            StackLayout lowerBorder = new StackLayout { BackgroundColor = Color.Gray };
            Grid.SetRow(lowerBorder, 1);
            Grid.SetColumn(lowerBorder, 1);
            StackLayout lowerBox = new StackLayout { BackgroundColor = Color.White, HeightRequest = 50 };
            lowerBox.Children.Add(new Label { Text = "70", VerticalTextAlignment = TextAlignment.Center });
            lowerBorder.Children.Add(lowerBox);
            grid_damp.Children.Add(lowerBorder);

            StackLayout dampStartStack = new StackLayout { BackgroundColor = Color.Green };
            Grid.SetRow(dampStartStack, 2);
            Grid.SetColumn(dampStartStack, 0);
            Grid.SetColumnSpan(dampStartStack, 2);
            dampStartStack.Children.Add(new Label
            {
                Text = "开始执行",
                TextColor = Color.White,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            grid_damp.Children.Add(dampStartStack);
            stack_control.Children.Add(grid_damp);

            // 灌溉
            grid_water = new Grid
            {
                IsVisible = false,
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#F5F5F5"),
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(6, 0, 0, 0)
            };
            grid_water.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_water.RowDefinitions.Add(new RowDefinition { Height = 40 });
            grid_water.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_water.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            Label waterTimeLabel = new Label
            {
                Text = "灌溉时长",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                TextColor = Color.Black
            };
            Grid.SetRow(waterTimeLabel, 0);
            Grid.SetColumn(waterTimeLabel, 0);
            grid_water.Children.Add(waterTimeLabel);

            StackLayout waterBorder = new StackLayout { BackgroundColor = Color.Gray };
            Grid.SetRow(waterBorder, 0);
            Grid.SetColumn(waterBorder, 1);
            StackLayout waterBox = new StackLayout { BackgroundColor = Color.White, HeightRequest = 50 };
            waterBox.Children.Add(new Label { Text = "70", VerticalTextAlignment = TextAlignment.Center });
            waterBorder.Children.Add(waterBox);
            grid_water.Children.Add(waterBorder);

            StackLayout waterStartStack = new StackLayout { BackgroundColor = Color.Green };
            Grid.SetRow(waterStartStack, 1);
            Grid.SetColumn(waterStartStack, 0);
            Grid.SetColumnSpan(waterStartStack, 2);
            waterStartStack.Children.Add(new Label
            {
                Text = "开始执行",
                TextColor = Color.White,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            grid_water.Children.Add(waterStartStack);
            stack_control.Children.Add(grid_water);

            // 水肥机
            grid_shuifeiji = new Grid
            {
                IsVisible = false,
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#F5F5F5"),
                Margin = new Thickness(8, 0, 8, 0),
                Padding = new Thickness(6, 0, 0, 0)
            };
            grid_shuifeiji.RowDefinitions.Add(new RowDefinition { Height = 50 });
            grid_shuifeiji.RowDefinitions.Add(new RowDefinition { Height = 40 });
            grid_shuifeiji.RowDefinitions.Add(new RowDefinition { Height = 40 });
            grid_shuifeiji.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid_shuifeiji.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            Label amountLabel = new Label
            {
                Text = "水肥量",
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                TextColor = Color.Black
            };
            Grid.SetRow(amountLabel, 0);
            Grid.SetColumn(amountLabel, 0);
            grid_shuifeiji.Children.Add(amountLabel);

            StackLayout amountBorder = new StackLayout { BackgroundColor = Color.Gray };
            Grid.SetRow(amountBorder, 0);
            Grid.SetColumn(amountBorder, 1);
            StackLayout amountBox = new StackLayout { BackgroundColor = Color.White, HeightRequest = 50 };
            amountBox.Children.Add(new Label { Text = "70", VerticalTextAlignment = TextAlignment.Center });
            amountBorder.Children.Add(amountBox);
            grid_shuifeiji.Children.Add(amountBorder);

            Label wasteResetLabel = new Label { BackgroundColor = Color.White, Text = "废液统计清零" };
            Grid.SetRow(wasteResetLabel, 1);
            Grid.SetColumn(wasteResetLabel, 0);
            grid_shuifeiji.Children.Add(wasteResetLabel);

            Label amountResetLabel = new Label { BackgroundColor = Color.White, Text = "水肥量统计清零" };
            Grid.SetRow(amountResetLabel, 1);
            Grid.SetColumn(amountResetLabel, 1);
            grid_shuifeiji.Children.Add(amountResetLabel);

            StackLayout shuifeijiStartStack = new StackLayout { BackgroundColor = Color.Green };
            Grid.SetRow(shuifeijiStartStack, 2);
            Grid.SetColumn(shuifeijiStartStack, 0);
            Grid.SetColumnSpan(shuifeijiStartStack, 2);
            shuifeijiStartStack.Children.Add(new Label
            {
                Text = "开始执行",
                TextColor = Color.White,
                FontSize = 16,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            });
            grid_shuifeiji.Children.Add(shuifeijiStartStack);
            stack_control.Children.Add(grid_shuifeiji);

            Stack_Layout.Children.Add(stack_control);
            scrollView.Content = Stack_Layout;
            mainStack.Children.Add(scrollView);
            rootLayout.Children.Add(mainStack);

            // 遮罩背景
            bgStack = new StackLayout
            {
                IsVisible = false,
                BackgroundColor = Color.FromHex("#AA000000")
            };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            TapGestureRecognizer backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView
            {
                IsVisible = false,
                CornerRadius = 2
            };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.2));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            // 数据输入弹窗
            pop_view = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(pop_view, new Rectangle(0.5, 0.3, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(pop_view, AbsoluteLayoutFlags.All);

            Grid popGrid = new Grid { RowSpacing = 0, VerticalOptions = LayoutOptions.CenterAndExpand };
            popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            popGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            popGrid.RowDefinitions.Add(new RowDefinition { Height = 48 });

            Label inputTitleLabel = new Label
            {
                Margin = new Thickness(0, 0, 0, 8),
                Text = "请输入数据",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Black,
                FontSize = 16,
                VerticalTextAlignment = TextAlignment.Start
            };
            Grid.SetRow(inputTitleLabel, 0);
            popGrid.Children.Add(inputTitleLabel);

            Entry_Number = new CustomEntry
            {
                Margin = new Thickness(10, 0, 10, 0),
                HorizontalTextAlignment = TextAlignment.Center,
                PlaceholderColor = Color.FromHex("#BABABA"),
                FontSize = 16
            };
            Grid.SetRow(Entry_Number, 1);
            popGrid.Children.Add(Entry_Number);

            StackLayout buttonStack = new StackLayout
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
                BackgroundColor = Color.FromHex("#3897F0"),
                TextColor = Color.White
            };
            Entry_Confirm.Clicked += Button_Clicked;
            buttonStack.Children.Add(Entry_Confirm);

            Entry_Cancel = new Button
            {
                WidthRequest = 80,
                Margin = new Thickness(10, 0, 0, 0),
                Text = "取消",
                BackgroundColor = Color.FromHex("#3897F0"),
                TextColor = Color.White
            };
            Entry_Cancel.Clicked += Button_Clicked;
            buttonStack.Children.Add(Entry_Cancel);

            popGrid.Children.Add(buttonStack);
            pop_view.Children.Add(popGrid);
            rootLayout.Children.Add(pop_view);

            // 数据类型列表
            stack_list = new StackLayout
            {
                IsVisible = false,
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutBounds(stack_list, new Rectangle(0.5, 0.3, 0.8, 0.3));
            AbsoluteLayout.SetLayoutFlags(stack_list, AbsoluteLayoutFlags.All);

            type_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 45,
                ItemTemplate = new DataTemplate(CreateTypeListCell)
            };
            type_listview.ItemSelected += DataType_listView_ItemSelected;
            stack_list.Children.Add(type_listview);
            rootLayout.Children.Add(stack_list);

            Content = rootLayout;
        }
    }
}
