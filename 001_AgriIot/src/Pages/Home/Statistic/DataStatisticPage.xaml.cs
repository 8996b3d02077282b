/*
 * Shows the statistics returned by the API client in a list view and opens a detail page for a
 * tapped entry. OnAppearing calls GetStatistics when m_dataLoad is 0 or IsDataReUpdate is set.
 * Because OnDisappearing always resets m_dataLoad to 0, the list reloads on every appearance,
 * including a return from the detail page. GetStatistics rebinds the list on the main thread, and
 * a status of -2 logs the user out and returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgriIot.Api;
using AgriIot.Api.Models;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Statistic
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataStatisticPage : ContentPage, Serve.IDataUpdatable
    {
        /// <summary>
        /// Bound as the list view's ItemsSource; a successful fetch replaces it with the results
        /// plus a trailing null.
        /// </summary>
        private List<Api.Models.Statistics> m_modelDataList = new List<Api.Models.Statistics>();
        /// <summary>
        /// 0 means not loaded and 1 means loaded; it is accessed only through volatile reads and
        /// writes.
        /// </summary>
        private int m_dataLoad = 0;
        private bool m_disposed = false;

        public DataStatisticPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When true, OnAppearing reloads even if m_dataLoad is 1.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (0 == global::System.Threading.Thread.VolatileRead(ref m_dataLoad) || IsDataReUpdate)
            {
                await GetStatistics();

                // Set after GetStatistics finishes, even after a failure, because GetStatistics
                // catches its own exceptions.
                global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Once PopAsync has been issued, m_disposed stops repeated taps from popping further
            // pages.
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
        /// 获取统计
        /// </summary>
        /// <returns></returns>
        public async global::System.Threading.Tasks.Task GetStatistics()
        {

            try
            {
                // A fetch that fails or returns no data leaves this list empty but does not rebind
                // it.
                m_modelDataList.Clear();

                ArrayResult<Statistics> result = await ApiClient.GetInstance().GetStatisticsAsync();

                if (0 == result.Status)
                {
                    Statistics[] resultarray = result.Result;

                    if (null != resultarray && resultarray.Length > 0)
                    {
                        m_modelDataList = resultarray.ToList();


                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // The null adds an extra row at the end, so 3 results give 4 rows;
                            // selecting it does nothing because the selection handler skips null.
                            m_modelDataList.Add(null);
                            // Nulling ItemsSource first makes the view drop its old rows before
                            // the new list is bound.
                            lv_statistic.ItemsSource = null;
                            lv_statistic.ItemsSource = m_modelDataList;
                        });
                        return;
                    }
                }
                else if (-2 == result.Status)//超时退出
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");

                    Common.CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                    return;
                }
                else
                {
                    // Any status other than 0 or -2 shows the server's message. Status 0 with no
                    // results falls through and shows nothing.
                    DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Every exception gets the same network-error alert.
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Api.Models.Statistics model = e.SelectedItem as Api.Models.Statistics;

            if (null != model)
            {
                /*跳转统计详情*/
                Navigation.PushAsync(new DataStatisticDetailPage(model));
            }

            // Clearing the selection lets the same row open again. It also raises this handler
            // with a null item, which the null check ignores.
            lv_statistic.SelectedItem = null;
        }

        private void AddStatisticRecognizer_Tapped(object sender, EventArgs e)
        {
            DependencyService.Get<Serve.IMessage>().ShortAlert("功能暂未开放");
        }

        private void CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {

        }
    }
}
