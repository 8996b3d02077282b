/*
 * Searches camera devices by keyword and lists them, opening a detail page for a tapped device.
 * Each non-empty text change in the search box sends a request, and the results replace the list.
 * When IsDataReUpdate is true, coming back to the page runs the search again with the current
 * text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Video
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoSearchPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Set from outside this class, since the page passes itself to VideoInfoPage.
        /// </summary>
        public bool IsDataReUpdate { get; set; }//重新搜索
        /// <summary>
        /// Guards the back button so repeated taps pop the page only once.
        /// </summary>
        private bool m_disposed = false;
        private List<IotVideo> m_videoList = new List<IotVideo>();

        public VideoSearchPage()
        {
            InitializeComponent();
            //搜索框获取焦点
            entContent.Focus();
        }
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (IsDataReUpdate)
            {
                await RequestVideosAsync(entContent.Text);
            }
        }

        #region 顶部栏
        //返回页面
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
        //搜索框发生改变
        private async void Enty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the box sends no request, so the previous results stay on screen.
            if (string.IsNullOrEmpty(entContent.Text))
            {
                return;
            }
            await RequestVideosAsync(entContent.Text);
        }
        #endregion
        //根据关键字获取监控设备
        private async Task RequestVideosAsync(string key)
        {
            try
            {
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }
                var videoList = new List<IotVideo>();
                //搜索设备
                var result = await ApiClient.GetInstance().GetCammerasKeywordAsync(key.TrimEnd());
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        foreach (var item in result.Result)
                        {
                            // A device whose type equals "枪机" gets the stick icon; any other type,
                            // including null, gets the ball icon.
                            item.DevImage = (item.DeviceType == "枪机") ? "videostick.png" : ("videoball.png");//海康 视频类型分为枪机 和 球机 
                            videoList.Add(item);
                        }
                    }
                    // A non-zero status skips this step, so the old list stays.
                    m_videoList = videoList;
                    // Setting the source to null first makes the list view drop the old items
                    // before it binds the new list.
                    lvwDevices.ItemsSource = null;
                    lvwDevices.ItemsSource = m_videoList;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, including a failed request, shows this network alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #region 列表设备
        //传递设备相关消息
        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is IotVideo video)
            {
                Navigation.PushAsync(new VideoInfoPage(video, this));
            }
            // Clearing the selection lets the same row be tapped again, because ItemSelected fires
            // only when the selection changes.
            lvwDevices.SelectedItem = null;
        }
        #endregion
    }
}
