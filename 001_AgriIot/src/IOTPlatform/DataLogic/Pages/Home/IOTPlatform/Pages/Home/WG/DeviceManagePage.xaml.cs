/*
 * Loads the signed-in user's device groups the first time the page appears and keeps one group as
 * current. It then asks the server for device-type groups under that group's path and binds them
 * to four sections: a terminal tile, a weather-station tile, a control grid with a separate tile
 * for type 28, and a collection grid. A dimmed overlay lets the user move down into child groups
 * and back up through parents. Tapping a group name makes that group current and reloads the
 * sections. Tapping a grid item opens a detail page chosen by its DeviceTypeId. Tapping a tile
 * header opens DevicesPage for that type, filtered by the current group's path, which is held in
 * m_devPath.
 */
using AgriIot.Api;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Pages.Home.Device;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceManagePage : ContentPage
    {
        /// <summary>
        /// Stays 0 until the first GroupInitalizeAsync call has finished, then becomes 1. It is
        /// read and written through Thread.VolatileRead/VolatileWrite.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Becomes true once a back navigation has been issued, so that later back taps pop nothing
        /// more.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// The group whose name is shown and whose children the overlay lists. SetCurrentGroup
        /// changes it along with the label and path, while SwitchGroup changes only it and the back
        /// button.
        /// </summary>
        private DevGroup m_current;
        /// <summary>
        /// Replaces the server's name for the terminal-device category on screen.
        /// DevGroupName_Tapped also uses it, with Contains, to recognise that tile after a "&gt;"
        /// has been appended.
        /// </summary>
        private string m_plcShowName = "终端设备";
        /// <summary>
        /// The top-level entries of the group overlay: a field copy of the first returned group,
        /// followed by one entry per child of that group. After a failed load it holds a single
        /// default DevGroup.
        /// </summary>
        private List<DevGroup> m_root = new List<DevGroup>();
        /// <summary>
        /// The path of the current group, passed to DevicesPage. Null means no group is selected,
        /// and DevGroupName_Tapped then returns at once. It starts as an empty string, not null.
        /// </summary>
        private string m_devPath = string.Empty;

        public DeviceManagePage()
        {
            InitializeComponent();
            // Semi-transparent black (alpha 0.7) for the layer behind the group overlay, which
            // ShowGroupList shows and hides.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        /// <summary>
        /// async void, so nothing awaits this method. GroupInitalizeAsync catches its own
        /// exceptions, so none escapes from here.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set only after the awaited load returns, so later appearances, such as
            // returning from a pushed page, skip the reload.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await GroupInitalizeAsync();
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }


        #region 返回

        /// <summary>
        /// Taking the lock and setting the flag together makes rapid repeated taps issue at most
        /// one PopAsync for this page instance.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    // PopAsync is not awaited. The flag is set straight after the call, so a
                    // second tap during the animation is ignored.
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        #endregion

        #region 分组管理

        /// <summary>
        /// Only element 0 of the returned array is used. It becomes the first root entry, and each
        /// of its direct children becomes a sibling root entry. A Status of 0 is treated as
        /// success. A null or empty Result leaves m_root empty, so no group is selected and no
        /// device types load. Any non-zero Status installs a single default DevGroup without
        /// calling SetCurrentGroup.
        /// </summary>
        private async Task GroupInitalizeAsync()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetUserDeviceGroupAsync();
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var devgroups = result.Result;
                        if (devgroups.Length > 0)
                        {
                            // The copy takes the listed scalar fields only and leaves out
                            // Children. The first root entry is therefore built without the
                            // children that follow it in m_root.
                            m_root.Add(new DevGroup(new Api.Models.DeviceGroup()
                            {
                                Id = devgroups[0].Id,
                                Name = devgroups[0].Name,
                                Area = devgroups[0].Area,
                                OrderNo = devgroups[0].OrderNo,
                                ParentId = devgroups[0].ParentId,
                                GroupPath = devgroups[0].GroupPath,
                                CreateTime = devgroups[0].CreateTime
                            }));

                            DevGroup groups;
                            // If Children is null, this foreach throws, and the catch below
                            // replaces m_root with the default placeholder list and shows the
                            // network toast.
                            foreach (var item in devgroups[0].Children)
                            {
                                groups = new DevGroup(item);
                                m_root.Add(groups);
                            }
                        }
                    }

                    // Also reached when Result is null, in which case the list is empty and this
                    // block is skipped.
                    if (m_root.Count > 0)
                    {
                        SetCurrentGroup(m_root[0]);
                        // Loads the device-type sections for the first root entry, which
                        // SetCurrentGroup has just made current and whose path it copied into
                        // m_devPath.
                        await InitializeAsync(m_root[0].Path);
                    }
                }
                else
                {
                    // A single default DevGroup keeps the overlay list non-empty when the server
                    // reports a non-zero status.
                    m_root = new List<DevGroup>() { new DevGroup() };
                }
            }
            catch
            {
                // Any exception, including a failed request or a null Children, ends here. The
                // user sees the weak-network toast and the overlay gets a placeholder entry.
                m_root = new List<DevGroup>() { new DevGroup() };
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Moves the overlay up one level. It does nothing when no group is current or the current
        /// group reports IsRoot.
        /// </summary>
        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            if (m_current != null && !m_current.IsRoot)
            {
                SwitchGroup(m_current.Parent);
                // Lists the parent's children, which is the level that contains the group just
                // left. The label and m_devPath are left unchanged.
                GroupListView.ItemsSource = m_current.Children;
            }
        }

        /// <summary>
        /// Only closes the overlay. The current group and the loaded sections are not changed.
        /// </summary>
        private void ParentGroup_Tapped(object sender, EventArgs e)
        {
            ShowGroupList(false);
        }

        /// <summary>
        /// 设置当前分组
        /// </summary>
        /// <param name="group">要设置的分组</param>
        public void SetCurrentGroup(DevGroup group)
        {
            // A non-null group updates the label, the device path and the back-button visibility
            // together. Null clears the label and sets m_devPath to null, which disables the tile
            // navigation in DevGroupName_Tapped. ibtnGroupBack keeps its previous visibility in
            // the null case.
            if (group != null)
            {
                m_current = group;
                lbl_GroupName.Text = m_current.Name;
                m_devPath = m_current.Path;
                ibtnGroupBack.IsVisible = !m_current.IsRoot;
            }
            else
            {
                m_current = null;
                lbl_GroupName.Text = "";
                m_devPath = null;
            }
        }

        #endregion

        #region 数据初始化

        /// <summary>
        /// Requests the device-type groups with a null path and fills the same four sections as the
        /// path overload. It differs in two ways: heights subtract 15 instead of 5, and no
        /// placeholder is bound to dranoro_type when no type-28 child exists. A non-zero Status
        /// changes nothing, and exceptions only show the network toast.
        /// </summary>
        private async Task InitializeAsync()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDeviceTypeGroups(null);
                if (result.Status == 0)
                {
                    // Each returned group is matched by its server name against the four
                    // ComConstants categories before any name is changed. Groups matching none of
                    // them are ignored. A null Name throws and ends in the catch.
                    foreach (var group in result.Result)
                    {
                        if (group.Name.Equals(ComConstants.DevType_Four))
                        {
                            #region 终端设备

                            // The ">" suffix marks a tile that has devices behind it. For example,
                            // a terminal group with DeviceCount 3 is shown as the display name
                            // followed by ">".
                            group.Name = m_plcShowName;
                            if (group.DeviceCount > 0)
                            {
                                group.Name += ">";
                            }
                            plc_type.BindingContext = group;

                            #endregion
                        }
                        else if (group.Name.Equals(ComConstants.DevType_First))
                        {
                            #region 气象站

                            if (group.DeviceCount > 0)
                            {
                                group.Name += ">";
                            }
                            wg_type.BindingContext = group;

                            #endregion
                        }
                        else if (group.Name.Equals(ComConstants.DevType_Second))
                        {
                            #region 控制类

                            // One row is the default, which covers the single placeholder item
                            // shown when the category is empty.
                            int deviceRows = 1;
                            if (group.DeviceCount == 0)
                            {
                                kzl_type.SelectionMode = SelectionMode.None;
                                // The placeholder is a "no device" image with a transparent
                                // colour. SelectionMode.None keeps it from triggering navigation.
                                kzl_type.ItemsSource = AddDeviceGroupKZ();
                            }
                            else
                            {
                                kzl_type.SelectionMode = SelectionMode.Single;
                                var devList = new List<DeviceTypeGroup>();
                                // Items are copied into a separate list, so removing the type-28
                                // child below leaves group.Children untouched.
                                devList.AddRange(group.Children);
                                foreach (var item in group.Children)
                                {
                                    // The first child with DeviceTypeId 28 gets its own
                                    // dranoro_type tile and is removed from the grid. Because of
                                    // the break, any further type-28 children stay in the grid.
                                    if (item.DeviceTypeId == 28)
                                    {
                                        if (group.DeviceCount > 0)
                                        {
                                            item.Name += ">";
                                        }
                                        dranoro_type.BindingContext = item;
                                        devList.Remove(item);
                                        break;
                                    }
                                }

                                // If type 28 was the only child, the grid falls back to the
                                // placeholder and turns selection off again.
                                if (devList.Count == 0)
                                {
                                    kzl_type.SelectionMode = SelectionMode.None;
                                    kzl_type.ItemsSource = AddDeviceGroupKZ();
                                }
                                else
                                {
                                    kzl_type.ItemsSource = devList;
                                    // Three items per row, rounded up with decimal division so the
                                    // result is not truncated. For example, 7 items give 7/3m ≈
                                    // 2.33, which rounds up to 3 rows.
                                    deviceRows = decimal.ToInt32(Math.Ceiling(devList.Count / 3m));
                                }
                            }
                            // Each row is 85 units with 15 removed overall. For example, 3 rows
                            // give 240 and the placeholder row gives 70.
                            kzl_type.HeightRequest = 85 * deviceRows - 15;

                            #endregion
                        }
                        else if (group.Name.Equals(ComConstants.DevType_Third))
                        {
                            #region 采集类

                            int deviceRows = 1;
                            if (group.DeviceCount == 0)
                            {
                                cjl_type.SelectionMode = SelectionMode.None;
                                cjl_type.ItemsSource = AddDeviceGroupCJ();
                            }
                            else
                            {
                                cjl_type.SelectionMode = SelectionMode.Single;
                                // Selection is enabled here, so tapping an item goes to
                                // Device_type_SelectionChanged.
                                cjl_type.ItemsSource = group.Children.ToList();
                                // Counts every child, since this category has no separate tile.
                                // For example, 4 children give ceiling(1.33) = 2 rows, which is
                                // 155 units at the height below.
                                deviceRows = decimal.ToInt32(Math.Ceiling(group.Children.Length / 3m));
                            }
                            cjl_type.HeightRequest = 85 * deviceRows - 15;

                            #endregion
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
        /// Used for the first load and every group tap. The path limits the device-type counts to
        /// that group. Compared with the parameterless version, the dranoro_type tile always gets a
        /// binding context, and grid heights subtract 5.
        /// </summary>
        private async Task InitializeAsync(string groupPath)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDeviceTypeGroups(groupPath);
                if (result.Status == 0)
                {
                    foreach (var group in result.Result)
                    {
                        if (group.Name.Equals(ComConstants.DevType_Four))
                        {
                            #region 终端设备

                            group.Name = m_plcShowName;
                            if (group.DeviceCount > 0)
                            {
                                group.Name += ">";
                            }
                            plc_type.BindingContext = group;

                            #endregion
                        }
                        else if (group.Name.Equals(ComConstants.DevType_First))
                        {
                            #region 气象站

                            if (group.DeviceCount > 0)
                            {
                                group.Name += ">";
                            }
                            wg_type.BindingContext = group;

                            #endregion
                        }
                        else if (group.Name.Equals(ComConstants.DevType_Second))
                        {
                            #region 控制类

                            int deviceRows = 1;
                            // Stays null unless a type-28 child is found. The check after the
                            // if/else then decides whether a placeholder is needed.
                            DeviceTypeGroup dranoroDeviceTypeGroup = null;
                            if (group.DeviceCount == 0)
                            {
                                kzl_type.SelectionMode = SelectionMode.None;
                                kzl_type.ItemsSource = AddDeviceGroupKZ();
                            }
                            else
                            {
                                kzl_type.SelectionMode = SelectionMode.Single;
                                var devList = new List<DeviceTypeGroup>();
                                devList.AddRange(group.Children);
                                foreach (var item in group.Children)
                                {
                                    if (item.DeviceTypeId == 28)
                                    {
                                        dranoroDeviceTypeGroup = item;
                                        if (group.DeviceCount > 0)
                                        {
                                            item.Name += ">";
                                        }

                                        dranoro_type.BindingContext = item;
                                        devList.Remove(item);
                                        break;
                                    }
                                }

                                if (devList.Count == 0)
                                {
                                    kzl_type.SelectionMode = SelectionMode.None;
                                    kzl_type.ItemsSource = AddDeviceGroupKZ();
                                }
                                else
                                {
                                    kzl_type.ItemsSource = devList;
                                    deviceRows = decimal.ToInt32(Math.Ceiling(devList.Count / 3m));
                                }
                            }

                            // Covers both an empty control category and one with no type-28 child.
                            // The tile then still shows, with a count of 0 and a ">" already in
                            // its name, and a tap on it still reaches DevicesPage with type 28.
                            if (dranoroDeviceTypeGroup == null)
                            {
                                dranoroDeviceTypeGroup = new DeviceTypeGroup()
                                {
                                    DeviceTypeId = 28,
                                    Name = "水肥机>",
                                    DeviceCount = 0
                                };
                                dranoro_type.BindingContext = dranoroDeviceTypeGroup;
                            }

                            // For example, 2 rows give 85 × 2 − 5 = 165 and 1 row gives 80.
                            kzl_type.HeightRequest = 85 * deviceRows - 5;

                            #endregion
                        }
                        else if (group.Name.Equals(ComConstants.DevType_Third))
                        {
                            #region 采集类

                            int deviceRows = 1;
                            if (group.DeviceCount == 0)
                            {
                                cjl_type.SelectionMode = SelectionMode.None;
                                cjl_type.ItemsSource = AddDeviceGroupCJ();
                            }
                            else
                            {
                                cjl_type.SelectionMode = SelectionMode.Single;
                                cjl_type.ItemsSource = group.Children.ToList();
                                deviceRows = decimal.ToInt32(Math.Ceiling(group.Children.Length / 3m));
                            }
                            cjl_type.HeightRequest = 85 * deviceRows - 5;

                            #endregion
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
        /// Builds a new one-item list on each call, with an empty-device image, no count display
        /// (B_IsCount false) and a fully transparent ARGB colour for the collection grid.
        /// </summary>
        private List<DeviceTypeGroup> AddDeviceGroupCJ()
        {
            var devGroup = new DeviceTypeGroup()
            {
                Image = "",
                B_IsCount = false,
                ImageCJ = "bg_nodev.png",
                CjColor = "#00000000"
            };
            return new List<DeviceTypeGroup>() { devGroup };
        }

        /// <summary>
        /// Same as the collection placeholder, but it fills the control-grid properties ImageKZ and
        /// KZColor instead.
        /// </summary>
        private List<DeviceTypeGroup> AddDeviceGroupKZ()
        {
            var devGroup = new DeviceTypeGroup()
            {
                Image = "",
                B_IsCount = false,
                ImageKZ = "bg_nodev.png",
                KZColor = "#00000000"
            };
            return new List<DeviceTypeGroup>() { devGroup };
        }

        #endregion

        #region 事件

        /// <summary>
        /// Makes the tapped overlay entry the current group, reloads the sections for its path, and
        /// only then closes the overlay. If the sender is not a StackLayout bound to a DevGroup,
        /// the overlay just closes.
        /// </summary>
        private async void GroupName_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout stack)
            {
                if (stack.BindingContext is DevGroup group)
                {
                    SetCurrentGroup(group);
                    await InitializeAsync(group.Path);
                }
            }
            ShowGroupList(false);
        }

        /// <summary>
        /// Opens a detail page for the selected device type, passing its name and DeviceTypeId.
        /// Several ids share one page class, and any id not listed falls through to
        /// WeatherStationTypePage.
        /// </summary>
        private void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cv = sender as CollectionView;
            // Null when the selection is empty, which also happens when the handler itself clears
            // SelectedItem below, so that second event does nothing.
            var devGroup = e.CurrentSelection.FirstOrDefault() as DeviceTypeGroup;
            if (devGroup != null)
            {
                switch (devGroup.DeviceTypeId)
                {
                    case 1:
                        //一型水肥机
                        Navigation.PushAsync(new OneDeviceTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 2:
                        //多要素气象站
                    case 48:
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.WeatherStationTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 3:
                        //质量流量计
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.CJTypeDevicePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 4:
                        //三路采集设备
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.ThreeControlTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 5:
                        //一盘控制设备
                        Navigation.PushAsync(new OneDeviceTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 6:
                        //铝型材锅炉设备
                        Navigation.PushAsync(new DeviceTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 7:
                        //涡街式蒸汽流量计
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.CJTypeDevicePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 8:
                        //铝型材淬火炉
                        Navigation.PushAsync(new DeviceTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 9:
                        //双路压力水泵控制器
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.TwoControlTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 10:
                        //四路采集板控制器
                        Navigation.PushAsync(new AgriIot.Pages.Home.Device.FourCollectionDatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 13://多功能水肥设备
                        Navigation.PushAsync(new DeviceTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 14://四要素采集型PLC
                    case 25:
                        Navigation.PushAsync(new FourCollectionDatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 15://通电发
                        Navigation.PushAsync(new OneDeviceTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 17://生物炉设备
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.TwoControlTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 18://电动阀
                        Navigation.PushAsync(new DiandongFaPage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 19://图片展示气象站
                    case 40:    //稻田田间小气候可视化解决方案
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.WeatherStationTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 20://58AWS序列——多功能自动气象站
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.WeatherStationTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 21://双路控制
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.TwoWayControlTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 22:    //三路继电器控制+二路采集
                    case 36:
                        Navigation.PushAsync(new ControlCollectTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 23://一路控制型设备
                        Navigation.PushAsync(new OneDeviceTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 24://压力流量组合设备
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.CJTypeDevicePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 26://二型锅炉补水
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.CJTypeDevicePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 27://强双向电磁阀控制器
                        Navigation.PushAsync(new TwowaySixTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 28://58AWS-T
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.WeatherStationTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 31://三路补光设备
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.ThreeControlTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 33://六路继电器控制器
                        Navigation.PushAsync(new SixWarmTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 37://生物炉
                    case 38://生物炉对蛋
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.TwoControlTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 41:    //WS20气象站
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.WeatherStationTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 42://智能插座控制器
                        Navigation.PushAsync(new SocketDevicePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 43://双总线数据采集
                    case 44://HOBO采集
                        Navigation.PushAsync(new DeviceTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 45://二控制温室大棚补光设备
                        Navigation.PushAsync(new TwoControlLightPage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 47://智能安防设备
                        Navigation.PushAsync(new ZBFTmplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 52:
                        Navigation.PushAsync(new DingLiangControlPage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 60://硫化氢设备
                        Navigation.PushAsync(new H2SControlPage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    case 53://六路控制+二路采集
                    case 56://System系列2控智控台
                        Navigation.PushAsync(new DampControlTemplatePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                    default:
                        Navigation.PushAsync(new IOTPlatform.Pages.Home.WeatherStationTypePage(devGroup.Name, devGroup.DeviceTypeId), false);
                        break;
                }
                // Clearing the selection lets the same item be tapped again after coming back from
                // the detail page.
                cv.SelectedItem = null;
            }
        }

        #region 模板

        /// <summary>
        /// Opens the grouping page with the fixed argument 2.
        /// </summary>
        private void LblMoreControl_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceTypeGroupingPage(2));
        }

        /// <summary>
        /// Same as the handler above, but with the fixed argument 3.
        /// </summary>
        private void LblMoreCollection_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceTypeGroupingPage(3));
        }

        #endregion

        /// <summary>
        /// Opens the search page with no group path or type passed in.
        /// </summary>
        private void Search_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceSearchPage());
        }

        private void Scan_Clicked(object sender, EventArgs e)
        {
        }

        #endregion

        #region 分组操作

        /// <summary>
        /// Opens the overlay at the top level. Any earlier drill-down within the overlay is not
        /// shown, although m_current may still point into it.
        /// </summary>
        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            ShowGroupList(true);
            GroupListView.ItemsSource = m_root;
        }

        /// <summary>
        /// The dim background, the container and the list are always shown or hidden together.
        /// </summary>
        private void ShowGroupList(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
        }

        /// <summary>
        /// Tapping the dimmed area closes the overlay without changing the group.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowGroupList(false);
        }

        /// <summary>
        /// Moves into the tapped entry's children. Only m_current and the back button change, so
        /// the label, m_devPath and the sections stay on the previous group until a name is tapped.
        /// </summary>
        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout stack)
            {
                if (stack.BindingContext is DevGroup group)
                {
                    SwitchGroup(group);
                    GroupListView.ItemsSource = m_current.Children;
                }
            }
        }

        /// <summary>
        /// Unlike SetCurrentGroup, this leaves the label and m_devPath alone and reads IsRoot
        /// without a null check.
        /// </summary>
        private void SwitchGroup(DevGroup group)
        {
            m_current = group;
            ibtnGroupBack.IsVisible = !m_current.IsRoot;
        }

        #endregion

        #region 分组跳转

        /// <summary>
        /// Handles taps on both ImageButton and Grid senders with the same rules, checked in order.
        /// A name containing m_plcShowName opens DevicesPage with 19. Type 28 opens it with 28. Any
        /// other type uses its own DeviceTypeId. Every case passes the current group path.
        /// </summary>
        private void DevGroupName_Tapped(object sender, EventArgs e)
        {
            // m_devPath is null only after SetCurrentGroup(null), so a tap then opens nothing.
            if (m_devPath == null)
            {
                return;
            }
            if (sender is ImageButton grid)
            {
                if (grid.BindingContext is DeviceTypeGroup devGroup)
                {
                    // Contains is used rather than Equals because a ">" may have been appended to
                    // the display name when the tile had devices.
                    if (devGroup.Name.Contains(m_plcShowName))
                    {
                        Navigation.PushAsync(new DevicesPage(19, m_devPath));
                        return;
                    }

                    if (devGroup.DeviceTypeId == 28)
                    {
                        Navigation.PushAsync(new DevicesPage(28, m_devPath));
                        return;
                    }

                    Navigation.PushAsync(new DevicesPage(devGroup.DeviceTypeId, m_devPath));
                    return;
                }
            }

            // Reached when the sender is not an ImageButton, or is one without a DeviceTypeGroup
            // binding context.
            if (sender is Grid grid1)
            {
                if (grid1.BindingContext is DeviceTypeGroup devGroup)
                {
                    if (devGroup.Name.Contains(m_plcShowName))
                    {
                        Navigation.PushAsync(new DevicesPage(19, m_devPath));
                        return;
                    }

                    if (devGroup.DeviceTypeId == 28)
                    {
                        Navigation.PushAsync(new DevicesPage(28, m_devPath));
                        return;
                    }

                    Navigation.PushAsync(new DevicesPage(devGroup.DeviceTypeId, m_devPath));
                }
            }
        }

        #endregion

    }
}
