/*
 * Loads and lists logs for one device over a date range chosen with two date pickers, which
 * default to the three days up to today. The list reloads each time the page appears and on each
 * save click. A request is refused with an alert when the start is after the end; otherwise
 * ApiClient is queried with both dates as yyyy-MM-dd strings and the returned array is bound to
 * the list view. Failures show a short alert through the IMessage dependency service.
 */
using System;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogsPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so later back clicks do nothing.
        /// </summary>
        private bool m_disposed = false;

        /// <summary>
        /// Device id sent with every log request.
        /// </summary>
        private int m_deviceId;

        public LogsPage(int devId)
        {
            this.InitializeComponent();

            m_deviceId = devId;

            // 主机时间
            this.start_day.Date = DateTime.Now.AddDays(-3);
            // Opened on the 10th, the pickers show the 7th through the 10th.
            this.end_day.Date = DateTime.Now;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so coming back to the page reloads the list with the
            // currently picked range.
            await RequestLogsData();
        }  // end protected override void OnAppearing()

        /// <summary>
        /// 返回
        /// </summary>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag makes PopAsync run at most once even if the button is tapped again
                // before the page leaves.
                if (!m_disposed)
                {
                    // 并触发关闭事件
                    this.Navigation.PopAsync();

                    m_disposed = true;
                }
            } // end lock(this)
        }  // end void IbtnBack_Click(object sender, EventArgs e)

        /// <summary>
        /// 保存数据
        /// </summary>
        async void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Start after end stops here with an alert and sends no request.
            if (this.start_day.Date.CompareTo(this.end_day.Date) > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }

            await RequestLogsData();
        }  // end void BtnSave_Clicked(object sender, EventArgs e)

        /// <summary>
        /// 请求日志信息
        /// </summary>
        async Task RequestLogsData()
        {
            try
            {
                // 获取调整参数
                DateTime beg = this.start_day.Date;
                DateTime end = this.end_day.Date;

                if (beg.CompareTo(end) > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                    return;
                }

                // 搜索指令记录
                ArrayResult<DRANOROLog> response = await ApiClient.GetInstance().GetWaterFertilizerLogsAsync(
                    m_deviceId, beg.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd")
                );

                // 反馈信息
                if (response.Status == 0)
                {
                    // 处理返回列表
                    if (response.Result != null)
                    {
                        // A null Result leaves the previous list in place; only a non-null array
                        // replaces ItemsSource.
                        DRANOROLog[] logs = response.Result;
                        this.lvw_normal.ItemsSource = logs;
                    }
                }
                else
                {
                    // A non-zero Status shows the server's Msg text as the alert.
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception from the request or its result is reported as a network problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }  // end async Task RequestLogsData()
    } // end public partial class LogsPage : ContentPage
}
