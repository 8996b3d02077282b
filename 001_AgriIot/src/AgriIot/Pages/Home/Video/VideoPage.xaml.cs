/*
 * Loads the user's device group tree, lets the user browse it in an overlay, and lists the cameras
 * of the chosen group. OnAppearing calls RequestUserDeviceGroupAsync, which rebuilds m_root,
 * selects its first entry and fetches that group's cameras through RequestVideoDatasAsync. The
 * overlay handlers move m_current up and down the tree through SetCurrentGroup, and some of them
 * then reload the camera list. A status of -2 from either request goes to ResultTokenInvalid,
 * which clears the login flag and pops to the root page.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AgriIot.Pages.Home.Video
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoPage : ContentPage, IDataUpdatable
    {

        #region "私有变量"
        /// <summary>
        /// The group shown in the header, whose Children fill the overlay list; it changes only
        /// through SetCurrentGroup.
        /// </summary>
        private DevGroup m_current;

        /// <summary>
        /// Flat list holding a copy of the first returned group followed by that group's direct
        /// children; on error it is replaced by a list with one default DevGroup.
        /// </summary>
        private List<DevGroup> m_root = new List<DevGroup>();
        /// <summary>
        /// Set after the first back tap so PopAsync runs at most once, even if the button is tapped
        /// again while the page is leaving.
        /// </summary>
        private bool m_disposed;
        #endregion

        #region "属性"
        public bool IsDataReUpdate { get; set; }

        /// <summary>
        /// Holds 0 or 1. OnDisappearing resets it to 0, so returning from a pushed page such as
        /// VideoInfoPage also reloads the groups.
        /// </summary>
        private int m_dataLoad = 0;
        #endregion

        #region "构造函数"
        public VideoPage()
        {
            InitializeComponent();            
            this.bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }
        #endregion

        protected async override void OnAppearing()
        {
            base.OnAppearing();            
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || this.IsDataReUpdate)
            {
                await RequestUserDeviceGroupAsync();
                // Set only after the awaited request finishes; RequestUserDeviceGroupAsync catches
                // its own exceptions, so this line is still reached on failure.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }            
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        #region "获取设备信息"
        private async Task RequestUserDeviceGroupAsync()
        {
            try
            {
                // The busy indicator is hidden once a response arrives, whatever its status.
                var rules = await ApiClient.GetInstance().GetUserDeviceGroupAsync();
                this.indicator.IsRunning = false;
                this.indicator.IsVisible = false;
                if (rules.Status == 0)
                {
                    if (rules.Result != null)
                    {
                        var groups = rules.Result;
                        m_root.Clear();
                        if (groups.Length > 0)
                        {
                            // The first group is rebuilt from its scalar fields into a new
                            // DeviceGroup, so this root entry does not take groups[0]'s Children;
                            // those children are added after it as separate entries.
                            m_root.Add(new DevGroup(new DeviceGroup() { Id = groups[0].Id, Name = groups[0].Name, Area = groups[0].Area, OrderNo = groups[0].OrderNo, ParentId = groups[0].ParentId, GroupPath = groups[0].GroupPath, CreateTime = groups[0].CreateTime }));
                            foreach (var group in groups[0].Children)
                            {
                                DevGroup m = new DevGroup(group);
                                m_root.Add(m);

                            }
                        }
                    }

                    // If Result was null, m_root was not cleared, so any earlier content is
                    // selected here again.
                    if (m_root.Count > 0)
                    {
                        SetCurrentGroup(m_root[0]);
                        if (m_current != null)
                        {
                            await RequestVideoDatasAsync(m_current.Path);
                        }
                    }
                }
                else
                {
                    if (rules.Status == -2)
                    {
                        await this.ResultTokenInvalid();
                    }
                    else
                    {
                        // Leaves a single default group so the overlay still has an entry to bind.
                        m_root = new List<DevGroup>() { new DevGroup() };
                    }
                }
            }
            catch
            {
                m_root = new List<DevGroup>() { new DevGroup() };
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region "绑定事件"
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Checking and setting m_disposed under the lock keeps two quick taps from both
            // popping.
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
        /// 搜索
        /// </summary>
        private void Search_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new VideoSearchPage());
        }

        /// <summary>
        /// 显示分组
        /// </summary>
        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            this.bgStack.IsVisible = true;
            this.groupStack.IsVisible = true;
            this.groupView.IsVisible = true;
            // Opening the overlay always shows the top-level list, not the children of m_current.
            this.GroupListView.ItemsSource = m_root;
        }

        /// <summary>
        /// 视频选择
        /// </summary>
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is IotVideo video)
            {
                Navigation.PushAsync(new VideoInfoPage(video, this));
            }
            // Clearing the selection lets the same camera be tapped again; the ItemSelected event
            // this raises has a null item and fails the type check above.
            lvwDevices.SelectedItem = null;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            this.bgStack.IsVisible = false;
            this.groupStack.IsVisible = false;
            this.groupView.IsVisible = false;
        }

        /// <summary>
        /// 分组后退 
        /// </summary>
        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            // A root group has no parent to move to, so the back button does nothing for it.
            if (m_current != null && !m_current.IsRoot)
            {
                SetCurrentGroup(m_current.Parent);
                // SetCurrentGroup must run first so that Children is read from the new current
                // group.
                this.GroupListView.ItemsSource = m_current.Children;
            }
        }

        /// <summary>
        /// 返回父级（组级）
        /// </summary>
        private async void ParentGroup_Tapped(object sender, EventArgs e)
        {
            if (m_current != null)
            {
                // Unlike GroupName_Tapped, this sends a filter instead of a bare path. %25 is the
                // URL-encoded percent sign, so it matches every group path that starts with the
                // current one.
                await RequestVideoDatasAsync("grouppath like'" + m_current.Path + "%25'");
                this.bgStack.IsVisible = false;
                this.groupStack.IsVisible = false;
                this.groupView.IsVisible = false;
            }
        }

        /// <summary>
        /// 向下选取组
        /// </summary>
        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout layout)
            {
                // The tapped row's BindingContext is the DevGroup it displays; the overlay drills
                // into that group and stays open.
                if (layout.BindingContext is DevGroup group)
                {
                    SetCurrentGroup(group);
                    this.GroupListView.ItemsSource = m_current.Children;
                }
            }
        }

        private async void GroupName_Tapped(object sender, EventArgs e)
        {
            if (sender is Label label)
            {
                if (label.BindingContext is DevGroup group)
                {
                    SetCurrentGroup(group);
                    this.bgStack.IsVisible = false;
                    this.groupStack.IsVisible = false;
                    this.groupView.IsVisible = false;
                    // Fetches the cameras for the exact path of the selected group.
                    await RequestVideoDatasAsync(m_current.Path);
                }
            }
        }

        /// <summary>
        /// Replaces the camera list with the result. When Result is null, the list is cleared but
        /// the title keeps its old count.
        /// </summary>
        private async Task RequestVideoDatasAsync(string grouppath)
        {
            List<IotVideo> datas = new List<IotVideo>();
            try
            {
                var result = await ApiClient.GetInstance().GetMapVideosAsync(grouppath);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        var arr = result.Result;
                        foreach (var item in arr)
                        {
                            // The icon depends on DeviceType: "枪机" gets videostick.png, and any
                            // other value gets videoball.png.
                            var video = new IotVideo()
                            {
                                Id = item.Id,
                                Name = item.Name,
                                ComCode = item.ComCode,
                                DeviceType = item.DeviceType,
                                Protocol = item.Protocol,
                                Url = item.Url,
                                AppKey = item.AppKey,
                                AppSecret = item.AppSecret,
                                Serial = item.Serial,
                                Channel = item.Channel,
                                DevImage = item.DeviceType == "枪机" ? "videostick.png" : "videoball.png"
                            };
                            datas.Add(video);
                        }
                        lblTitle.Text = $"摄像机({arr.Length})";
                    }
                    // Each row is 48 units high, so 5 cameras give a height of 240.
                    this.lvwDevices.HeightRequest = datas.Count * 48;
                    // Assigning null first makes the ListView rebind, even if the same list
                    // instance were assigned again.
                    this.lvwDevices.ItemsSource = null;
                    this.lvwDevices.ItemsSource = datas;
                }
                else
                {
                    if (result.Status == -2)
                    {
                        await this.ResultTokenInvalid();
                    }
                    else
                    {
                        // For any status other than 0 or -2, the server's message is shown as it
                        // is.
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task ResultTokenInvalid()
        {
            // Wait for the user to dismiss the alert before logging out, so the message stays
            // visible.
            await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
            CommonCache.GetInstance().Islogin = false;
            // Returns to the root page; the cleared Islogin flag is left for that page to act on.
            await Navigation.PopToRootAsync();
        }

        private void SetCurrentGroup(DevGroup group)
        {
            // The group must not be null, because its Name and IsRoot are read at once.
            m_current = group;
            this.lbl_GroupName.Text = m_current.Name;
            this.ibtnGroupBack.IsVisible = !m_current.IsRoot;
        }

        private void AddButton_Clicked(object sender, EventArgs e)
        {
            // The page is pushed without waiting for navigation to finish, matching the other
            // navigation handlers.
            Navigation.PushAsync(new VideoAddPage());
        }
        #endregion
    }
}
