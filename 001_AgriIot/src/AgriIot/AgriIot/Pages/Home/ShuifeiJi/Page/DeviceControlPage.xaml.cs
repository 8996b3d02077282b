/*
 * Shows the user's devices under a horizontal strip of lands that filters them, and sends taps on
 * list rows to delete, rename, detail and query pages. The page is built in code: a template
 * selector picks one of twelve row templates for each device, and each row is a dictionary read by
 * keys such as "dev_SN", "user_device_Id" and "device_desc_Id". When the page appears, the land
 * request and the full device request start together. Selecting a land replaces the list with that
 * land's devices, and clearing the selection reloads the full list.
 */
using AgriIot.Common;
using AgriIot.Common.Http;
using AgriIot.Common.Sqlite;
using AgriIot.Common.View;
using AgriIot.Models;
using AgriIot.Pages.Home.Torraria.DMX;
using AgriIot.Pages.Home.Torraria.View;
using AgriIot.Pages.Home.Nortevia.RainFall.V2;
using AgriIot.Pages.Setting;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Created in InitializeComponent, so the constructor must run it before OnAppearing uses
        /// these controls.
        /// </summary>
        private Label lblTitle;
        private CollectionView type_lands;
        private ListView lvw_devices;

        public DeviceControlPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the whole page in code: an implicit 14-point Label style, twelve row templates
        /// whose loaders receive this page as root, a selector holding them all that serves as the
        /// ListView's ItemTemplate, a title bar whose left cell pops the page, and a horizontal
        /// single-select land strip wired to Device_type_SelectionChanged.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14d });
            resources.Add(labelStyle);

            var diancifaTemplate = new DataTemplate(new DiancifaTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("diancifaTemplate", diancifaTemplate);
            var shuangkongDDF = new DataTemplate(new ShuangkongDdfTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("shuangkongDDF", shuangkongDDF);
            var shuangkongDCF = new DataTemplate(new ShuangkongDcfTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("shuangkongDCF", shuangkongDCF);
            var wuxianDDF = new DataTemplate(new WuxianDdfTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("wuxianDDF", wuxianDDF);
            var shuibiaoCGQ = new DataTemplate(new ShuibiaoCgqTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("shuibiaoCGQ", shuibiaoCGQ);
            var normalDevice = new DataTemplate(new NormalDeviceTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("normalDevice", normalDevice);
            var cjTypeCGL = new DataTemplate(new CjTypeCglTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("cjTypeCGL", cjTypeCGL);
            var rainFallTemplate = new DataTemplate(new RainFallTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("rainFallTemplate", rainFallTemplate);
            var dampyaliFankuiTemplate = new DataTemplate(new DampYaliFankuiTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("dampyaliFankuiTemplate", dampyaliFankuiTemplate);
            var soilNPKTempDampSoilTemplate = new DataTemplate(new SoilNpkTempDampSoilTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("soilNPKTempDampSoilTemplate", soilNPKTempDampSoilTemplate);
            var fourTempDampTemplate = new DataTemplate(new FourTempDampTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("fourTempDampTemplate", fourTempDampTemplate);
            var sixTempDampTemplate = new DataTemplate(new SixTempDampTemplateLoader { root = this }.LoadDataTemplate);
            resources.Add("sixTempDampTemplate", sixTempDampTemplate);

            var deviceDataTemplateSelector = new DeviceControlDataTemplateSelector
            {
                DiancifaDataTemplate = diancifaTemplate,
                ShuangKongDDFDataTemplate = shuangkongDDF,
                ShuangKongDCDataTemplate = shuangkongDCF,
                WuXianDDFDataTemplate = wuxianDDF,
                ShuiBiaoCGQDataTemplate = shuibiaoCGQ,
                NormalDataTemplate = normalDevice,
                DampYePHYaliDataTemplate = cjTypeCGL,
                RainFallDataTemplate = rainFallTemplate,
                DampYaliFankuiDataTemplate = dampyaliFankuiTemplate,
                SoilNPKTempDampSoilDataTemplate = soilNPKTempDampSoilTemplate,
                FourTempDampDataTemplate = fourTempDampTemplate,
                SixTempDampDataTemplate = sixTempDampTemplate
            };
            resources.Add("deviceDatalateSelector", deviceDataTemplateSelector);
            Resources = resources;

            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            var backLayout = new StackLayout();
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
            titleGrid.Children.Add(backLayout, 0, 0);

            lblTitle = new Label
            {
                Text = "设备管理",
                TextColor = Color.White,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            titleGrid.Children.Add(lblTitle, 1, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var rootLayout = new StackLayout();

            type_lands = new CollectionView
            {
                Margin = new Thickness(10, 10, 10, 0),
                ItemSizingStrategy = ItemSizingStrategy.MeasureFirstItem,
                BackgroundColor = new Color(0, 0, 0, 0),
                ItemsLayout = LinearItemsLayout.Horizontal,
                HeightRequest = 45,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(new LandItemTemplateLoader { root = this }.LoadDataTemplate)
            };
            type_lands.SelectionChanged += Device_type_SelectionChanged;
            rootLayout.Children.Add(type_lands);

            var listLayout = new StackLayout();
            AbsoluteLayout.SetLayoutBounds(listLayout, new Rectangle(0, 1, 1, 1));
            AbsoluteLayout.SetLayoutFlags(listLayout, AbsoluteLayoutFlags.All);

            lvw_devices = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = deviceDataTemplateSelector,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.Single
            };
            lvw_devices.ItemSelected += LvwPoints_ItemSelected;
            listLayout.Children.Add(lvw_devices);
            rootLayout.Children.Add(listLayout);

            Content = rootLayout;
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so the page can only be left through
        /// the title-bar tap in IbtnBack_Click.
        /// </summary>
        protected override bool OnBackButtonPressed() => true;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so the land request runs alongside LoadDatas below.
            LoadLables();
            await LoadDatas();
        }

        private async void LoadLables()
        {
            lblTitle.Text = "设备管理";
            var lands = await HttpUnity.GetData<List<Lands>>("GetLands", HttpParameter.Get().Add("userId", ApiConfig.userId));
            // With a null or empty result the strip keeps its previous items.
            if(lands.result != null && lands.result.Count > 0)
            {
                // Clearing first keeps repeated appearances from stacking duplicate entries; the
                // entry with LandID -1 is prepended ahead of the real lands.
                ListLands.Clear();
                ListLands.Add(new Lands { LandID = -1, Title = "全部" });
                ListLands.AddRange(lands.result);
                type_lands.ItemsSource = ListLands;
                // Selecting it raises SelectionChanged, which then requests devices for LandID -1.
                type_lands.SelectedItem = ListLands[0];
            }
        }

        /// <summary>
        /// Backing list for the land strip, reused across appearances.
        /// </summary>
        List<Lands> ListLands = new List<Lands>();

        private async Task LoadDatas()
        {
            var responder = await HttpUnity.GetData<DeviceControlGroupModel>("GetDeviceData", HttpParameter.Get().Add("userId", ApiConfig.userId));
            // A missing response or result leaves ItemsSource null through the null-conditional
            // chain.
            lvw_devices.ItemsSource = responder?.result?.dataLists;
        }

        private async void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listview = lvw_devices;

            // An empty selection falls back to the unfiltered device list.
            if(e.CurrentSelection.Count == 0)
            {
                await LoadDatas();
                return;

            }
            var item = (Lands)e.CurrentSelection[0];
            // Emptied first so the previous land's rows are not shown while the request is
            // pending.
            listview.ItemsSource = new List<object>();
            var responder = await HttpUnity.GetData<List<Dictionary<string, object>>>("selectDevice", HttpParameter.Get().Add("lands", item.LandID));

            var datas = await HttpUnity.GetData<DeviceControlGroupModel>("GetDeviceData", HttpParameter.Get().Add("userId", ApiConfig.userId));
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("dataLists", responder.result);
            dic.Add("dev_info", datas.result.dev_info);
            datas.result.dataLists = dic;

            listview.ItemsSource = responder?.result;
        }

        private async void DeleteBtn_Clicked(object sender, EventArgs e)
        {
            var data = ((Xamarin.Forms.Button)sender).BindingContext;
            var result = await App.Current.MainPage.DisplayAlert("", "确定要删除吗?", "确定", "取消");
            if(result)
            {
                // 删除设备的实现
                Dictionary<string, object> map = (Dictionary<string, object>)data;
                // The id arrives as a JsonElement; it is read as a 64-bit integer and turned into
                // an int through its string form, e.g. 42L → "42" → 42.
                var user_device_id = int.Parse(((JsonElement)map["user_device_Id"]).GetInt64() + "");
                HttpResponseMessage result_result = await HttpUnity.Post("deleteDevice", HttpParameter.Get().Add("user_device_Id", user_device_id));
                // Reloads the unfiltered list afterwards, whichever land is selected.
                await LoadDatas();
            }

        }


        public async void Lvw_UpdateListItems(Object sender, EventArgs e)
        {
            var image = (Image)sender;
            var data = image.BindingContext;
            Dictionary<string, object> map = (Dictionary<string, object>)data;
            // The type comes from DevicType.GetDevciceType for the numeric device_desc_Id; types
            // without a case below push no page.
            var deviceType = DevicType.GetDevciceType(int.Parse(((JsonElement)map["device_desc_Id"]).GetInt64() + ""));
            var dev_sn = ((JsonElement)map["dev_SN"]).GetString();
            // A leading q or v in either case is dropped, e.g. "Q1234" → "1234"; this trimmed
            // serial goes to the first and third pages only, while both pages in the 探测器 branch
            // get the untrimmed dev_SN and an id parsed from its string form.
            if(dev_sn != null && (dev_sn.ToLower().StartsWith("q") || dev_sn.ToLower().StartsWith("v")))
            {
                dev_sn = dev_sn.Substring(1, dev_sn.Length - 1);
            }
            switch(deviceType.type_info)
            {
                case TypeInfonType.InfonType.追溯机:
                    await Navigation.PushAsync(new TorrariaZhuisuji(dev_sn, (int)((JsonElement)map["user_device_Id"]).GetInt64())); //追溯机
                    break; ;
                case TypeInfonType.InfonType.电磁阀:
                    await Navigation.PushAsync(new DiancifaPage(map)); //打开nb211的阀门
                    break;
                case TypeInfonType.InfonType.称重传感器:
                    await Navigation.PushAsync(new ChengzhongzhuangErzhi(dev_sn,
                        (int)((JsonElement)map["user_device_Id"]).GetInt64())); //称重传感器
                    break;
                case TypeInfonType.InfonType.探测器:

                    var typeInt = int.Parse(((JsonElement)map["device_desc_Id"]).GetInt64() + "");
                    // Within this type the raw device_desc_Id picks the page: 35 gets its own
                    // page, every other id the default one.
                    switch(typeInt)
                    {
                        case 35:
                            await Navigation.PushAsync(new Norteviayupengshexiangtou(
                                map["dev_SN"].ToString(), int.Parse(map["user_device_Id"].ToString()))); //视频抓拍机
                            break;
                        default:
                            await Navigation.PushAsync(new WuxianluyingjiPage(
                                    map["dev_SN"].ToString(), int.Parse(map["user_device_Id"].ToString()))); //无线路由器
                            break; ;
                    }
                    break;
            }

            return;
        }


        /// <summary>
        /// 修改设备名称
        /// </summary>
        private async void UpdateBtn_Clicked(object sender, EventArgs e)
        {
            // The sender is the tap recognizer, whose BindingContext is the row dictionary.
            var img = (TapGestureRecognizer)sender;
            var data = img.BindingContext;
            var report = data as Dictionary<string, object>;
            var deviceTypeDesc = report["device_desc_Id"].ToString();
            var device_sn = report["dev_SN"].ToString();
            // Pushed without animation, passing the description id and serial as strings.
            await Navigation.PushAsync(new DevicInfo(deviceTypeDesc, device_sn), false);
        }

        private void Changge_Click(object sender, EventArgs e)
        {
            var img = (TapGestureRecognizer)sender;
            var data = img.BindingContext;
            var report = (Dictionary<string, object>)data;
            var user_device_Id = report["user_device_Id"];
            // The id is stored in the static field before the push; Changge_Num_Query is
            // constructed with no arguments.
            AppConfig = int.Parse(user_device_Id.ToString());
            Navigation.PushAsync(new Changge_Num_Query());
        }
        /// <summary>
        /// Static, so it holds the last id set from any instance of this page.
        /// </summary>
        public static int AppConfig;//工厂能耗主页配置

        private async void IbtnBack_Click(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private void LvwPoints_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

    }
}
