/*
 * Shows a list of LED devices filtered by a device group and lets the user browse the group tree
 * to change that filter. Each time the page appears after being hidden, or when IsDataReUpdate is
 * set, it fetches the groups, makes the first one current and loads the LEDs whose group path
 * starts with that group's path. The field m_current is shared by every handler: it sets the group
 * label, whether the back button shows, and the filter sent to the LED query. The group picker is
 * an overlay of three views that the tap handlers show and hide together, while device taps open a
 * detail page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.DataLogic;

namespace AgriIot.Pages.System.LED
{
    /// <summary>
    /// LED页面
    /// </summary>
    public partial class LEDPage : ContentPage, IDataUpdatable
    {
        #region 用户组

        /// <summary>
        /// Top-level groups, rebuilt from the API result in InitalizeAsync and shown again when the
        /// picker is opened.
        /// </summary>
        private List<DevGroup> m_root = new List<DevGroup>(); //用户组
        /// <summary>
        /// Stays null until a load succeeds far enough to pick a group, and every group handler
        /// does nothing while it is null.
        /// </summary>
        private DevGroup m_current; //当前用户组

        #endregion

        #region 变量定义

        /// <summary>
        /// 是否已经释放资源
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// 是否已经加载过数据
        /// </summary>
        private int m_dataLoad;

        #endregion

        #region 属性

        /// <summary>
        /// 是否需要刷新数
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        #endregion

        public LEDPage()
        {
            InitializeComponent();
            // Black with 0.7 alpha, so the page behind stays partly visible when the group overlay
            // is shown.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        /// <summary>
        /// 显示事件
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // OnDisappearing resets the flag to 0, so this loads again on every return to the
            // page, not only on the first visit.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                //首次进入页面，开始刷新
                await InitalizeAsync();
                // The flag is set only after the load has been awaited, so it does not record a
                // load that has not finished.
                Thread.VolatileWrite(ref m_dataLoad, 1);
                IsDataReUpdate = false;
            }
        }

        /// <summary>
        /// 隐藏事件
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing the flag makes the next OnAppearing fetch fresh data.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        /// <summary>
        /// 初始化设置
        /// </summary>
        /// <returns></returns>
        public async Task InitalizeAsync()
        {
            try
            {
                // Status 0 is success and -2 means the token is invalid, with any other status
                // handled as a failure.
                ArrayResult<DeviceGroup> res = await ApiClient.GetInstance().GetDeviceGroupAsync();
                if (res.Status == 0)
                {
                    if (res.Result != null)
                    {
                        // The old list is cleared only when a non-null result arrives; a success
                        // with a null result keeps the groups from the earlier load.
                        m_root.Clear();
                        DevGroup root;
                        foreach (var dt in res.Result)
                        {
                            root = new DevGroup(dt);
                            m_root.Add(root);
                        }
                    }
                }
                else if (res.Status == -2)
                {
                    ResultTokenInvalid();
                }
                else
                {
                    // On an error status a single DevGroup built with no arguments stands in, so
                    // the list is not empty and the first entry can still become current.
                    m_root = new List<DevGroup>() { new DevGroup() };
                }
                if (m_root.Count > 0)
                {
                    SetCurrentGroup(m_root[0]);
                    if (m_current != null)
                    {
                        // Single quotes in the path are doubled so the quoted literal stays
                        // intact; %25 is the URL-encoded percent sign, giving a prefix match on
                        // the group path.
                        await DealwithData(string.Format("grouppath like'{0}%25'", m_current.Path?.Replace("'", "''")));
                    }
                }
            }
            catch (Exception)
            {
                // The indicator lines below run after this catch as well, so a failed load still
                // hides the spinner.
                m_root = new List<DevGroup>() { new DevGroup() };
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            indicator.IsVisible = false;
            indicator.IsEnabled = false;
        }
        
        /// <summary>
        /// 设置当前用户组
        /// </summary>
        /// <param name="group"></param>
        private void SetCurrentGroup(DevGroup group)
        {
            // A null group leaves the current group and the header unchanged.
            if (group == null)
            {
                return;
            }
            m_current = group;
            lbl_GroupName.Text = m_current.Name;
            // The back button is hidden at the root because IbtnGroupBack_Click has no parent to
            // move to.
            ibtnGroupBack.IsVisible = !m_current.IsRoot;
        }

        /// <summary>
        /// 处理设备数据
        /// </summary>
        /// <param name="where">查询</param>
        /// <returns></returns>
        private async Task DealwithData(string where)
        {
            List<LEDLisrtItemModel> dts = new List<LEDLisrtItemModel>();
            try
            {
                // The first request asks for one record only to learn RecordCount. The second then
                // fetches every record as one page of that size, e.g. 37 records gives page 1 with
                // size 37.
                PageResult<IotLED> pageRes = await ApiClient.GetInstance().GetLEDPageAsync(1, 1, where);
                if (pageRes.Status == 0)
                {
                    if (pageRes.Result != null)
                    {
                        PageResult<IotLED> res = await ApiClient.GetInstance().GetLEDPageAsync(1, pageRes.RecordCount, where);
                        if (res.Status == 0 && res.Result != null)
                        {
                            int count = 0;
                            LEDLisrtItemModel model;
                            foreach (var dt in res.Result)
                            {
                                // An unparsable creation time falls back to 1975-01-01, so
                                // LastDate is always a formatted string.
                                if (!DateTime.TryParse(dt.CreateTime, out DateTime create)) { create = new DateTime(1975, 1, 1); }
                                model = new LEDLisrtItemModel()
                                {
                                    Id = dt.Id,
                                    ComCode = dt.ComCode,
                                    Name = dt.Name,
                                    Model = dt.Model,
                                    DevImage = string.IsNullOrEmpty(dt.Image) ? string.Empty : dt.Image,
                                    LastDate = create.ToString("yyyy-MM-dd HH:mm:ss"),
                                    Status = dt.Status,
                                    ShowName = dt.ShowName,
                                    Brightness=dt.Brightness,
                                    SwitchTime=dt.SwitchTime,
                                    RegionCount=dt.RegionCount,
                                    ShowTime=dt.ShowTime,
                                    ShowModel=dt.ShowModel
                                };
                                dts.Add(model);
                                // count tallies the devices that report IsOnline.
                                if (model.IsOnline)
                                {
                                    count += 1;
                                }
                            }
                        }
                    }
                }
                else if (pageRes.Status == -2)
                {
                    ResultTokenInvalid();
                }
                else
                {
                    // This path returns before the list is touched, so the devices from the
                    // previous filter stay on screen.
                    DependencyService.Get<IMessage>().ShortAlert(pageRes.Msg);
                    return;
                }
            }
            catch (Exception)
            {
                // After a network error the list is still replaced below, with whatever rows were
                // built before the failure, often none.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            // Each row is given 64 units, so the list is sized to its content, e.g. 5 devices
            // gives 320.
            lvwDevices.HeightRequest = dts.Count * 64;
            lvwDevices.ItemsSource = dts;
        }

        /// <summary>
        /// 无效的Token，返回到登录页面
        /// </summary>
        private void ResultTokenInvalid()
        {
            // The pop is not awaited, and the calling method goes on with its remaining steps.
            Navigation.PopToRootAsync();
        }

        /// <summary>
        /// 返回图标点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // m_disposed makes a second tap do nothing, so a quick double tap pops only one page.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 切换设备
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            LEDLisrtItemModel item = e.SelectedItem as LEDLisrtItemModel;
            if (item != null)
            {
                // Selection is cleared just after, so tapping the same device again raises the
                // event once more and does not leave it highlighted.
                Navigation.PushAsync(new LEDInfoPage(item.Id, item.Name));
            }
            //清除列表选中状态
            lvwDevices.SelectedItem = null;
        }

        /// <summary>
        /// 背景点击事件
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            // The three overlay views are always shown and hidden together; this dismisses the
            // picker without changing the filter.
            bgStack.IsVisible = false;
            groupStack.IsVisible = false;
            groupView.IsVisible = false;
        }

        /// <summary>
        /// 追踪所属组
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private async void ParentGroup_Tapped(object sender, EventArgs e)
        {
            if (m_current != null)
            {
                // Applies the group reached while browsing, which may be a child chosen in
                // GroupNext_Tapped, and then closes the overlay.
                await DealwithData(string.Format("grouppath like'{0}%25'", m_current.Path?.Replace("'", "''")));
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        /// <summary>
        /// 后退用户组
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            // IsRoot guards the move, so Parent is used only for groups that are not the root.
            if (m_current != null && !m_current.IsRoot)
            {
                SetCurrentGroup(m_current.Parent);
                // After moving up, the list shows the parent's children, which are the current
                // group's siblings.
                GroupListView.ItemsSource = m_current.Children;
            }
        }

        /// <summary>
        /// 添加LED
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private void AddLED_Tapped(object sender, EventArgs e)
        {
            // The page passes itself as the IDataUpdatable, and IsDataReUpdate makes OnAppearing
            // reload even when the load flag is set.
            Navigation.PushAsync(new AddLEDPage(this));
        }

        /// <summary>
        /// 选择下一级
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            var model = sender as StackLayout;
            if (model != null)
            {
                var group = model.BindingContext as DevGroup;
                if (group != null)
                {
                    // The tapped row's group is used only once a current group exists; this moves
                    // into it so its children are listed next, and it does not reload devices.
                    if (m_current == null)
                    {
                        return;
                    }
                    //设置当前为其子元素
                    SetCurrentGroup(group);
                    GroupListView.ItemsSource = m_current.Children;
                }
            }
        }

        /// <summary>
        /// 选中组
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private async void GroupName_Tapped(object sender, EventArgs e)
        {
            var model = sender as Label;
            if (model != null)
            {
                var group = model.BindingContext as DevGroup;
                if (group != null)
                {
                    // Unlike GroupNext_Tapped, this both makes the group current and runs the
                    // device query straight away, closing the overlay before the await.
                    if (m_current == null)
                    {
                        return;
                    }
                    //设置当前为选中组
                    SetCurrentGroup(group);
                    bgStack.IsVisible = false;
                    groupStack.IsVisible = false;
                    groupView.IsVisible = false;
                    // The overlay is already hidden here, so the user sees the old list until the
                    // new one arrives.
                    await DealwithData(string.Format("grouppath like'{0}%25'", m_current.Path?.Replace("'", "''")));
                }
            }
        }

        /// <summary>
        /// 显示根节点分组
        /// </summary>
        /// <param name="sender">发送源</param>
        /// <param name="e">事件参数</param>
        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            bgStack.IsVisible = true;
            groupStack.IsVisible = true;
            groupView.IsVisible = true;
            // The overlay opens even when there is no current group or it has no children, and in
            // that case the list keeps its earlier source.
            if (m_current == null || m_current.Children == null)
            {
                return;
            }
            // Opening the picker always starts from the top-level groups, even if the user had
            // browsed deeper before.
            GroupListView.ItemsSource = m_root;
        }
    }
}
