/*
 * Shows one expert's details, keyed by the id given to the constructor. On first appearance the
 * page fetches the expert through ApiClient, fills in a default photo when none is set, and binds
 * the page to the result. A flag keeps later appearances from fetching again. A back button pops
 * the page.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Expert
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer  
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpertDetailPage : ContentPage
    {

        //接收数据标志位
        private int m_dataLoad;

        //接收的信息
        private string m_expertId;
        /// <summary>
        ///  专家信息页
        /// </summary>
        public ExpertDetailPage(string expertId)
        {
            InitializeComponent();
            // Kept for OnAppearing, which loads the data after construction rather than in the
            // constructor.
            m_expertId = expertId;

        }

        /// <summary>
        /// 页面显示时 初始化数据，设置数据标志位
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            //加载数据
            if (global::System.Threading.Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // RequestExpertData catches its own exceptions, so this await completes even when
                // the request fails.
                await RequestExpertData(m_expertId);
                // Set after every attempt, including a failed request or a nonzero status, so a
                // failed load is not retried when the page appears again.
                global::System.Threading.Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 返回上一个页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, global::System.EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// 获取专家信息
        /// </summary>
        /// <param name="expertId"></param>
        /// <returns></returns>
        private async global::System.Threading.Tasks.Task RequestExpertData(string expertId)
        {
            try
            {
                EntityResult<Experts> expertResult = await ApiClient.GetInstance().GetExpertInfoAsync(expertId);
                // Only status 0 with a non-null result updates the page; anything else leaves the
                // previous BindingContext in place.
                if (expertResult.Status == 0)
                {
                    Experts expert = expertResult.Result;
                    if (expert != null)
                    {
                        if (string.IsNullOrEmpty(expert.Photo))
                        {
                            // Gives the bound image a local placeholder when the expert has no
                            // photo.
                            expert.Photo = "head_user.png";
                        }
                        BindingContext = expert;

                    }
                }
            }
            catch
            {
                // Any exception from the call, or from building the result, ends up here.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
