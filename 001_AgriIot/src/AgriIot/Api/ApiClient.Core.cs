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
        private const string DefaultServer = "http://127.0.0.1:5000/";
        //身份认证（IdentityServer 的密码模式）
        private const string TokenPath = "connect/token";
        private const string ClientId = "agri_iot_app";
        private const string Scope = "agri_iot_api offline_access";
        //实时消息推送的 hub
        private const string MessageHubPath = "hubs/message";

        private static readonly object s_lock = new object();
        private static ApiClient s_instance;

        private readonly Uri m_serverUri;
        private readonly HttpClientHandler m_handler;
        private readonly HttpClient m_nomalClient;
        //专家系统
        private readonly HttpClient m_edmsClient;
        //第三方接口（视频云、虫情、流量卡）
        private HttpClient mthreePartClient;
        //视频云开放接口
        private readonly string m_fluorCloudUrl;
        private readonly IDescriablize m_descriablize;

        private string m_token;
        private int m_uid;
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

            m_handler = new HttpClientHandler
            {
                ServerCertificateCustomValidationCallback = ServerCertificateCustomValidation
            };
            m_nomalClient = new HttpClient(m_handler, false) { BaseAddress = m_serverUri, Timeout = TimeSpan.FromSeconds(30) };
            m_edmsClient = new HttpClient(m_handler, false) { BaseAddress = new Uri(m_serverUri, "api/edms/v1/"), Timeout = TimeSpan.FromSeconds(30) };
            mthreePartClient = new HttpClient(m_handler, false) { Timeout = TimeSpan.FromSeconds(30) };
            m_fluorCloudUrl = new Uri(m_serverUri, "api/lapp/").ToString();
            m_descriablize = DependencyService.Get<IDescriablize>();
        }

        /// <summary>
        /// 代码中写死的服务器地址：主机与端口换成设置的服务器，路径不变
        /// </summary>
        public static string ServerUrl(string fixedUrl)
        {
            var server = Environment.GetEnvironmentVariable(ServerSetting);
            if (string.IsNullOrWhiteSpace(server))
                server = DefaultServer;
            var fixedUri = new Uri(fixedUrl);
            return new Uri(new Uri(server), fixedUri.PathAndQuery).ToString();
        }

        public static ApiClient GetInstance()
        {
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
            m_nomalClient.DefaultRequestHeaders.Authorization = null;
            HttpResponseMessage response = await m_nomalClient.PostAsync(TokenPath, content);
            if (response.StatusCode != HttpStatusCode.OK)
                return false;
            string responseStr = await response.Content.ReadAsStringAsync();
            Id4Result id4Result = m_descriablize.DescriablizeTokenFromJson(responseStr);
            if (id4Result == null || string.IsNullOrEmpty(id4Result.access_token))
                return false;
            m_token = id4Result.access_token;

            var user = await GetUserAsync();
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
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/alarms/real-time");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeRealTimeAlarmFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotAlarm> { Status = -2, Msg = "登录超时，请重新登录" };
                }
            }
            catch
            {
            }
            return new ArrayResult<IotAlarm> { Status = -10, Msg = "网络异常" };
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

        private async Task<Result> PutAlarmAsync(string path, string json)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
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
    }
}
