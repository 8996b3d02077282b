/*
 * Shows the app version, opens web pages for the about, service agreement and privacy rows,
 * switches an advanced mode kept in CommonCache, and runs an app update when the version row is
 * tapped. On iOS the update opens a download link; on Android it subscribes to MessagingCenter
 * messages, checks install permission and starts an APK download whose progress arrives as
 * "AppUpdate" messages. m_disposed, checked under a lock on the page, lets leaving happen once and
 * makes late progress callbacks do nothing. b_showProgress records that a download started, so the
 * exit paths remove the subscriptions.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.PlatServe;
using AgriIot.Serve;
using AgriIot.Common;
using System;
using System.Threading.Tasks;
using System.Net.Http;

namespace AgriIot.Pages.System
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage
    {
        bool m_disposed = false;
        bool b_firstload = false;
        bool b_showProgress = false;

        public AboutUsPage()
        {
            InitializeComponent();

            // The switch drives advanced mode through this handler, which both updates the visible
            // rows and stores the new value in the cache.
            swNetwork.Toggled += ChkRememberPassword_CheckedChanged;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            var ver = DependencyService.Get<IAppInfos>().AppVersion;
            lbl_version.Text = "Version" + ver;
            lbl_cur_version.Text = ver;

            // The cached mode is reapplied on every appearance, so the rows and switch match a
            // mode changed elsewhere while the page was hidden.
            if (CommonCache.GetInstance().IsAdvancedMode)
            {
                updateModeViews(true);
            }
            else
            {
                updateModeViews(false);
            }
        }

        #region 界面操作

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and m_disposed make a second tap do nothing, so the page is popped only
            // once.
            lock (this)
            {
                if (!m_disposed)
                {
                    if (b_showProgress)
                    {
                        MessagingCenter.Unsubscribe<AboutUsPage, double>(this, "AppUpdate");
                    }

                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var itemData = sender as StackLayout;
            if (itemData != null)
            {
                var title = "";
                var url = "";
                if (itemData == stack_about)
                {
                    title = "关于我们";
                    url = "http://www.company.example/";
                }
                else if (itemData == stack_service)
                {
                    title = "服务协议";
                    url = Api.ApiClient.ServerUrl("http://203.0.113.10:6021/ServiceAgree");
                }
                else if (itemData == stack_private)
                {
                    title = "隐私政策";
                    url = Api.ApiClient.ServerUrl("http://203.0.113.10:6021/PrivatePolycy");
                }
                else if (itemData == stack_version)
                {
                    // The version row starts the update check instead of a web page; the return
                    // skips the page push below.
                    await CheckUpdate(); return;
                }

                await Navigation.PushAsync(new WebViewPage(title, url));
            }
        }

        void Change_TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (CommonCache.GetInstance().IsAdvancedMode)
            {
                DependencyService.Get<IMessage>().ShortAlert("当前已为高级模式");
            }
            else
            {
                // This tap can only turn the mode on; turning it off is left to the switch.
                CommonCache.GetInstance().IsAdvancedMode = true;
                DependencyService.Get<IMessage>().ShortAlert("高级模式已开启");

                updateModeViews(true);
            }
        }

	    void ChkRememberPassword_CheckedChanged(object sender, ToggledEventArgs e)
	    {
            var isChecked = e.Value;
            updateModeViews(isChecked);

            CommonCache.GetInstance().IsAdvancedMode = isChecked;
	    }

        /// <summary>
        /// Setting IsToggled to the value it already has raises no Toggled event, so calling this
        /// from OnAppearing does not write the cache again.
        /// </summary>
        void updateModeViews(bool bshow)
        {
           stack_mode.IsVisible = bshow;
           model_line.IsVisible = bshow;
           swNetwork.IsToggled = bshow;
        }

        #endregion

        /// <summary>
        /// Returns true when the user accepts the prompt, including the Android case where install
        /// permission is still missing. Returns false when the user declines or anything throws.
        /// </summary>
        private async Task<bool> CheckUpdate()
        {
            var bRet = false;
            try
            {
                // Hides any progress views left showing before the prompt appears.
                ShowProgressView(false);
                if (await DisplayAlert("提示", "新版本已发布，是否更新升级?", "立即更新", "以后再说"))
                {
                    switch (Xamarin.Forms.Device.RuntimePlatform)
                    {
                        case Xamarin.Forms.Device.iOS:
                        {
                            // The package name decides the target: a matching name opens an
                            // in-house manifest install, any other opens the store listing.
                            if (DependencyService.Get<IAppInfos>().AppPackageName.Contains("内测"))
                            {
                                DependencyService.Get<IAppInfos>().AppJumpDownLoad("itms-services://?action=download-manifest&url=https://gitee.com/example-user/test-app/raw/master/web/wwwroot/version_apk/manifest.plist");
                            }
                            else
                            {
                                DependencyService.Get<IAppInfos>().AppJumpDownLoad("https://apps.apple.com/us/app/sample-app/id0000000000");
                            }
                        }
                            break;

                        case Xamarin.Forms.Device.Android:
                        {
                            // Subscribing before the permission check lets a later "apk_install"
                            // message, carrying the permission result, start the download.
                            AddNotify();
                            if (DependencyService.Get<IPermission>().CheckUpdateApkInstallPerssion(this))
                            {
                                UpdateAnroidApk();
                            }
                            else
                            {
                                return true;
                            }
                        }
                            break;

                        default:
                            break;
                    }
                    bRet = true;
                }
            }
            catch
            {
            }
            return bRet;
        }

        void UpdateAnroidApk()
        {
            // Marks that subscriptions are live, so both exit paths know to unsubscribe.
            b_showProgress = true;
            ShowProgressView(true);
            // The download address is built from the package ID. Progress and failure come back as
            // "AppUpdate" messages handled in AddNotify.
            DependencyService.Get<IVersionManager>().Update(Api.ApiClient.ServerUrl("http://203.0.113.20:6606/ota/sxApp/" + DependencyService.Get<IAppInfos>().AppPackageID + ".apk"), this);
        }

        void ShowProgressView(bool show)
        {
            bgStack.IsVisible = show;
            groupView.IsVisible = show;
            stack_list.IsVisible = show;
        }

        void AddNotify()
        {
            // Progress values below -1 mean failure, 1 means finished, and other values are a
            // fraction shown as a percentage.
            MessagingCenter.Subscribe<AboutUsPage, double>(this, "AppUpdate", (sender, value) =>
            {
                // The update runs on the main thread because it changes views. The m_disposed
                // check drops messages that arrive after the page was left.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (value < -1)
                                {
                                    ShowProgressView(false);
                                    DependencyService.Get<IMessage>().ShortAlert("升级失败，请确认服务端是否有新版本");
                                }
                                else
                                {
                                    // At 1 the overlay is hidden, but the bar and labels still get
                                    // their final value.
                                    if (value == 1)
                                    {
                                        ShowProgressView(false);
                                    }
                                    progress_bar.Progress = value;
                                    // Convert.ToInt32 rounds half to even. For example, 0.375
                                    // gives 37.5, which becomes 38.
                                    var i = Convert.ToInt32((value * 100));
                                    lbl_bar_value1.Text = i.ToString();
                                    lbl_bar_value2.Text = i.ToString();
                                }
                            }
                            catch (Exception)
                            {
                                ShowProgressView(false);
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            }, null);

            // The boolean tells whether install permission was granted. If it was, the same
            // download path as a direct update runs.
            MessagingCenter.Subscribe<AboutUsPage, bool>(this, "apk_install", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (model)
                    {
                        UpdateAnroidApk();
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您申请文件权限被拒绝，请在设置中开启权限");
                    }
                });
            }, null);
        }

        /// <summary>
        /// The hardware back button removes both subscriptions when a download was started, marks
        /// the page left and defers to the base behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    if (b_showProgress)
                    {
                        MessagingCenter.Unsubscribe<AboutUsPage, double>(this, "AppUpdate");
                        MessagingCenter.Unsubscribe<AboutUsPage, bool>(this, "apk_install");
                    }
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
                // Once the page is marked left, returning true consumes any further back presses.
                return true;
            }
        }
    }
}
