/*
 * Shows the signed-in user's settings page. On appearance it fetches the user profile from the
 * API, fills the name label and avatar, and routes taps to other pages. m_dataLoad records a
 * successful load, so later appearances skip the request unless IsDataReUpdate asks for a refresh.
 * An expired token or the exit button clears the login flag in the shared cache and returns to the
 * root page.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Pages.System;
using AgriIot.PlatServe;
using AgriIot.Serve;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserSettingPage : ContentPage, IDataUpdatable
    {
        private volatile bool m_disposed;
        private volatile int m_dataLoad;   // 数据仅需加载一次( 0 : unload; 1 : load; )
        private User userInfo;

        /// <summary>
        /// When true, the next appearance reloads the profile even after a successful load; it is
        /// cleared after that attempt.
        /// </summary>
        public bool IsDataReUpdate { get; set; }

        public UserSettingPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A failed request leaves m_dataLoad at 0, so the next appearance tries again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                lbl_cur_version.Text = DependencyService.Get<IAppInfos>().AppVersion;
                await RequestUser();

                IsDataReUpdate = false;
            }
        }

        private async Task RequestUser()
        {
            try
            {
                EntityResult<User> result = await ApiClient.GetInstance().GetUserAsync();
                if (result.Status == ResultCode.Success)
                {
                    userInfo = result.Result;
                    UpdateView(userInfo);
                    // Set only after the view is filled, so a failed or rejected request never
                    // blocks a retry.
                    Thread.VolatileWrite(ref m_dataLoad, 1);
                }
                else if (result.Status == ResultCode.TokenUnvalid)
                {
                    // The alert is awaited first, so the user dismisses it before the page stack
                    // is cleared.
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else if (result.Status == ResultCode.ServerError)
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
            }
            catch (Exception)
            {
                // Any exception here, including one from a null result, produces this one generic
                // message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void UpdateView(User user)
        {
            // The nickname is shown when present; otherwise the account name is shown.
            if (!string.IsNullOrEmpty(user.NickName))
            {
                lbl_account.Text =  user.NickName;
            }
            else
                lbl_account.Text = user.Account;

            if (!string.IsNullOrEmpty(user.HeadPath))
            {
                try
                {
                    // Caching is off, so a changed avatar at the same address is fetched again.
                    img_head.Source = new UriImageSource
                    {
                        CachingEnabled = false,
                        Uri = new Uri(user.HeadPath)
                    };
                }
                catch (Exception)
                {
                    // A HeadPath that is not a valid absolute URI makes the Uri constructor throw,
                    // and the bundled default image is shown instead.
                    img_head.Source = "head_user.png";
                }
            }
            else
                img_head.Source = "head_user.png";
        }

        #region event OnClick

        private void UserInfo_Tapped(object sender, EventArgs e)
        {
            // userInfo is null here if no load has succeeded yet.
            Navigation.PushAsync(new UserInfoPage(userInfo,this));
        }

        private void ModifyPassword_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PasswordModifyPage());
        }

        private void AfterSales_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AfterSalePage());
        }

        private void AboutUs_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AboutUsPage());
        }

        private async void BtnExit_Clicked(object sender, EventArgs e)
        {
            CommonCache.GetInstance().Islogin = false;
            await Navigation.PopToRootAsync();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // m_disposed is never reset, so only the first back tap pops this page and repeated
            // taps cannot pop further pages.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

        }

        #endregion

    }
}
