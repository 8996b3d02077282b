/*
 * Drives the login screen: it checks the inputs, signs in through ApiClient, optionally remembers
 * the account and password, opens a SignalR hub connection and then pushes the main tabbed page.
 * The hub state is kept in m_status as one of four int codes, read and written with volatile
 * operations. StartHubAsync registers handlers that decode pushed strings and rebroadcast them
 * over MessagingCenter with this page as sender. ConnectAsync retries until the connection starts
 * or the status changes, Connection_Closed reconnects after a drop, and StopHubAsync tears the
 * connection down. OnAppearing stops any live hub before a possible automatic re-login.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.PlatServe;
using AgriIot.Serve;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Values stored in m_status. ConnectAsync keeps retrying only while it equals
        /// HubConnecting, so writing any other value ends the retries.
        /// </summary>
        private const int HubClosed = 0;
        private const int HubConnecting = 1;
        private const int HubConnected = 2;
        private const int HubClosing = 3;
        /// <summary>
        /// Returned by SetPointValue when the hub is not connected or the invoke throws.
        /// </summary>
        private const int SetValueFailed = -10;

        //连接hub状态
        private int m_status;
        /// <summary>
        /// Kept as the int m_sleep (1 or 0) because Thread.VolatileRead and VolatileWrite work on
        /// int, not bool.
        /// </summary>
        public bool IsSleep
        {
            get { return Thread.VolatileRead(ref m_sleep) == 1; }
            set { Thread.VolatileWrite(ref m_sleep, value ? 1 : 0); }
        }
        private int m_sleep;
        //服务端推送
        private HubConnection m_connection;
        /// <summary>
        /// Used only by the OnDigital and OnAnalog handlers, so decoding and sending of point
        /// messages never overlap with each other.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly IDescriablize m_descriablize;
        /// <summary>
        /// Replaced before each connect sequence. StopHubAsync cancels it so that a pending
        /// StartAsync gives up.
        /// </summary>
        private CancellationTokenSource m_tokenSource;

        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);     //隐藏当前页的导航条
            // Black with alpha 0.7, which gives a dimmed overlay behind the privacy popup.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_descriablize = DependencyService.Get<IDescriablize>();
            cus_wkview.WebURL = ApiClient.ServerUrl("http://203.0.113.10:6021/PrivatePolycy");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var bRet = false; ;
            entAccount.Focus();
            // Any state other than closed, including connecting, means an earlier connection
            // object exists. Stopping it first keeps a later login from leaving two hubs alive.
            if (Thread.VolatileRead(ref m_status) != HubClosed)
                await StopHubAsync();
            if (DependencyService.Get<IUserPreferences>().GetBoolean("remember"))
            {
                chkRememberPassword.IsChecked = true;
                entAccount.Text = DependencyService.Get<IUserPreferences>().GetString("account");
                entPassword.Text = await GetRememberedPasswordAsync();
                // Automatic login needs both the remember flag and the cached Islogin flag, which
                // LoginAsync sets after a successful sign-in.
                if (CommonCache.GetInstance().Islogin && !bRet)
                    await LoginAsync();
            }
            else
                chkRememberPassword.IsChecked = false;
            // The agreement strip stays visible until the policy is accepted, and BtnLogin_Clicked
            // refuses to log in while it shows.
            if (DependencyService.Get<IUserPreferences>().GetBoolean("check_private"))
                stack_zhengce.IsVisible = false;
        }

        /// <summary>
        /// 登录界面的登录按钮
        /// </summary>
        private async void BtnLogin_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(entAccount.Text))
            {
                await DisplayAlert(string.Empty, "请输入用户名", "确定");
                return;
            }
            if (string.IsNullOrEmpty(entPassword.Text))
            {
                await DisplayAlert(string.Empty, "请输入密码", "确定");
                return;
            }
            if (stack_zhengce.IsVisible)
            {
                DependencyService.Get<IMessage>().ShortAlert("请确认用户协议和隐私政策是否已知晓");
                return;
            }
            await LoginAsync();
        }
        /// <summary>
        /// 登录
        /// </summary>
        private async Task LoginAsync()
        {
            try
            {
                // Trimmed values are both sent to the server and stored when remembering, so the
                // saved credentials match the ones that worked.
                var account = entAccount.Text.Trim();
                var password = entPassword.Text.Trim();
                indicator.IsRunning = true;
                indicator.IsVisible = true;
                //登录
                if (await ApiClient.GetInstance().LoginAsync(account, password))
                {
                    // Login waits here until the hub has connected, because ConnectAsync keeps
                    // retrying every 5 s while the status is connecting. If the server is
                    // unreachable, navigation is held back until a start succeeds or StopHubAsync
                    // intervenes.
                    await StartHubAsync();
                    if (chkRememberPassword.IsChecked)
                    {
                        DependencyService.Get<IUserPreferences>().SetBoolean("remember", true);
                        DependencyService.Get<IUserPreferences>().SetString("account", account);
                        // The password goes to SecureStorage, and any plain copy in the
                        // preferences is cleared.
                        await SaveRememberedPasswordAsync(password);
                    }
                    else
                        DependencyService.Get<IUserPreferences>().SetBoolean("remember", false);
                    // Read by OnAppearing to decide whether to log in again automatically when the
                    // page reappears.
                    CommonCache.GetInstance().Islogin = true;
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    await Navigation.PushAsync(new MainTabbedPage());   //进入tabbedpage主页面
                }
                else
                {
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                    await DisplayAlert(string.Empty, "账号或密码错误", "确定");
                }
            }
            catch (Exception)
            {
                // Any exception from login, saving or navigation lands here. StartHubAsync catches
                // its own exceptions.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                await DisplayAlert(string.Empty, "网络异常", "确定");
            }
        }
        /// <summary>
        /// Migrates a plaintext password left in the preferences into SecureStorage and clears the
        /// preference. The plain value is returned even if that copy fails. Otherwise it reads
        /// SecureStorage and returns null when the read throws.
        /// </summary>
        private async Task<string> GetRememberedPasswordAsync()
        {
            var prefs = DependencyService.Get<IUserPreferences>();
            var stored = prefs.GetString("password");
            if (!string.IsNullOrEmpty(stored))
            {
                try
                {
                    await SecureStorage.SetAsync("password", stored);
                    prefs.SetString("password", string.Empty);
                }
                catch (Exception) { }
                return stored;
            }
            try
            {
                return await SecureStorage.GetAsync("password");
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// If SecureStorage throws, the step that clears the plaintext preference is skipped and
        /// nothing is reported.
        /// </summary>
        private async Task SaveRememberedPasswordAsync(string password)
        {
            try
            {
                await SecureStorage.SetAsync("password", password);
                DependencyService.Get<IUserPreferences>().SetString("password", string.Empty);
            }
            catch (Exception) { }
        }
        private void Private_Tapped(object sender, EventArgs e)
        {
            ShowPopWebView(true);
        }
        /// <summary>
        /// 暂不同意
        /// </summary>
        private void DisAgree_Tapped(object sender, EventArgs e)
        {
            // Declining records false and shows the strip again, which blocks button login.
            DependencyService.Get<IUserPreferences>().SetBoolean("check_private", false);
           stack_zhengce.IsVisible = true;
           ShowPopWebView(false);
        }
        /// <summary>
        /// 同意
        /// </summary>
        private void Agree_Tapped(object sender, EventArgs e)
        {
            DependencyService.Get<IUserPreferences>().SetBoolean("check_private", true);
           stack_zhengce.IsVisible = false;
           ShowPopWebView(false);
        }
        /// <summary>
        /// The popup, its dimmed background and the group are toggled together so they appear and
        /// vanish as one.
        /// </summary>
        private void ShowPopWebView(bool bShow)
        {
            pop_webview.IsVisible = bShow;
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
        }
        #region 实时数据SingalR
        public async Task StartHubAsync()
        {
            try
            {
                // Set before the connection is built, so that ConnectAsync's loop condition
                // already holds when it runs.
                Thread.VolatileWrite(ref m_status, HubConnecting);
                m_connection = new HubConnectionBuilder()
                    .WithUrl(ApiClient.GetInstance().GetMessageSendPath, options =>
                    {
                        // The provider is evaluated when the connection needs a token, so
                        // reconnects pick up the current ApiClient token.
                        options.AccessTokenProvider = () => Task.FromResult(ApiClient.GetInstance().Token);
                    })
                    .Build();
                m_connection.On<string>("OnDigital", message =>
                {
                    lock (m_lock)
                    {
                        // Only messages that decode as the Digital type are rebroadcast under
                        // "Digital"; undecodable ones are dropped.
                        if (m_descriablize.TryDescriablizePointMessage(message, ComConstants.MessageType.Digital, out MessagePushModelDigital model))
                            MessagingCenter.Send(this, "Digital", model);
                    }
                });
                m_connection.On<string>("OnAnalog", message =>
                {
                    lock (m_lock)
                    {
                        if (m_descriablize.TryDescriablizePointMessage(message, ComConstants.MessageType.Analog, out MessagePushModelAnalog model))
                            MessagingCenter.Send(this, "Analog", model);
                    }
                });
                m_connection.On<string>("OnStatus", message =>
                {
                    // A decoded status message is sent on the topic named by its Source. Sources
                    // outside the four listed are ignored.
                    if (m_descriablize.TryDescriablizePushStatusMesssage(message, out MessagePushStatus stateModel))
                    {
                        switch (stateModel.Source)
                        {
                            case "land":
                                {
                                    MessagingCenter.Send(this, "land", stateModel);
                                    break;
                                }
                            case "common_program":
                                {
                                    MessagingCenter.Send(this, "common_program", stateModel);
                                    break;
                                }
                            case "rounding_program":
                                {
                                    MessagingCenter.Send(this, "rounding_program", stateModel);
                                    break;
                                }
                            case "pump_house":
                                {
                                    MessagingCenter.Send(this, "pump_house", stateModel);
                                    break;
                                }
                            default:
                                break;
                        }
                    }
                });
                m_connection.On<string>("OnAlarm", message =>
                {
                    MessagePushAlarm tmpModel = m_descriablize.DescriablizeMessageCenterResultFromJson(message);
                    // A null result means the alarm could not be decoded. The "isPushSpeech"
                    // preference decides whether its content also goes to the notification
                    // manager.
                    if (tmpModel != null)
                    {
                        MessagingCenter.Send(this, "Alarm", tmpModel);
                        if (DependencyService.Get<IUserPreferences>().GetBoolean("isPushSpeech"))
                            NoificationManager.GetInstance().MessageReceived(tmpModel.Content);
                    }
                });

                m_tokenSource = new CancellationTokenSource();
                if (await ConnectAsync(m_tokenSource.Token))
                {
                    // The Closed handler is attached only after the first successful start, so
                    // failed initial attempts never trigger Connection_Closed.
                    ApiClient.GetInstance().SetLoginPage(this);
                    m_connection.Closed += Connection_Closed;
                    Thread.VolatileWrite(ref m_status, HubConnected);
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        public async Task StopHubAsync()
        {
            if (Thread.VolatileRead(ref m_status) == HubClosed)
                return;
            // Closing is written first, so a running ConnectAsync loop stops and Connection_Closed
            // ignores the shutdown. The handler is detached before StopAsync so the deliberate
            // close does not start a reconnect.
            Thread.VolatileWrite(ref m_status, HubClosing);
            if (m_tokenSource != null)
                m_tokenSource.Cancel();
            if (m_connection != null)
            {
                m_connection.Closed -= Connection_Closed;
                try
                {
                    await m_connection.StopAsync();
                }
                catch { }
                m_connection = null;
            }
            Thread.VolatileWrite(ref m_status, HubClosed);
        }
        /// <summary>
        /// When connected, returns the int the hub's "SetValue" method yields for the point id.
        /// Otherwise, or on error, it returns -10.
        /// </summary>
        public async Task<int> SetPointValue(long id, string value)
        {
            if (Thread.VolatileRead(ref m_status) == HubConnected)
            {
                try
                {
                    return await m_connection.InvokeAsync<int>("SetValue", id, value);
                }
                catch (Exception e)
                {
                    var stack = e.StackTrace;
                }
            }
            return SetValueFailed;
        }

        private async Task<bool> ConnectAsync(CancellationToken token)
        {
            // Example: the server is down for 12 s, so starts fail and are retried after each 5 s
            // delay until one succeeds. The delay ignores the token, so a cancel during a wait is
            // noticed only at the next loop check or StartAsync call.
            while (Thread.VolatileRead(ref m_status) == HubConnecting)
            {
                try
                {
                    await m_connection.StartAsync(token);
                    return true;
                }
                catch when (token.IsCancellationRequested)
                {
                    return false;
                }
                catch (Exception e)
                {
                    e.ToString();
                    await Task.Delay(5000);
                }
            }
            return false;
        }

        private async Task Connection_Closed(Exception e)
        {
            // The handler reacts only in the connected state, so a close that follows StopHubAsync
            // is ignored. It retries on a fresh token. If ConnectAsync returns false, the status
            // is left as it is.
            if (Thread.VolatileRead(ref m_status) == HubConnected)
            {
                Thread.VolatileWrite(ref m_status, HubConnecting);
                m_tokenSource = new CancellationTokenSource();
                if (await ConnectAsync(m_tokenSource.Token))
                    Thread.VolatileWrite(ref m_status, HubConnected);
            }
        }
        #endregion
    }
}
