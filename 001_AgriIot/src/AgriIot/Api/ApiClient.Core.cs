// agricalture 分部写作 Weather.TodayInfo / Weather.Forecast7DaysInfoArray（命名空间 AgriIot.Api.Models.Weather）
global using Weather = AgriIot.Api.Models.Weather;
using AgriIot.Api.Models;
using AgriIot.Pages;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AgriIot.Api
{
    /// <summary>
    /// 云平台接口：单例、登录、令牌与各分部共用的字段
    /// </summary>
    public sealed partial class ApiClient
    {
        //服务器地址的环境变量与缺省值
        private const string ServerSetting = "AGRIIOT_SERVER";
        /// <summary>
        /// Already ends with a slash, so the constructor's slash check leaves it unchanged;
        /// ServerUrl keeps only its scheme, host and port.
        /// </summary>
        private const string DefaultServer = "http://127.0.0.1:5000/";
        //身份认证（IdentityServer 的密码模式）
        private const string TokenPath = "connect/token";
        private const string ClientId = "agri_iot_app";
        /// <summary>
        /// LoginAsync sends ClientId and Scope as form fields with the password grant;
        /// offline_access asks the token server for a refresh token as well, though only
        /// access_token is read here.
        /// </summary>
        private const string Scope = "agri_iot_api offline_access";
        //实时消息推送的 hub
        private const string MessageHubPath = "hubs/message";

        /// <summary>
        /// Guards the one-time construction in GetInstance; s_instance stays null until the first
        /// call.
        /// </summary>
        private static readonly object s_lock = new object();
        private static ApiClient s_instance;

        /// <summary>
        /// Always ends with a slash, so relative paths such as "api/v1/alarms/page" resolve under
        /// any path the server setting carries.
        /// </summary>
        private readonly Uri m_serverUri;
        /// <summary>
        /// One handler serves all three clients; each client is created with disposeHandler false,
        /// so disposing one client does not dispose the handler the others still use.
        /// </summary>
        private readonly HttpClientHandler m_handler;
        private readonly HttpClient m_nomalClient;
        //专家系统
        private readonly HttpClient m_edmsClient;
        //第三方接口（视频云、虫情、流量卡）
        private HttpClient mthreePartClient;
        //视频云开放接口
        private readonly string m_fluorCloudUrl;
        /// <summary>
        /// Resolved once through Xamarin's DependencyService; all JSON parsing and serializing in
        /// this class goes through it.
        /// </summary>
        private readonly IDescriablize m_descriablize;

        /// <summary>
        /// Set only by a successful LoginAsync; each request helper copies it into the Bearer
        /// header it sends.
        /// </summary>
        private string m_token;
        private int m_uid;
        /// <summary>
        /// Stays at its earlier value (0 at first) unless the user lookup in LoginAsync succeeds.
        /// </summary>
        private int m_level;
        private LoginPage m_loginPage;

        private ApiClient()
        {
            var server = Environment.GetEnvironmentVariable(ServerSetting);
            if (string.IsNullOrWhiteSpace(server))
                server = DefaultServer;
            if (!server.EndsWith("/"))
                server += "/";
            m_serverUri = new Uri(server);

            // Certificate checks for all three clients go through
            // ServerCertificateCustomValidation, because they share this handler.
            m_handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = ServerCertificateCustomValidation
            };
            m_nomalClient = new HttpClient(m_handler, false) { BaseAddress = m_serverUri, Timeout = TimeSpan.FromSeconds(30) };
            // Paths sent on m_edmsClient are relative to "api/edms/v1/" under the server, not to
            // the server root.
            m_edmsClient = new HttpClient(m_handler, false) { BaseAddress = new Uri(m_serverUri, "api/edms/v1/"), Timeout = TimeSpan.FromSeconds(30) };
            // No BaseAddress is set, so every request on this client needs an absolute URL.
            mthreePartClient = new HttpClient(m_handler, false) { Timeout = TimeSpan.FromSeconds(30) };
            // Kept as a string ending in "api/lapp/", for use as a prefix.
            m_fluorCloudUrl = new Uri(m_serverUri, "api/lapp/").ToString();
            m_descriablize = DependencyService.Get<IDescriablize>();
        }

        /// <summary>
        /// 代码中写死的服务器地址：主机与端口换成设置的服务器，路径不变
        /// </summary>
        public static string ServerUrl(string fixedUrl)
        {
            // Reads the setting itself instead of using m_serverUri, so it works without creating
            // the instance.
            var server = Environment.GetEnvironmentVariable(ServerSetting);
            if (string.IsNullOrWhiteSpace(server))
                server = DefaultServer;
            var fixedUri = new Uri(fixedUrl);
            return new Uri(server).GetLeftPart(UriPartial.Authority) + fixedUri.PathAndQuery;
        }

        public static ApiClient GetInstance()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from each building one.
            if (s_instance == null)
            {
                lock (s_lock)
                {
                    if (s_instance == null)
                        s_instance = new ApiClient();
                }
            }
            return s_instance;
        }

        /// <summary>
        /// 登录得到的访问令牌
        /// </summary>
        public string Token
        {
            get { return m_token; }
        }

        /// <summary>
        /// 当前用户的级别（大于3才能操作设备）
        /// </summary>
        public int Level
        {
            get { return m_level; }
        }

        /// <summary>
        /// 当前用户管理的分组路径
        /// </summary>
        public string UserGroups { get; set; }

        /// <summary>
        /// 实时消息推送(SignalR)的地址
        /// </summary>
        public string GetMessageSendPath
        {
            get { return new Uri(m_serverUri, MessageHubPath).ToString(); }
        }

        /// <summary>
        /// 登录页持有 hub 连接，下发点位值时经由它
        /// </summary>
        public void SetLoginPage(LoginPage page)
        {
            m_loginPage = page;
        }

        /// <summary>
        /// 登录：取令牌，再读当前用户的编号与级别
        /// </summary>
        public async Task<bool> LoginAsync(string account, string password)
        {
            var content = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "client_id", ClientId },
                { "scope", Scope },
                { "username", account },
                { "password", password }
            });
            // Clears any earlier Bearer header, so the token request carries only the form
            // credentials; the other methods set the header again themselves.
            m_nomalClient.DefaultRequestHeaders.Authorization = null;
            // There is no try block here, so a network exception from this call or from the user
            // lookup propagates to the caller instead of becoming false.
            HttpResponseMessage response = await m_nomalClient.PostAsync(TokenPath, content);
            // Any non-200 reply, 401 included, ends the login with false and leaves the token as
            // it was.
            if (response.StatusCode != HttpStatusCode.OK)
                return false;
            string responseStr = await response.Content.ReadAsStringAsync();
            Id4Result id4Result = m_descriablize.DescriablizeTokenFromJson(responseStr);
            // A reply that parses to null, or that has an empty access_token, counts as a failed
            // login.
            if (id4Result == null || string.IsNullOrEmpty(id4Result.access_token))
                return false;
            m_token = id4Result.access_token;

            // m_token is already assigned here, so any helper in this class that builds a Bearer
            // header during the user lookup sends the new token.
            var user = await GetUserAsync();
            // A non-zero status or a null user still lets the login report true; only the level
            // update is skipped.
            if (user.Status == 0 && user.Result != null)
                m_level = user.Result.Level;
            return true;
        }

        #region 报警
        /// <summary>
        /// 实时报警(未处理的)
        /// </summary>
        public async Task<ArrayResult<IotAlarm>> GetRealTimeAlarmAsync()
        {
            try
            {
                // The header is set on the shared client before each call, so it always carries
                // the current token.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/alarms/real-time");
                // Statuses other than 200 and 401 fall through to the -10 result, as do
                // exceptions.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeRealTimeAlarmFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // -2 is the code ResultCode.TokenUnvalid names.
                    return new ArrayResult<IotAlarm> { Status = -2, Msg = "登录超时，请重新登录" };
                }
            }
            catch
            {
            }
            return new ArrayResult<IotAlarm> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 历史报警分页(日期 yyyy-MM-dd；level/category = -1 不过滤)
        /// </summary>
        public async Task<PageResult<IotRecord>> GetAlarmHistAsync(int pageIndex, int pageSize, string startDate, string endDate, int level, int category, string keyword)
        {
            // Each string goes through Esc, so null dates or keyword become empty values and text
            // like "a b&c" becomes "a%20b%26c"; the integers go in as they are.
            return await GetPageResultAsync(m_nomalClient, $"api/v1/alarms/page?pageIndex={pageIndex}&pageSize={pageSize}&startDate={Esc(startDate)}&endDate={Esc(endDate)}&level={level}&category={category}&keyword={Esc(keyword)}", m_descriablize.DescriablizePageAlarmFromJson);
        }

        /// <summary>
        /// 报警记录详情
        /// </summary>
        public async Task<EntityResult<IotRecordEx>> GetAlarmRecordByIdAsync(string id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/alarms/{id}");
                // Any status other than 200 or 401, and any exception, yields the -10 result
                // below.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeAlarmRecordsFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<IotRecordEx> { Status = -2, Msg = "登录超时，请重新登录" };
                }
            }
            catch
            {
            }
            return new EntityResult<IotRecordEx> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// 确认报警
        /// </summary>
        public async Task<Result> PutAckAlarmAsync(string id)
        {
            // Acknowledging carries no data, so the body is an empty JSON object.
            return await PutAlarmAsync($"api/v1/alarms/{id}/ack", "{}");
        }

        /// <summary>
        /// 忽略报警
        /// </summary>
        public async Task<Result> PutIgnoreAlarmAsync(string id, IotIgnoreInput input)
        {
            return await PutAlarmAsync($"api/v1/alarms/{id}/ignore", m_descriablize.SerializeObjectIgnoreInputAlarm(input));
        }

        /// <summary>
        /// 提交报警处理结果
        /// </summary>
        public async Task<Result> PutHandleAlarmAsync(string id, IotHandleInput input)
        {
            return await PutAlarmAsync($"api/v1/alarms/{id}/handle", m_descriablize.SerializeObjectHandleInputAlarm(input));
        }

        /// <summary>
        /// 评价报警处理
        /// </summary>
        public async Task<Result> PutGradeAlarmAsync(string id, IotGradeInput input)
        {
            return await PutAlarmAsync($"api/v1/alarms/{id}/grade", m_descriablize.SerializeObjectGradeInputAlarm(input));
        }

        /// <summary>
        /// Shared by the four alarm PUTs: 200 parses a Result, 401 gives -2, 400 gives 1 with
        /// "参数无效", and any other status or exception gives -10.
        /// </summary>
        private async Task<Result> PutAlarmAsync(string path, string json)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The body is sent as application/json, the same as JsonContent builds.
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await m_nomalClient.PutAsync(path, content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        #endregion

        #region 各分部共用的请求
        /// <summary>
        /// 带令牌发送请求：返回状态(0=成功, -2=登录超时, 1=参数无效, -10=网络异常)与应答文本
        /// </summary>
        private async Task<(int status, string json)> RequestAsync(HttpClient client, HttpMethod method, string path, HttpContent content = null)
        {
            // json is null unless status is 0; callers pass the client, so EDMS and third-party
            // calls reuse the same status mapping.
            try
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // content may be null, as for GET; a relative path resolves against the client's
                // BaseAddress.
                var request = new HttpRequestMessage(method, path) { Content = content };
                HttpResponseMessage response = await client.SendAsync(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return (0, await response.Content.ReadAsStringAsync());
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return (-2, null);
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return (1, null);
                }
            }
            catch
            {
            }
            // Reached for any status other than 200, 401 or 400 and for any exception, including
            // the cancellation thrown when the 30-second timeout expires.
            return (-10, null);
        }

        /// <summary>
        /// 查询参数的转义(空值为空串)
        /// </summary>
        private static string Esc(string value)
        {
            // Esc(null) gives "" and Esc("a b") gives "a%20b".
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// Maps RequestAsync codes to the same texts the alarm methods write out by hand; any code
        /// other than -2 and 1, including 0, yields "网络异常", so it is only meant for failures.
        /// </summary>
        private static string StatusMsg(int status)
        {
            switch (status)
            {
                case -2:
                    return "登录超时，请重新登录";
                case 1:
                    return "参数无效";
                default:
                    return "网络异常";
            }
        }

        /// <summary>
        /// JSON 请求体
        /// </summary>
        private static StringContent JsonContent(string json)
        {
            var content = new StringContent(json);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return content;
        }

        /// <summary>
        /// GET 数组应答
        /// </summary>
        private async Task<ArrayResult<T>> GetArrayResultAsync<T>(HttpClient client, string path, Func<string, ArrayResult<T>> descriablize)
        {
            // On status 0 the parse delegate alone decides the result; otherwise the result
            // carries only the status and its message, with no data.
            var (status, json) = await RequestAsync(client, HttpMethod.Get, path);
            if (status == 0)
                return descriablize(json);
            return new ArrayResult<T> { Status = status, Msg = StatusMsg(status) };
        }

        /// <summary>
        /// 单个实体应答
        /// </summary>
        private async Task<EntityResult<T>> EntityResultAsync<T>(HttpClient client, HttpMethod method, string path, HttpContent content, Func<string, EntityResult<T>> descriablize)
        {
            // Same pattern as GetArrayResultAsync, but the caller picks the method and may send a
            // body, for example from JsonContent.
            var (status, json) = await RequestAsync(client, method, path, content);
            if (status == 0)
                return descriablize(json);
            return new EntityResult<T> { Status = status, Msg = StatusMsg(status) };
        }

        /// <summary>
        /// GET 分页应答
        /// </summary>
        private async Task<PageResult<T>> GetPageResultAsync<T>(HttpClient client, string path, Func<string, PageResult<T>> descriablize)
        {
            // Same pattern, for paged replies such as the alarm history.
            var (status, json) = await RequestAsync(client, HttpMethod.Get, path);
            if (status == 0)
                return descriablize(json);
            return new PageResult<T> { Status = status, Msg = StatusMsg(status) };
        }

        /// <summary>
        /// 增删改：应答为 Result
        /// </summary>
        private async Task<Result> SendResultAsync(HttpMethod method, string path, HttpContent content = null)
        {
            // Always uses m_nomalClient, unlike the generic helpers, which take the client as a
            // parameter.
            var (status, json) = await RequestAsync(m_nomalClient, method, path, content);
            if (status == 0)
                return m_descriablize.DescriablizeModifyResultFromJson(json);
            return new Result { Status = status, Msg = StatusMsg(status) };
        }
        #endregion
    }
}
