/*
 * Shows the details of one farm machine passed in by the caller. Each time the page appears, it
 * fills the status and address labels from that machine, then fetches the full details by its Id
 * and makes them the page's BindingContext. A failed request only shows a short alert. The back
 * button returns to the previous page, and both the history button and the work-info tap open the
 * same history page for this machine.
 */
using System;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AgriIot.Pages.Machine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgriInfoPage : ContentPage
    {
        /// <summary>
        /// 当前农机对象
        /// </summary>
        private MechineModel m_currentMechine;

        /// <summary>
        /// 我的农机详情界面的构造函数
        /// </summary>
        /// <param name="mechine"></param>
        public AgriInfoPage(MechineModel mechine)
        {
            InitializeComponent();
            m_currentMechine = mechine;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            lbl_status.Text = m_currentMechine.StrStatus;
            lbl_address.Text = m_currentMechine.Address;
            // This runs on every appearance, including when returning from the history page, so
            // the details are fetched again each time.
            await RequestMechineInfo();
        }

        /// <summary>
        /// 请求农机详情的数据
        /// </summary>
        /// <returns></returns>
        private async Task RequestMechineInfo()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetMechineDetailDataAsync(m_currentMechine.Id);
                // A non-zero status or a null result leaves the previous BindingContext in place
                // and shows no message.
                if (result.Status == 0)
                {
                    var model = result.Result;
                    if (model != null)
                    {
                        BindingContext = model;
                    }
                }
            }
            catch
            {
                // Any exception, not only a network failure, shows this same alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }



        /// <summary>
        /// 返回按钮的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// 农机历史轨迹点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void History_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AgriHistoryPage(m_currentMechine));
        }

        /// <summary>
        /// 作业信息的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // This opens the same page as History_Clicked.
            Navigation.PushAsync(new AgriHistoryPage(m_currentMechine));
        }
    }
}
