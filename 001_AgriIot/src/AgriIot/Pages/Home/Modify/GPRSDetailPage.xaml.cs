/*
 * Shows GPRS usage details for the card number passed to the constructor. Each time the page
 * appears, it shows the number, then awaits the API request. A request code of 0 with a result map
 * fills the labels. Any other code shows the returned message, and any exception shows a fixed
 * alert.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Modify
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GPRSDetailPage : ContentPage
    {
        private string m_netcard;
        /// <summary>
        /// Set after the first back press so later taps pop no further pages.
        /// </summary>
        private bool m_disposed;
        public GPRSDetailPage(string ic_card)
        {
            InitializeComponent();
            m_netcard = ic_card;
        }
        /// <summary>
        /// This runs on every appearance, so returning to the page requests the data again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            lbl_card.Text = m_netcard;
            await RequestWGLine();
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_disposed == false)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        async Task RequestWGLine()
        {
            try
            {
                var model = await Api.ApiClient.GetInstance().GetGPRSAsync(m_netcard);
                // A RequestCode that cannot convert to an int throws and ends in the catch alert.
                if (Convert.ToInt32(model.RequestCode) == 0)
                {
                    Api.Models.GPRSMap map = model.ResultMap;
                    // A code of 0 with a null map leaves all labels unchanged and shows no alert.
                    if (map != null)
                    {
                        lbl_retain.Text = map.remainGprs.ToString();
                        lbl_count.Text = map.totalGprs.ToString();
                        lbl_tc.Text = map.comboValue.ToString();
                        lbl_tctype.Text = map.comboType;
                        lbl_state.Text = map.workingCondition;
                        lbl_valid.Text = map.deadLineDate;
                        lbl_canValue.Text = map.activateDate;
                        lbl_nowstate.Text = map.state;
                    }
                }
                else
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert(model.RequestMsg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
