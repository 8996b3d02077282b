/*
 * Shows one statistic point's time values for a given day in a list. The constructor stores the
 * statistic and day and sets the title. Each time the page appears, GetStatisticDataDay clears the
 * shared m_modelList, fetches the day's values, stamps the statistic's unit onto each one and
 * rebinds the list on the main thread. A status of -2 clears the login flag and returns to the
 * root page. Other statuses and any exception show a short message instead.
 */
using System;
using System.Collections.Generic;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StatisticSubDetailPage : ContentPage
    {
        private bool m_disposed;
        private Api.Models.Statistics m_statistics;
        private string m_day;

        /// <summary>
        /// Reused across loads, so each load clears it first rather than creating a new list.
        /// </summary>
        private List<TimeValue> m_modelList = new List<TimeValue>();

        public StatisticSubDetailPage(Api.Models.Statistics statistic, string day)
        {
            InitializeComponent();
            m_statistics = statistic;
            m_day = day;
            lbl_title.Text = statistic.PointName;
        }

        /// <summary>
        /// Data is fetched again on every appearance, including when navigating back to this page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await GetStatisticDataDay(m_statistics.Id, m_day);
        }

        public async global::System.Threading.Tasks.Task GetStatisticDataDay(string id, string day)
        {
            try
            {
                // Cleared before the request, so a failed request leaves the list empty rather
                // than holding stale values.
                m_modelList.Clear();

                ArrayResult<TimeValue> result = await ApiClient.GetInstance().GetStatisticsDay(id, day);
                if (result.Status == 0)
                {
                    // 设置显示图表的数据源属性 ItemsSource 为空，要在赋值前更改界面显示！！
                
                    if (result.Result != null && result.Result.Length > 0)
                    {
                        foreach (var info in result.Result)
                        {
                            // Each returned value gets the parent statistic's unit so every row
                            // can display it.
                            info.Unit = m_statistics.Unit;
                            m_modelList.Add(info);
                        }

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>{
                            listview_day.IsVisible = true;
                            
                            // The same list instance is assigned each time, so nulling first makes
                            // the assignment register as a change.
                            listview_day.ItemsSource = null;
                            listview_day.ItemsSource = m_modelList;
                        });
                    }
                    else
                    {
                        lbl_nodata.IsVisible = true;
                        listview_day.IsVisible = false;
                    }
                }
                else if (result.Status == -2)
                {
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// m_disposed ensures repeated taps pop this page only once.
        /// </summary>
        void IbtnBack_Click(object sender, EventArgs e)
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

        void BtnSave_Clicked(object sender, EventArgs e)
        {
            
        }

    }
}
