/*
 * Settings page for one device, identified by the id and name given to the constructor. Tapping an
 * item pushes a point, trigger or gateway page for that device, and the exit button clears cached
 * mode and login flags before returning. Two sync actions post a hardware or software sync request
 * for the device. Each spins its own activity indicator, and both share one busy flag so that only
 * one request runs at a time.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Pages.Home.ShuifeiJi.Page.Gateway;
using AgriIot.Pages.Home.ShuifeiJi.Page.Trigger;
using AgriIot.Serve;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShuifeiJiSettingPage : ContentPage
    {
        private int m_dataLoad;
        /// <summary>
        /// Every child page and both sync requests receive this id, while the name is passed on
        /// only to the point settings page.
        /// </summary>
        private int m_deviceId;

        private string m_name;
        /// <summary>
        /// Busy flag shared by both sync routines. It is set when a request starts and cleared on
        /// success, on a server error and on an exception.
        /// </summary>
        private bool m_isSyncDownData;

        public ShuifeiJiSettingPage(int devId, string name)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_name = name;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (m_dataLoad == 0)
            {
                Interlocked.Exchange(ref m_dataLoad, 1);
            }
        }

        private async void BtnExit_Clicked(object sender, EventArgs e)
        {
            // The shared cache is cleared before the page is popped, so it no longer reports
            // advanced mode or a login once this page is left.
            CommonCache.GetInstance().IsAdvancedMode = false;
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopAsync();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Set_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PLCPointSetingPage(m_deviceId, m_name));
        }

        private void Alarm_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DRANOROTriggerPage(m_deviceId));
        }

        private void Gateway_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new GatewaySetingPage(m_deviceId));
        }

        private async void HardTongbu_Tapped(object sender, EventArgs e)
        {
            // A tap is refused while either sync runs, because both routines use the same flag.
            // For example, tapping hardware sync during a software sync only shows the alert.
            if (m_isSyncDownData)
            {
                DependencyService.Get<IMessage>().ShortAlert("正在进行同步，请稍后点击");
                return;
            }

            await RequestSyncDownHardware();
        }

        private async void SoftTongbu_Tapped(object sender, EventArgs e)
        {
            if (m_isSyncDownData)
            {
                DependencyService.Get<IMessage>().ShortAlert("正在进行同步，请稍后点击");
                return;
            }

            await RequestSyncDownSoftware();
        }

        public async Task RequestSyncDownHardware()
        {
            try
            {
                m_isSyncDownData = true;
                indicator_hard.IsRunning = true;
                ResultType resultType = await ApiClient.GetInstance().PostSyncDownHardwareAsync(m_deviceId);
                // A status of 0 counts as success, and any other status shows the message returned
                // with the result.
                if (resultType.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("同步成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(resultType.Msg);
                }
                indicator_hard.IsRunning = false;
                m_isSyncDownData = false;
            }
            catch (Exception)
            {
                // Any exception resets the flag and the indicator, so the sync items work again,
                // and is reported to the user as a network problem.
                m_isSyncDownData = false;
                indicator_hard.IsRunning = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Same steps as the hardware routine, but it calls the software sync request and drives
        /// indicator_soft.
        /// </summary>
        public async Task RequestSyncDownSoftware()
        {
            try
            {
                m_isSyncDownData = true;
                indicator_soft.IsRunning = true;
                ResultType resultType = await ApiClient.GetInstance().PostSyncDownSoftwareAsync(m_deviceId);
                if (resultType.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("同步成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(resultType.Msg);
                }
                indicator_soft.IsRunning = false;
                m_isSyncDownData = false;
            }
            catch (Exception)
            {
                m_isSyncDownData = false;
                indicator_soft.IsRunning = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

    }
}
