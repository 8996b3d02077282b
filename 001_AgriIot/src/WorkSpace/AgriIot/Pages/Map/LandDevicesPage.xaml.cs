/*
 * Shows the land-type devices of a shared robot service in a list, with a two-column strip above
 * it that filters them by land area. The page hands itself to the service at construction.
 * UpdateData then copies the service's device collection and refills the list. Choosing value 0 in
 * the strip restores the full land list. Any other value is matched to an area ID in the user's
 * LandAreas and narrows the list to devices whose position text contains that area's coordinate
 * string.
 */
using System;
using AgriIot.Serve;
using IOTPlatform.DataServe;
using IOTPlatform.Entities;
using IOTPlatform.Models;
using IOTPlatform.Pages.Map;
using IOTPlatform.Pages.Patrol;
using IOTPlatform.Services;
using IOTPlatform.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDevicesPage : ContentPage, IDataUpdatable
    {
        #region Fields
        /// <summary>
        /// 设备列表
        /// </summary>
        internal ObservableCollection<DeviceAndPositionItem> Devices;
        /// <summary>
        /// 是否在请求数据状态
        /// </summary>
        private Boolean Isloading;
        /// <summary>
        /// 当前选中的下标
        /// </summary>
        private int selectindex;

        /// <summary>
        /// 服务端推送的信息
        /// </summary>
        private readonly AGiRobotService robotService;

        /// <summary>
        /// Supplies the LandAreas used to map a strip selection to coordinates, and is passed on to
        /// the add-map bottom sheet.
        /// </summary>
        private readonly Users user;

        private Label lbl_Title;
        private CollectionView collect_type;
        private ListView lvw_devices;
        #endregion
        public LandDevicesPage(Users _user)
        {
            InitializeComponent();
            // Preselects value 0, the "all land devices" entry. If this raises SelectionChanged,
            // the handler's 0 branch tolerates Devices still being unset.
            collect_type.SelectedItem = 0;

            user = _user;
            // Hands this page to the shared service, whose Devices collection UpdateData later
            // reads.
            robotService = AGiRobotService.GetInstance(this);
        }

        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var normalTemplate = new DataTemplate(LoadNormalTemplate);
            resources.Add("normalTemplate", normalTemplate);
            var selectTemplate = new DataTemplate(LoadSelectTemplate);
            resources.Add("selectTemplate", selectTemplate);
            var stateTemplateSelector = new PatrolDataTemplateSelector
            {
                NormalTemplate = normalTemplate,
                OnSelectedTemplate = selectTemplate
            };
            resources.Add("stateTemplateSelector", stateTemplateSelector);

            var controlTemplate = new DataTemplate(LoadControlTemplate);
            resources.Add("controlTemplate", controlTemplate);
            var sensorTemplate = new DataTemplate(LoadSensorTemplate);
            resources.Add("sensorTemplate", sensorTemplate);
            var landTemplateSelector = new LandDeviceDataTemplateSelector
            {
                ControlTemplate = controlTemplate,
                SensorTemplate = sensorTemplate
            };
            resources.Add("landTemplateSelector", landTemplateSelector);

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);
            Resources = resources;

            // 标题栏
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

            lbl_Title = new Label
            {
                Text = "",
                TextColor = Color.White,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            titleGrid.Children.Add(lbl_Title, 1, 0);

            var moreLayout = new StackLayout();
            var moreTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            moreTap.Tapped += IbtnMore_Click;
            moreLayout.GestureRecognizers.Add(moreTap);
            moreLayout.Children.Add(new Image
            {
                Source = "more.png",
                Scale = 0.7,
                BackgroundColor = new Color(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(moreLayout, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            // 内容
            var contentLayout = new StackLayout
            {
                Spacing = 5,
                BackgroundColor = Color.White
            };

            collect_type = new CollectionView
            {
                Margin = new Thickness(10, 0),
                HeightRequest = 45,
                MinimumHeightRequest = 45,
                ItemTemplate = stateTemplateSelector,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                SelectionMode = SelectionMode.Single,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    Span = 2,
                    VerticalItemSpacing = 10
                }
            };
            collect_type.SetBinding(ItemsView.ItemsSourceProperty, "ColletionDataList");
            collect_type.SelectionChanged += collect_type_SelectionChanged;
            contentLayout.Children.Add(collect_type);

            lvw_devices = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                ItemTemplate = landTemplateSelector,
                RowHeight = 90,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.Single
            };
            AbsoluteLayout.SetLayoutBounds(lvw_devices, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(lvw_devices, AbsoluteLayoutFlags.SizeProportional);
            lvw_devices.ItemSelected += ListDevice_ItemSelected;
            contentLayout.Children.Add(lvw_devices);

            Content = contentLayout;
        }

        public void UpdateData()
        {
            Devices = robotService.Devices;
            // ToList takes a snapshot, so later changes to the service collection reach the list
            // only on the next refresh. This refill shows every land device, whatever area is
            // selected.
            lvw_devices.ItemsSource = Devices.Where(m => m.DeviceType == SelectPositionType.Land).ToList();

            var rand=  new Random();
            if (Devices.Count>0)
            {
                foreach(var de in Devices)
                {
                    de.KeepState = rand.NextDouble() > 0.5 ? true : false;
                    de.ControlState = rand.NextDouble() > 0.5 ? true : false;
                }
            }
        }

        #region Events
        /// <summary>
        /// 选中项改变时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void collect_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var collection = sender as CollectionView;
            // An empty selection only scrolls the strip back to its start and leaves the list as
            // it was.
            if (e.CurrentSelection.Count() <= 0)
                collection.ScrollTo(0);
            else
            {
                var selectlocation = string.Empty;
                var lastindex = 0;
                // Selected items are cast straight to int, so the strip's items must be integer
                // IDs. When the current selection ends with null, the last value of the previous
                // selection is used instead.
                if (e.CurrentSelection.LastOrDefault() != null)
                    lastindex = (int)e.CurrentSelection.LastOrDefault();
                else
                    lastindex = (int)e.PreviousSelection.LastOrDefault();

                selectindex = lastindex;

                if (lastindex == 0)
                {
                    lvw_devices.ItemsSource = Devices?.Where(m => m.DeviceType == SelectPositionType.Land).ToList();
                    return;
                }

                // Takes the first area whose ID equals the chosen value; for example, choosing 3
                // takes the CoordinatesStr of the area with ID 3.
                foreach (var area in user.LandAreas)
                {
                    if (area.ID == lastindex)
                    {
                        selectlocation = area.CoordinatesStr;
                        break;
                    }
                }

                // Keeps land devices whose DevicePosition text contains the chosen area's
                // coordinate string.
                lvw_devices.ItemsSource = Devices.Where(m => m.DevicePosition.Contains(selectlocation) && m.DeviceType == SelectPositionType.Land).ToList();
            }
        }

        private void ListDevice_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private async void IbtnMore_Click(object sender, EventArgs e)
        {
            // Broadcasts PopBottomSheet before pushing a new add-map sheet built for the same
            // user.
            MessagingCenter.Send(this, Constants.PopBottomSheet);
            var bottomSheet = new BottomSheetView(user, BottomSheetType.AddMap);
            await PopupNavigation.Instance.PushAsync(bottomSheet);
        }
        #endregion
    }
}
