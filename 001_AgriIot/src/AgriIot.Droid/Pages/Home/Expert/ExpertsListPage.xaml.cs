/*
 * Shows a list of experts and a dimmed crop overlay. Each appearance fetches the expert count with
 * a one-record page, then fetches all of them in a single page of that size. Experts with no photo
 * get a default image, and the list is bound and sized to its rows. A status of -2 alerts the
 * user, clears the login flag and pops to the root page. Selecting an expert opens its detail
 * page; tapping the crop area or the background shows or hides the overlay.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Video
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpertsListPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Backs the crop overlay; Crop_Tapped copies its values into a new list on each tap.
        /// </summary>
        private global::System.Collections.Concurrent.ConcurrentDictionary<string, Crop> m_allPlantsDict = new global::System.Collections.Concurrent.ConcurrentDictionary<string, Crop>();
        /// <summary>
        /// 0 means not loaded and 1 means loaded; it is read and written with volatile access.
        /// </summary>
        private int m_dataLoad = 0;
        private bool m_disposed = false;

        private List<Experts> m_expVideoList = new List<Experts>();
        private Crop m_currentCrop = null;

        /// <summary>
        /// When true, OnAppearing reloads even if the loaded flag is set.
        /// </summary>
        public bool IsDataReUpdate { get; set; } = false;

        public ExpertsListPage()
        {
            InitializeComponent();

            // Black at 0.7 alpha dims the page behind the crop overlay.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is set only after the request finishes, and OnDisappearing resets it, so
            // each return to the page refetches.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await RequestVideoDatasAsync();

                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag make any later back tap a no-op, so PopAsync runs at most once.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async Task RequestVideoDatasAsync()
        {
            try
            {
                //获取专家总数
                m_expVideoList.Clear();
                // Page 1 with size 1 is requested only to read RecordCount.
                PageResult<Experts> expRsp = await ApiClient.GetInstance().GetExpertsAsync(1, 1);
                if (expRsp.Status == 0)
                {
                    if (expRsp.Result != null)
                    {
                        // For example, a RecordCount of 25 becomes GetExpertsAsync(1, 25), which
                        // returns every expert in one page.
                        PageResult<Experts> loadRsp = await ApiClient.GetInstance().GetExpertsAsync(1, expRsp.RecordCount);
                        if (loadRsp.Status == 0 && loadRsp.Result != null)
                        {
                            foreach(Experts obj in loadRsp.Result)
                            {
                                if(string.IsNullOrEmpty(obj.Photo))
                                {
                                    obj.Photo = "head_user.png";
                                }
                                m_expVideoList.Add(obj);
                            }
                        }
                    }

                    // For example, 8 experts with a RowHeight of 60 give a HeightRequest of 480.
                    video_listview.HeightRequest = m_expVideoList.Count * video_listview.RowHeight;
                    // The same List instance is reused and raises no change events, so clearing
                    // ItemsSource first forces the list view to rebind.
                    video_listview.ItemsSource = null;
                    video_listview.ItemsSource = m_expVideoList;
                }
                else if (expRsp.Status == -2)
                {
                    // Status -2 is handled as an expired login.
                    await ResultTokenInvalid();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(expRsp.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, from either request or from binding, shows the same network
                // alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void Crop_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(true);

            crop_listview.ItemsSource = m_allPlantsDict.Values.ToList();
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(false);
        }

        private void ShowPlantsView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
        }

        private void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Experts obj = e.SelectedItem as Experts;
            if (obj != null)
            {
                Navigation.PushAsync(new AgriIot.Pages.Home.Expert.ExpertDetailPage(obj.Id));
            }

            // Clearing the selection lets the same row fire ItemSelected again on the next tap.
            video_listview.SelectedItem = null;
        }

        private async Task ResultTokenInvalid()
        {
            await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
            // Marks the user as logged out before leaving the page.
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopToRootAsync();
        }

        private void Crops_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ExpertVideo obj = e.SelectedItem as ExpertVideo;
            if (obj != null)
            {
                Navigation.PushAsync(new ExpertVideoInfoPage(obj));
            }

            // Reset so the same crop row can be selected again.
            crop_listview.SelectedItem = null;
        }
    }
}
