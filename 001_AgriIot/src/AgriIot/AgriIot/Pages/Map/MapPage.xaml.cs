/*
 * Shows a map of land plots and devices for a chosen group, and lets the user browse the group
 * tree, pick plots and turn device categories on or off. On the first appearance, or when
 * IsDataReUpdate is set, OnAppearing loads in order: the device-type catalogue, then the group
 * tree, which selects the first group and draws its plots, then that group's devices. The devices
 * are sorted into per-category lists in m_allDevices and drawn for each category whose bShow is
 * true. Map clicks fetch plot details into popups, and group taps change m_current and reload
 * plots and devices. While the page is visible it listens for "land" messages from LoginPage that
 * recolour a plot and may play an alert sound; OnDisappearing stops listening.
 */
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Views;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Category table for the device-type popup, keyed by the same numbers as the MapType
        /// constants, so a lookup by constant and a lookup by model.Id reach the same entry.
        /// DevCount is filled in by the device loads. bShow decides whether a category's markers
        /// are drawn, and only key 0 starts visible.
        /// </summary>
        private readonly Dictionary<int, NameImageModel> m_DeviceImageInfoDict = new Dictionary<int, NameImageModel>()
        {
            { 0,new NameImageModel() { Id = 0, Name = "阀门", Image = "icon_dcf.png" , DevCount = 0, bShow = true} },
            { 1,new NameImageModel() { Id = 1, Name = "传感器", Image = "icon_cjq.png" , DevCount = 0, bShow = false} },
            { 2,new NameImageModel() { Id = 2, Name = "气象站", Image = "icon_qxz.png" , DevCount = 0, bShow = false} },
            { 3,new NameImageModel() { Id = 3, Name = "PLC", Image = "icon_dranoro.png" , DevCount = 0, bShow = false} },
            { 4,new NameImageModel() { Id = 4, Name = "摄像头", Image = "icon_sxt.png" , DevCount = 0, bShow = false} },
            { 5,new NameImageModel() { Id = 5, Name = "首部", Image = "icon_sb.png" , DevCount = 0, bShow = false} }
        };

        /// <summary>
        /// Group whose Path drives the plot and device requests. It is set only through
        /// SetCurrentGroup, and those requests return early while it is null.
        /// </summary>
        private DevGroup m_current;

        /// <summary>
        /// Plot last picked by a map click; the details page opens for this plot.
        /// </summary>
        private CustomAMapLandItem m_currentSelectLand = null;
        /// <summary>
        /// Plots of the current group, in the order handed to MapViewDrawRegions. A plot's index
        /// here is the polygon index the map uses in click events and in OnChangedPolygonColor.
        /// </summary>
        private readonly List<CustomAMapLandItem> m_listLandData = new List<CustomAMapLandItem>();

        /// <summary>
        /// Marker lists per category key, rebuilt on each device load. The type popup shows or
        /// hides markers from these lists without making another request.
        /// </summary>
        private readonly ConcurrentDictionary<int, List<MapItem>> m_allDevices = new ConcurrentDictionary<int, List<MapItem>>();
        /// <summary>
        /// Top-level groups for the group picker; child groups are reached through each DevGroup's
        /// Children and Parent.
        /// </summary>
        private List<DevGroup> m_root = new List<DevGroup>();

        private readonly ConcurrentDictionary<int, PointDataModel> m_dictionary = new ConcurrentDictionary<int, PointDataModel>();

        /// <summary>
        /// Details of the last plot fetched by RequestLandInfo, bound into the simple and detail
        /// popups.
        /// </summary>
        private Api.Models.IotLandDetail m_currentLand = null;

        //设备类型
        private readonly List<int> m_kzlTypeList = new List<int>();
        /// <summary>
        /// Device type IDs per category, filled by RequestDeviceType and used to sort devices.
        /// These lists are only ever appended to, so a reload can add repeats; Contains lookups
        /// give the same answer with repeats.
        /// </summary>
        private readonly List<int> m_cjlTypeList = new List<int>();
        private readonly List<int> m_qxzTypeList = new List<int>();
        private readonly List<int> m_plcTypeList = new List<int>();
        private readonly List<int> m_sbTypeList = new List<int>();

        /// <summary>
        /// Keys into m_DeviceImageInfoDict and m_allDevices, one per category.
        /// </summary>
        public const int MapTypeKzlId = 0;
        public const int MapTypeCjlId = 1;
        public const int MapTypeQxzId = 2;
        public const int MapTypePLCId = 3;
        public const int MapTypeSxjId = 4;
        public const int MapTypeSbId = 5;

        /// <summary>
        /// True while the page is hidden. The message handler checks it, so an update already
        /// queued does nothing after OnDisappearing.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// When set, OnAppearing reloads all data the next time the page shows; it is reset once
        /// that reload finishes.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        /// <summary>
        /// Map click events are attached once here and stay attached for the page's lifetime,
        /// unlike the message subscription, which follows appearing and disappearing.
        /// </summary>
        public MapPage()
        {
            InitializeComponent();

            // Black overlay at 0.7 alpha, shown behind the popups.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            main_mapView.MapDoubleClicked += MapView_MapDoubleClicked;
            main_mapView.MapSingleClicked += MapView_MapSingleClicked;
            main_mapView.MarkerClicked += MapView_MarkerClicked;
        }

        /// <summary>
        /// 地图显示时，加载数据
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // m_dataLoad is 0 until the first full load completes, so later appearances skip the
            // reload unless IsDataReUpdate was set. The order matters: types must exist before
            // devices are sorted, and the group load sets m_current, whose Path the device load
            // needs.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                //初始化主地图显示
                main_mapView.MainMapLayout(true);

                await RequestDeviceType();
                //地块
                await RequestDeviceGroupAsync();
                //设备数据
                await RequestDeviceDataList();

                //数据完成更新
                IsDataReUpdate = false;
                // Volatile write, paired with the volatile read that guards the load.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            //添加设备状态改变提示
            AddNotify();
            // Cleared after subscribing so the handler accepts messages again.
            m_disposed = false;
        }

        /// <summary>
        /// 返回首页
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Closes the type popup so it is not still open when the user returns.
            ShowDeviceTypeView(false);

            // The flag makes Unsubscribe run at most once per appearance.
            if (!m_disposed)
            {
                //注销设备状态改变提示
                MessagingCenter.Unsubscribe<LoginPage, MessagePushStatus>(this, "land");
                m_disposed = true;
            }
        }

        /// <summary>
        /// Subscribes to "land" messages from LoginPage that carry a plot Id and a status value.
        /// The handler runs on the main thread under a lock on the page. It finds the plot's index
        /// in m_listLandData and recolours the polygon at that index, which works because the list
        /// order matches the drawing order.
        /// </summary>
        private void AddNotify()
        {
            //地块状态改变提示
            MessagingCenter.Subscribe<LoginPage, MessagePushStatus>(this, "land", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                int i = 0;
                                foreach (var land in m_listLandData)
                                {
                                    if (model.Id == land.Id)
                                    {
                                        land.Status = model.Value;
                                        main_mapView.OnChangedPolygonColor(i, model.Value);
                                        // Tests bit 2 of the status. Value 5 (binary 101) shifted
                                        // right by 2 gives 1, so the alert plays; value 3 (binary
                                        // 011) gives 0, so it does not.
                                        if (((model.Value >> 2) & 1) == 1)
                                        {
                                            PlayVidio();
                                        }
                                        // Stops at the first plot with a matching Id; if no plot
                                        // matches, nothing changes.
                                        break;
                                    }
                                    else
                                    {
                                        i++;
                                    }
                                }
                            }
                            catch
                            {
                                // Any failure during the update shows the generic weak-network
                                // toast.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// 标签查询地块
        /// </summary>
        private void Search_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new MapLandSearchPage());
        }

        /// <summary>
        /// 弹出设备类型列表
        /// </summary>
        private void AddLands_Clicked(object sender, EventArgs e)
        {
            ShowDeviceTypeView(true);
            // Rebuilds the list in Id order on every open, so the popup shows the current DevCount
            // and bShow values.
            dev_pop_devtype.ItemsSource = m_DeviceImageInfoDict.Values.OrderBy(item => item.Id).ToList();
        }

        /// <summary>
        /// 设备类型选择
        /// </summary>
        private void DevType_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (sender is Grid view)
            {
                if (view.BindingContext is NameImageModel model)
                {
                    // Flips visibility first, then draws or removes that category's cached markers
                    // from m_allDevices. If the category has no cached list, turning it on draws
                    // nothing.
                    model.bShow = !model.bShow;
                    m_allDevices.TryGetValue(model.Id, out List<MapItem> deviceList);
                    if (model.bShow)
                    {
                        if (deviceList != null)
                        {//显示设备图标
                            main_mapView.MapDeviceUpdate(deviceList);
                        }
                    }
                    else
                    {//隐藏设备图标
                        main_mapView.MapRemoveDeviceUpdate(deviceList);
                    }
                }
                // The popup closes after any tapped item, whether or not its binding context is a
                // category.
                ShowDeviceTypeView(false);
            }
        }

        /// <summary>
        /// 添加地块
        /// </summary>
        private void AddLand_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AddLandPage(this));
        }

        /// <summary>
        /// g获取地块组数据
        /// </summary>
        private async Task RequestDeviceGroupAsync()
        {
            try
            {
                var result = await Api.ApiClient.GetInstance().GetDeviceGroupAsync();
                // Status 0 means success, and a null Result keeps the previous tree.
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        m_root.Clear();
                        foreach (var item in result.Result)
                        {
                            DevGroup group = new DevGroup(item);
                            m_root.Add(group);
                        }
                    }
                }
                else
                {
                    // A non-zero status, like an exception below, replaces the tree with one
                    // default DevGroup, so the picker still has an entry.
                    m_root = new List<DevGroup>() { new DevGroup() };
                }
                // Selects the first top-level group and draws its plots; the caller loads the
                // devices separately.
                if (m_root.Count > 0)
                {
                    SetCurrentGroup(m_root[0]);
                    if (m_current != null)
                    {
                        await RequestMapViewLands(m_current);
                    }
                }
            }
            catch
            {
                m_root = new List<DevGroup>() { new DevGroup() };
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取设备数据
        /// </summary>
        private async Task RequestDeviceDataList()
        {
            // Fetches all devices under m_current.Path and puts each one into a single category by
            // TypeId, using the lists from RequestDeviceType. The else-if order (control,
            // collection, weather station, PLC, head unit) means a type ID found in several lists
            // goes to the first of them. Devices whose type is in none of the lists are dropped.
            try
            {
                if (m_current == null)
                {
                    return;
                }
                // Cleared first so the TryAdd calls below store this load's lists. TryAdd does not
                // overwrite an existing key, so without the clear the earlier lists would stay.
                m_allDevices.Clear();
                List<MapItem> plcList = new List<MapItem>();              //PLC
                List<MapItem> sbList = new List<MapItem>();               //首部

                List<MapItem> devicesKZL = new List<MapItem>();           //控制类
                List<MapItem> devicesCJL = new List<MapItem>();           //采集类
                List<MapItem> devicesQXZ = new List<MapItem>();           //气象站

                var result = await Api.ApiClient.GetInstance().GetMapGroupPathDevicesAsync(m_current.Path);
                if (result.Status == 0 && result.Result != null)
                {
                    foreach (var item in result.Result)
                    {
                        if (m_kzlTypeList.Count > 0 && m_kzlTypeList.Contains(item.TypeId))
                        {
                            devicesKZL.Add(new MapItem()
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                devtype = item.TypeId
                            });
                        }
                        else if (m_cjlTypeList.Count > 0 && m_cjlTypeList.Contains(item.TypeId))
                        {
                            devicesCJL.Add(new MapItem()
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                devtype = item.TypeId
                            });
                        }
                        else if (m_qxzTypeList.Count > 0 && m_qxzTypeList.Contains(item.TypeId))
                        {
                            devicesQXZ.Add(new MapItem()
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                devtype = item.TypeId
                            });
                        }
                        else if (m_plcTypeList.Count > 0 && m_plcTypeList.Contains(item.TypeId))
                        {
                            plcList.Add(new MapItem()
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                devtype = item.TypeId
                            });
                        }
                        else if (m_sbTypeList.Count > 0 && m_sbTypeList.Contains(item.TypeId))
                        {
                            sbList.Add(new MapItem()
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                devtype = item.TypeId
                            });
                        }
                    }

                    //控制类

                    m_DeviceImageInfoDict.TryGetValue(MapTypeKzlId, out NameImageModel devinfo1);
                    // For each category: store its list, set the count shown in the type popup,
                    // and draw its markers only if the category is turned on.
                    if (devinfo1 != null)
                    {
                        // This list object is the one the type popup later shows or hides.
                        m_allDevices.TryAdd(devinfo1.Id, devicesKZL);

                        devinfo1.DevCount = devicesKZL.Count;
                        if (devinfo1.bShow)
                        {
                            main_mapView.MapDeviceUpdate(devicesKZL);
                        }
                    }

                    //采集类
                    m_DeviceImageInfoDict.TryGetValue(MapTypeCjlId, out NameImageModel devinfo2);
                    if (devinfo2 != null)
                    {
                        m_allDevices.TryAdd(devinfo2.Id, devicesCJL);
                        devinfo2.DevCount = devicesCJL.Count;
                        if (devinfo2.bShow)
                        {
                            main_mapView.MapDeviceUpdate(devicesCJL);
                        }
                    }

                    //气象站
                    m_DeviceImageInfoDict.TryGetValue(MapTypeQxzId, out NameImageModel devinfo3);
                    if (devinfo3 != null)
                    {
                        m_allDevices.TryAdd(devinfo3.Id, devicesQXZ);
                        devinfo3.DevCount = devicesQXZ.Count;
                        if (devinfo3.bShow)
                        {
                            main_mapView.MapDeviceUpdate(devicesQXZ);
                        }
                    }

                    //PLC
                    m_DeviceImageInfoDict.TryGetValue(MapTypePLCId, out NameImageModel devinfo4);
                    if (devinfo4 != null)
                    {
                        m_allDevices.TryAdd(devinfo4.Id, plcList);
                        devinfo4.DevCount = plcList.Count;
                        if (devinfo4.bShow)
                        {
                            main_mapView.MapDeviceUpdate(plcList);
                        }
                    }

                    //首部
                    m_DeviceImageInfoDict.TryGetValue(MapTypeSbId, out NameImageModel devinfo6);
                    if (devinfo6 != null)
                    {
                        m_allDevices.TryAdd(devinfo6.Id, sbList);
                        devinfo6.DevCount = sbList.Count;
                        if (devinfo6.bShow)
                        {
                            main_mapView.MapDeviceUpdate(sbList);
                        }
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

            //视频监控
            m_DeviceImageInfoDict.TryGetValue(MapTypeSxjId, out NameImageModel devinfo5);
            if (devinfo5 != null)
            {
                await RequestVideosData(devinfo5, m_current.Path);
            }
        }

        /// <summary>
        /// 获取单个地块数据
        /// </summary>
        /// <param name="landId"></param>
        private async Task RequestLandInfo(string landId)
        {
            try
            {
                // A null response or a non-zero status leaves m_currentLand and the popups as they
                // were.
                var result = await Api.ApiClient.GetInstance().GetLandByIdAsync(landId);
                if (result != null)
                {
                    if (result.Status == 0)
                    {
                        var info = result.Result;
                        if (info != null)
                        {
                            m_currentLand = info;
                            // Stores the details before opening the popup, because
                            // ShowLandSimpleView binds whatever m_currentLand holds.
                            ShowLandSimpleView(true);
                        }
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 跳转地块详情页面
        /// </summary>
        private void lblInfo_Tapped(object sender, EventArgs e)
        {
            // Opens the details page only after a plot has been picked.
            if (sender is StackLayout && m_currentSelectLand != null)
            {
                Navigation.PushAsync(new LandsInfoPage(m_currentSelectLand.Id, this));
            }
        }

        /// <summary>
        /// 获取地块列表
        /// </summary>
        private async Task RequestMapViewLands(DevGroup group, bool bDetail = false)
        {
            try
            {
                // Checks m_current but requests by the group argument; callers pass either
                // m_current or a group that was just made current.
                if (m_current == null)
                {
                    return;
                }
                // Cleared before the request, so a non-zero status redraws the map with no plots.
                // An exception skips the redraw entirely.
                m_listLandData.Clear();
                var result = await Api.ApiClient.GetInstance().GetMapViewLandsAsync(group.Path, -1);
                if (result.Status == 0 && result.Result != null)
                {
                    foreach (var item in result.Result)
                    {
                        // Level is the number of commas in GroupPath. "1,2,3" splits into 3 parts
                        // and gives 2, a path with no comma gives 0, and an empty or null path
                        // keeps the default 1.
                        int level = 1;
                        if (!string.IsNullOrEmpty(item.GroupPath))
                        {
                            var paths = item.GroupPath.Split(',');
                            if (paths.Length > 0)
                            {
                                level = paths.Length - 1;
                            }
                        }
                        m_listLandData.Add(new CustomAMapLandItem()
                        {
                            Id = item.Id,
                            Name = item.Name,
                            Region = item.Region,
                            Status = item.Status,
                            Level = level
                        });
                    }
                }
                main_mapView.MapViewDrawRegions(m_listLandData);
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号或网络异常");
            }
            // With bDetail set, devices are reloaded as well, even if the plot request failed.
            if (bDetail)
            {
                await RequestDeviceDataList();
            }
        }

        /// <summary>
        /// 获取设备类型
        /// </summary>
        private async Task RequestDeviceType()
        {
            try
            {
                // Builds the type lists from the type-group tree. Group 1 adds nothing. In group
                // 2, type 28 goes to the head-unit list, type 8 to PLC and all others to control.
                // In group 3, a child whose name contains 气象站 goes to the weather-station list
                // without repeats, and the rest go to collection. Every child of group 4 goes to
                // PLC. Other group IDs are ignored.
                var result = await Api.ApiClient.GetInstance().GetDeviceTypeGroups("");
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        foreach (var group in result.Result)
                        {
                            if (1 == group.Id)//气象站
                            {
                            }
                            else if (2 == group.Id)//控制类
                            {
                                foreach (var item in group.Children)
                                {
                                    if (item.DeviceTypeId == 28)//首部
                                    {
                                        m_sbTypeList.Add(item.DeviceTypeId);
                                    }
                                    else if (item.DeviceTypeId == 8)//PLC不落地
                                    {
                                        m_plcTypeList.Add(item.DeviceTypeId);
                                    }
                                    else
                                    {
                                        m_kzlTypeList.Add(item.DeviceTypeId);
                                    }
                                }
                            }
                            else if (3 == group.Id)//采集类
                            {
                                foreach (var item in group.Children)
                                {
                                    if (item.Name.Contains("气象站"))
                                    {
                                        if (!m_qxzTypeList.Contains(item.DeviceTypeId))
                                        {
                                            m_qxzTypeList.Add(item.DeviceTypeId);
                                        }
                                    }
                                    else
                                    {
                                        m_cjlTypeList.Add(item.DeviceTypeId);
                                    }
                                }
                            }
                            else if (4 == group.Id)//PLC
                            {
                                foreach (var item in group.Children)
                                {
                                    m_plcTypeList.Add(item.DeviceTypeId);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取视频设备
        /// </summary>
        private async Task RequestVideosData(NameImageModel model, string grouppath)
        {
            try
            {
                // Camera markers get devtype -1, and a marker click passes that value to the
                // device page.
                List<MapItem> devices = new List<MapItem>();

                var result = await Api.ApiClient.GetInstance().GetMapVideosAsync(grouppath);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        foreach (var item in result.Result)
                        {
                            devices.Add(new MapItem()
                            {
                                id = item.Id,
                                code = item.ComCode,
                                name = item.Name,
                                lat = item.Lat,
                                lng = item.Lng,
                                devtype = -1
                            });
                        }
                    }
                    // The list and count are stored only on status 0. Nothing is drawn here, so
                    // camera markers appear only when the user turns that category on in the type
                    // popup.
                    m_allDevices.TryAdd(model.Id, devices);
                    model.DevCount = devices.Count;
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 地块双击事件
        /// </summary>
        private async void MapView_MapDoubleClicked(object sender, MapClickedEventArgs e)
        {
            // Selects the plot the same way a single click does, then also reloads plots and
            // devices for the current group. UpdateSelectLandView is not awaited, so the detail
            // request and the reload run side by side.
            if (m_listLandData == null)
                return;
            UpdateSelectLandView(e.LandIndex);
            await RequestMapViewLands(m_current, true);
        }

        /// <summary>
        /// 地块单击事件
        /// </summary>
        private void MapView_MapSingleClicked(object sender, MapClickedEventArgs e)
        {
            // A single click only selects the plot and opens its summary; the map is not reloaded.
            if (m_listLandData == null)
            {
                return;
            }
            UpdateSelectLandView(e.LandIndex);
        }

        private async void UpdateSelectLandView(int Index)
        {
            // Indexes at or past the end of the plot list are ignored.
            if (Index >= m_listLandData.Count)
                return;
            m_currentSelectLand = m_listLandData[Index];
            // Fetching the details opens the simple popup once they arrive.
            await RequestLandInfo(m_currentSelectLand.Id);
        }

        /// <summary>
        /// 设备类型图标单击事件
        /// </summary>
        private void MapView_MarkerClicked(object sender, MarkerClickedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            // The device page receives true when the marker's status is 0, and false otherwise.
            Navigation.PushAsync(new AgriIot.Pages.Home.DeviceInfoPage(e.Item.name, e.Item.id, e.Item.devtype, (e.Item.status == 0 ? true : false)));
        }

        /// <summary>
        /// 选择地块
        /// </summary>
        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            // Opens the group picker at the top level.
            ShowDeviceGroupType(true);
            GroupListView.ItemsSource = m_root;
        }

        /// <summary>
        /// 切换地块组
        /// </summary>
        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            // Drills into a group: it becomes current and its children are listed, but the map
            // reloads only when a group name is tapped.
            if (sender is StackLayout view)
            {
                if (view.BindingContext is DevGroup group)
                {
                    SetCurrentGroup(group);
                    GroupListView.ItemsSource = m_current.Children;
                }
            }
        }

        /// <summary>
        /// 设置地块组信息
        /// </summary>
        private void SetCurrentGroup(DevGroup group)
        {
            // A null group is ignored, so asking for a missing parent keeps the current group. The
            // back button shows only for non-root groups.
            if (group == null)
            {
                return;
            }
            m_current = group;
            string name = m_current.Name;
            lbl_GroupName.Text = name;
            ibtnGroupBack.IsVisible = (m_current.IsRoot ? false : true);
        }

        /// <summary>
        /// 地块组切换
        /// </summary>
        private async void GroupName_Tapped(object sender, EventArgs e)
        {
            // Commits a group choice: closes the picker, resets the type selection, then reloads
            // plots and devices for that group.
            if (sender is Label title)
            {
                if (title.BindingContext is DevGroup group)
                {
                    SetCurrentGroup(group);
                    ShowDeviceGroupType(false);
                    ResetDeviceTypeSel();

                    await RequestMapViewLands(group, true);
                }
            }
        }

        //返回根地块组
        private async void ParentGroup_Tapped(object sender, EventArgs e)
        {
            // Reloads the map for the group currently reached in the picker and closes the picker.
            if (m_current != null)
            {
                ShowDeviceGroupType(false);
                ResetDeviceTypeSel();
                await RequestMapViewLands(m_current, true);
            }
        }

        /// <summary>
        /// 返回上一级地块组
        /// </summary>
        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            // Moves the picker up one level without reloading the map.
            if (m_current != null && !m_current.IsRoot)
            {
                SetCurrentGroup(m_current.Parent);
                GroupListView.ItemsSource = m_current.Children;
            }
        }

        #region 设备推送状态提示播放

        /// <summary>
        /// Shared player; every alert stops any sound still playing before it loads the next one.
        /// </summary>
        private readonly ISimpleAudioPlayer m_autoPlayer = CrossSimpleAudioPlayer.Current;
        /// <summary>
        /// 0 until OnAppearing finishes its first full load, then 1. It is read and written only
        /// through volatile calls.
        /// </summary>
        private int m_dataLoad = 0;

        private void PlayVidio()
        {
            try
            {
                // Plays the embedded alert for about three seconds. The timer first fires after 3
                // s; the remaining time (start + 3 s − now) is then about 0, which is at most 1,
                // so the player stops and returning false ends the timer. If a tick comes more
                // than 1 s early, it returns true and checks again 3 s later.
                double second = 3;
                if (m_autoPlayer.IsPlaying)
                {
                    m_autoPlayer.Stop();
                }
                // Loads the sound from an embedded resource, not from the device's file system.
                var stream = GetStreamFromFile("Audio.13978.wav");
                m_autoPlayer.Load(stream);
                m_autoPlayer.Play();
                var reTime = DateTime.Now;
                Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(second), () =>
                {
                    if ((reTime.AddSeconds(second) - DateTime.Now).TotalSeconds <= 1)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            m_autoPlayer.Stop();
                        });
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                });
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public Stream GetStreamFromFile(string filename)
        {
            var assembly = typeof(App).GetTypeInfo().Assembly;

            // The resource name is the file name with "AgriIot." in front;
            // GetManifestResourceStream returns null when no resource has that name.
            var stream = assembly.GetManifestResourceStream("AgriIot." + filename);

            return stream;
        }

        #endregion

        #region 设备显示区域

        private void SwipeGestureRecognizer_Swiped_up(object sender, SwipedEventArgs e)
        {
            // Swiping up switches from the summary to the detail popup.
            ShowLandDetailView(true);
        }

        private void SwipeGestureRecognizer_Swiped_down(object sender, SwipedEventArgs e)
        {
            // Swiping down returns to the summary popup.
            ShowLandSimpleView(true);
        }

        private void Del_ImageButton_Clicked(object sender, EventArgs e)
        {
            // The close button hides the summary popup, the background and the group panels.
            ShowLandSimpleView(false);
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the dimmed background closes the popups the same way.
            ShowLandSimpleView(false);
        }

        #endregion

        #region 显示规则

        /// <summary>
        /// 地块概况显示
        /// </summary>
        private void ShowLandSimpleView(bool show)
        {
            // Each Show method, when asked to show, makes its own popup and the dimmed background
            // visible and hides the add-land controls. It then always hides the other land and
            // type popups, so after any call at most one of them is visible.
            if (show)
            {
                if (m_currentLand != null)
                {
                    // Rebinds only when details exist; otherwise the popup keeps whatever it was
                    // last bound to.
                    land_pop_simple.BindingContext = m_currentLand;
                }
                land_pop_simple.IsVisible = true;

                bgStack.IsVisible = true;
                stack_addland.IsVisible = false;
            }
            else
            {
                // Hiding the summary also closes both group picker panels and restores the
                // add-land controls.
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
                land_pop_simple.IsVisible = false;

                stack_addland.IsVisible = true;
            }

            land_pop_detail.IsVisible = false;
            stack_devtype.IsVisible = false;
            dev_pop_devtype.IsVisible = false;
        }

        /// <summary>
        /// 地块详细显示
        /// </summary>
        private void ShowLandDetailView(bool show)
        {
            if (show)
            {
                if (m_currentLand != null)
                {
                    // Uses the same m_currentLand as the summary, so both popups describe the same
                    // plot.
                    land_pop_detail.BindingContext = m_currentLand;
                }
                land_pop_detail.IsVisible = true;

                bgStack.IsVisible = true;
                stack_addland.IsVisible = false;
            }
            else
            {
                // Hiding restores the add-land controls and removes the dimmed background.
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                land_pop_detail.IsVisible = false;

                stack_addland.IsVisible = true;
            }

            land_pop_simple.IsVisible = false;
            stack_devtype.IsVisible = false;
            dev_pop_devtype.IsVisible = false;
        }

        /// <summary>
        /// 设备类型显示
        /// </summary>
        private void ShowDeviceTypeView(bool show)
        {
            // Showing the type popup uses the same background and add-land rules as the land
            // popups.
            if (show)
            {
                stack_devtype.IsVisible = true;
                dev_pop_devtype.IsVisible = true;

                bgStack.IsVisible = true;
                stack_addland.IsVisible = false;
            }
            else
            {
                // Hiding removes the background and restores the add-land controls, even if
                // another popup had set them; OnDisappearing calls this on every exit.
                stack_devtype.IsVisible = false;
                dev_pop_devtype.IsVisible = false;

                bgStack.IsVisible = false;
                stack_addland.IsVisible = true;
            }

            // Opening or closing the type popup always closes both land popups.
            land_pop_simple.IsVisible = false;
            land_pop_detail.IsVisible = false;
        }

        #endregion
    }
}
