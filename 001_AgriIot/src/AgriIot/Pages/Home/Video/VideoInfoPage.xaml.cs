/*
 * Shows a camera's details. Each time the page appears it binds the list item passed in, sets the
 * title and the video source, and then replaces the binding context with the server's detail if
 * that request succeeds. The back button pops the page once, guarded by a flag.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;

namespace AgriIot.Pages.Home.Video
{
    /// <summary>
    /// 摄像机详情(VideoPage、VideoSearchPage 选中摄像机后进入)
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoInfoPage : ContentPage
    {
        #region "私有变量"
        private readonly IotVideo m_video;
        private readonly IDataUpdatable m_parentReload;
        /// <summary>
        /// Set after the first pop so that repeated taps on back do not pop further pages.
        /// </summary>
        private bool m_disposed;
        #endregion

        #region "构造函数"
        public VideoInfoPage(IotVideo video, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_video = video;
            m_parentReload = dataUpdatable;
        }
        #endregion

        /// <summary>
        /// Runs on every appearance, so the detail request repeats after returning from another
        /// page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = m_video;
            lblTitle.Text = m_video.Name;
            if (!string.IsNullOrEmpty(m_video.Url))
            {
                videoView.Source = m_video.Url;
            }
            // 列表只带摄像机的部分信息(如更新时间)，详情从服务器取
            var result = await ApiClient.GetInstance().GetCamerasInfoAsync(m_video.Id);
            // On a failed request the page stays bound to the list item.
            if (result.Status == 0 && result.Result != null)
            {
                BindingContext = result.Result;
            }
        }

        #region "绑定事件"
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        #endregion
    }
}
