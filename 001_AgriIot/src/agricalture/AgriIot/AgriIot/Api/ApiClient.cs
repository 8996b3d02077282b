/*
 * Wraps the app's HTTP calls to its own platform server, an expert-system service and outside data
 * services, and turns each response into a typed result object for the caller. Most methods follow
 * one path: set a Bearer header from m_token on a shared client, send the request, parse a 200
 * body through m_descriablize, and map 401 to Status -2, 400 to Status 1 and everything else to
 * Status -10. The three clients m_nomalClient, m_edmsClient and mthreePartClient are fields shared
 * by every method, so header changes and lazy creation made in one call carry over to later calls.
 * The newer monitoring and farm-task methods at the end hand the same work to the shared helpers
 * GetArrayResultAsync, EntityResultAsync and GetPageResultAsync.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using Xamarin.Forms;

namespace AgriIot.Api
{
    public sealed partial class ApiClient
    {
        #region 控制器API
        /// <summary>
        /// 修改大棚简介
        /// </summary>
        /// <param name="landId"></param>
        /// <param name="desc"></param>
        /// <returns></returns>
        public async Task<Result> ModifyLandDescAsync(int landId, string desc)
        {
            // Any status other than 200, 401 or 400 throws inside this try on purpose, so the
            // catch turns it into the same Status -10 result as a transport failure.
            try
            {
                // The header is written onto the shared client's DefaultRequestHeaders before
                // every request, so each call sends whatever m_token holds at that moment, and the
                // value stays on the client for later calls too.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The body is multipart form data with one field named "description"; a null desc
                // makes the StringContent constructor throw ArgumentNullException, which ends in
                // the Status -10 result below.
                var multiContent = new MultipartFormDataContent
                        {
                            {new StringContent(desc), "description"}
                        };
                // The relative path resolves against m_nomalClient's BaseAddress; for example
                // landId 7 gives "api/v1/lands/7/description".
                var response = await m_nomalClient.PutAsync($"api/v1/lands/{landId}/description", multiContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // The 200 body goes through DescriablizeModifyResultFromJson, the same parser
                    // used for posted statistics, deleted questions and expert orders.
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // Status -2 is the code these methods use for an expired login, with a message
                    // telling the user to log in again.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    // Status 1 marks a 400 response and carries an invalid-parameter message.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                // Reached both for thrown exceptions and for the forced throw on unexpected status
                // codes, so -10 with the network-error message covers both.
                return new Result { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 获取最新虫情图片记录
        /// </summary>
        /// <param name="imei"></param>
        /// <returns></returns>
        public async Task<PestImage> GetLastPestImgRecordByIdAsync(string imei)
        {
            try
            {
                // No Authorization header is set here; the absolute address goes through ServerUrl
                // and imei is appended straight onto the path without escaping.
                var response = await mthreePartClient.GetAsync(ServerUrl("http://203.0.113.10:8005/pest/image/" + imei));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // A 200 body is parsed as a single PestImage record.
                    return m_descriablize.DescriablizeSinglePestImageFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // For 401, 400 and every caught failure alike the result is a new default
                    // PestImage, so a failed call and an empty record have the same type and
                    // shape.
                    return new PestImage();
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new PestImage();
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new PestImage();
            }
        }


        /// <summary>
        /// 获取虫情图片历史记录
        /// </summary>
        /// <param name="imei"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public async Task<List<PestImage>> GetPestImgRecordByIdAsync(string imei,string start,string end)
        {
            try
            {
                // The first request asks for the number of records between start and end; the
                // strings are concatenated into the query as given, with no escaping.
                var response1 = await m_nomalClient.GetAsync(ServerUrl("http://203.0.113.10:8005/pest/image/" + imei +"/count?startTime=" + start + "&endTime=" + end));
                if (response1.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result1 = await response1.Content.ReadAsStringAsync();
                    // The count body must be a plain integer; text that Convert.ToInt32 cannot
                    // parse throws FormatException and the catch returns an empty list.
                    var count = Convert.ToInt32(result1);
                    // The interpolation holes hold constants, so this always asks for
                    // pageNum=1&pageSize=20 and returns at most the first page of records for the
                    // window.
                    var response = await m_nomalClient.GetAsync(ServerUrl($"http://203.0.113.10:8005/pest/images/{imei}/?pageNum={1}&pageSize={20}&startTime={start}&endTime={end}"));
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        var result = await response.Content.ReadAsStringAsync();
                        // A 200 body is parsed into the list of PestImage records.
                        return m_descriablize.DescriablizePestImageResultFromJson(result);
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        // A 401 or 400 on the page request gives an empty list, the same as a
                        // failure.
                        return new List<PestImage>();
                    }
                    else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        return new List<PestImage>();
                    }
                    else
                        throw new Exception();
                }
            }
            catch
            {
                return new List<PestImage>();
            }
            // Reached only when the count request returns a status other than 200.
            return new List<PestImage>();
        }

        /// <summary>
        /// 获取SIM卡流量
        /// </summary>
        /// <returns></returns>
        public async Task<GPRSModel> GetGPRSAsync(string iccid)
        {
            // The same agencyCode value goes into both the signature string and the JSON body, so
            // the two must stay equal.
            string agencyCode = "<agency-code>";
            // The signature input lists agencyCode, iccid and key in that order; the string runs
            // through MD5.MD5_32 and is uppercased, so changing the order, the spelling or the
            // case of any part changes sign.
            string sign = MD5.MD5_32($"agencyCode={agencyCode}&iccid={iccid}&key=<sign-key>").ToUpper();
            // The request object is serialized to a JSON string; it is later sent as
            // StringContent, which uses the text/plain media type unless another is set.
            string jsonString = m_descriablize.SerializeObjectStringFromGPRSObject(
                 new GPRSSendJson()
                 {
                     agencyCode = agencyCode,
                     iccid = iccid,
                     sign = sign
                 });
            // This method and GetChongQingCurrent create mthreePartClient on demand with the
            // shared m_handler; the other methods here that call mthreePartClient use it as it
            // stands.
            if (mthreePartClient == null)
            {
                mthreePartClient = new HttpClient(m_handler);
            }
            // This method has no try/catch, so exceptions from sending or reading propagate to the
            // caller instead of becoming a default result.
            var response = await mthreePartClient.PostAsync(ServerUrl("https://iots.shingsou.com/facade/singleGprsInfoQueryIccid"), new StringContent(jsonString));
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var result = await response.Content.ReadAsStringAsync();
                // A 200 body is parsed into a GPRSModel.
                return m_descriablize.DescriablizeGPRSModelFromJson(result);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                // The 400 and 500 branches return the same default GPRSModel as the final else, so
                // every non-200 status looks alike to the caller.
                return new GPRSModel();
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                return new GPRSModel();
            }
            else
                return new GPRSModel();
        }


        /// <summary>
        /// 获取重庆最近一条数据
        /// </summary>
        /// <returns></returns>
        public async Task<CQResultArray<PointDataModel>> GetChongQingCurrent(string imei)
        {
            try
            {
                // Creates the third-party client on first use, as in GetGPRSAsync.
                if (mthreePartClient == null)
                {
                    mthreePartClient = new HttpClient(m_handler);
                }
                // The account values travel as plain query parameters and are concatenated
                // together with imei, without escaping.
                string username = "<username>";
                string password = "<password>";
                // This address is used directly and does not pass through ServerUrl, unlike the
                // one in GetPestImagesByIdAsync.
                var response = await mthreePartClient.GetAsync("http://open.cdbeyond.com/open/telemeter/current?username=" + username + "&password=" + password + "&imei=" + imei);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // A 200 body is parsed into a CQResultArray of PointDataModel.
                    return m_descriablize.DescriablizeEntityChongQingJson(result);
                }
            }
            catch
            {

            }
            // Reached on any non-200 status and on any exception, since the catch is empty; both
            // cases give code -10 with the network-error message.
            return new CQResultArray<PointDataModel>()
            {
                code = -10,
                msg = "网络异常",
            };
        }

        /// <summary>
        /// 获取重庆数据记录
        /// </summary>
        /// <param name="imei"></param>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public async Task<CQResultArray<PestImage1>> GetPestImagesByIdAsync(string imei, string start, string end)
        {
            try
            {
                string username = "<username>";
                string password = "<password>";
                // The query carries the start and end bounds, the imei and the account values, all
                // concatenated unescaped, and the whole address goes through ServerUrl.
                var response = await mthreePartClient.GetAsync(ServerUrl(
                    "http://open.cdbeyond.com/open/getTelemeterInterval?startAt=" + start
                    + "&endAt=" + end + "&imei=" + imei + "&username=" + username + "&password=" + password));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // Uses the same parser as GetPestCurrentImageByIdAsync, so both return
                    // CQResultArray of PestImage1.
                    return m_descriablize.DescriablizePestImage1ResultFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // For 401 and 400 the result is a CQResultArray with default code and msg,
                    // with no error code set, unlike GetChongQingCurrent.
                    return new CQResultArray<PestImage1>();
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new CQResultArray<PestImage1>();
                }
                else
                    throw new Exception();
            }
            catch
            {
                // Exceptions, including a failed call on mthreePartClient, also yield a default
                // CQResultArray.
                return new CQResultArray<PestImage1>();
            }
        }


        /// <summary>
        /// 获取重庆数据
        /// </summary>
        /// <param name="imei"></param>
        /// <returns></returns>
        public async Task<CQResultArray<PestImage1>> GetPestCurrentImageByIdAsync(string imei)
        {
            try
            {
                string username = "<username>";
                string password = "<password>";
                // Same service and account values as above, without a time window and without
                // ServerUrl.
                var response = await mthreePartClient.GetAsync("http://open.cdbeyond.com/open/getTelemeter?username=" + username + "&password=" + password + "&imei=" + imei);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // A 200 body goes through the shared PestImage1 parser.
                    return m_descriablize.DescriablizePestImage1ResultFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new CQResultArray<PestImage1>();
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new CQResultArray<PestImage1>();
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new CQResultArray<PestImage1>();
            }
        }
        /// <summary>
        /// 得到统计量的列表
        /// </summary>
        /// <returns></returns>
        public async Task<ArrayResult<Statistics>> GetStatisticsAsync()
        {
            try
            {
                // The statistics endpoints live under api/asts/v1 on m_nomalClient, with the same
                // token handling as the land call.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync("api/asts/v1/statistics");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeStatisticFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty Msg; there is no 400 branch, so a 400
                    // throws and becomes Status -10.
                    return new ArrayResult<Statistics> { Status = -2, Msg = "" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                // Covers exceptions and every status other than 200 and 401.
                return new ArrayResult<Statistics> { Status = -10, Msg = "网络异常" };
            }
        }
        /// <summary>
        /// 保存一个统计量
        /// </summary>
        /// <returns></returns>
        public async Task<Result> PostStatisticsAsync(string name, int deviceId, string deviceName, int pointId, string pointName, int ststype, int switchId, string switchName, string formula, string unit, int status)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Integer arguments are sent as their decimal strings, and ststype goes out under
                // the field name "stsType"; a null string argument makes StringContent throw,
                // which ends in Status -10.
                var multiContent = new MultipartFormDataContent
                            {
                                {new StringContent(name), "name"},
                                {new StringContent(deviceId.ToString()), "deviceId"},
                                {new StringContent(deviceName), "deviceName"},
                                {new StringContent(pointId.ToString()), "pointId"},
                                {new StringContent(pointName), "pointName"},
                                {new StringContent(ststype.ToString()), "stsType"},
                                {new StringContent(switchId.ToString()), "switchId"},
                                {new StringContent(switchName), "switchName"},
                                {new StringContent(formula), "formula"},
                                {new StringContent(unit), "unit"},
                                {new StringContent(status.ToString()), "status"}
                            };

                // Posting to the same path that GetStatisticsAsync reads creates the statistic.
                var response = await m_nomalClient.PostAsync("api/asts/v1/statistics", multiContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // As with the list call, only 401 has its own branch; a 400 becomes Status
                    // -10.
                    return new Result { Status = -2, Msg = "" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new Result { Status = -10, Msg = "网络异常" };
            }
        }


        /// <summary>
        /// 获取某天的柱形图数据
        /// </summary>
        /// <param name="id"></param>
        /// <param name="day"></param>
        /// <returns></returns>
        public async Task<ArrayResult<TimeValue>> GetStatisticsDay(string id, string day)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // id and day are concatenated unescaped; for example id "12" and day "d" give
                // "api/asts/v1/statistics/12/day?day=d".
                var response = await m_nomalClient.GetAsync("api/asts/v1/statistics/" + id + "/day?day=" + day);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // A 200 body is parsed into an ArrayResult of TimeValue points.
                    return m_descriablize.DescriablizeStatisticTimeValueFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<TimeValue> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<TimeValue> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new ArrayResult<TimeValue> { Status = -10, Msg = "网络异常" };
            }
        }
        /// <summary>
        /// Fetches per-day values between startday and endday, with the same status mapping as
        /// GetStatisticsDay: 401 gives -2, 400 gives 1 and anything else gives -10.
        /// </summary>
        public async Task<ArrayResult<DayValue>> GetStatisticsDateSpan(string id, string startday, string endday)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Both bounds are concatenated into the query as given.
                var response = await m_nomalClient.GetAsync("api/asts/v1/statistics/" + id + "/date-span?startDay=" + startday + "&endDay=" + endday);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // Uses the same DayValue parser as GetStatisticsMonth.
                    return m_descriablize.DescriablizeStatisticDayValueFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DayValue> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DayValue> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new ArrayResult<DayValue> { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// Fetches per-day values for one month of one year, with the same status mapping as the
        /// date-span call.
        /// </summary>
        public async Task<ArrayResult<DayValue>> GetStatisticsMonth(string id, int year, int month)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example id "5" and month 3 give a path ending in "statistics/5/month?year="
                // followed by the year and "&month=3".
                var response = await m_nomalClient.GetAsync($"api/asts/v1/statistics/{id}/month?year={year}&month={month}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeStatisticDayValueFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DayValue> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DayValue> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new ArrayResult<DayValue> { Status = -10, Msg = "网络异常" };
            }
        }
        #endregion


        #region 天气预查API
        /// <summary>
        /// 获得今天天气
        /// </summary>
        /// <returns></returns>
        public async Task<EntityResult<Weather.TodayInfo>> GetTodayInfoAsync()
        {
            try
            {
                // The weather endpoints sit under api/weather/v1 on the same m_nomalClient and
                // token.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync("api/weather/v1/weather/today-weather");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // A 200 body is parsed into an EntityResult holding Weather.TodayInfo.
                    return m_descriablize.DescriablizeStatisticWTTodayFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // 401 gives Status -2 with an empty Msg; a 400 has no branch and becomes -10.
                    return new EntityResult<Weather.TodayInfo> { Status = -2, Msg = "" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new EntityResult<Weather.TodayInfo> { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 获得往后7天天气
        /// </summary>
        /// <returns></returns>
        public async Task<ArrayResult<Weather.Forecast7DaysInfoArray>> Get7DayWeatherAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.GetAsync("api/weather/v1/weather/forecast-7days-array");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // A 200 body is parsed into an ArrayResult of Weather.Forecast7DaysInfoArray.
                    return m_descriablize.DescriablizeStatisticWT7TodayFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Weather.Forecast7DaysInfoArray> { Status = -2, Msg = "" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new ArrayResult<Weather.Forecast7DaysInfoArray> { Status = -10, Msg = "网络异常" };
            }
        }
        #endregion

        #region 专家系统API
        /// <summary>
        /// 通过植物id获得该植物的问题
        /// </summary>
        /// <returns></returns>
        public async Task<PageResult<Question>> GetQuestionsAsync(string cropid)
        {
            try
            {
                // The expert-system methods send requests through m_edmsClient, but with the same
                // m_token as the platform calls.
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Paging is fixed at page 1 with size 1000, so one call returns at most 1000
                // questions; cropid is appended unescaped.
                var response = await m_edmsClient.GetAsync($"questions/page?pageIndex=1&pageSize=1000&cropId=" + cropid);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // The expert-system methods mostly parse with the generic DeserializeObject<T>
                    // rather than the named parsers.
                    return m_descriablize.DeserializeObject<PageResult<Question>>(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new PageResult<Question> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new PageResult<Question> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new PageResult<Question> { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 获得专家系统页面中的作物
        /// </summary>
        /// <returns></returns>
        public async Task<ArrayResult<Crop>> GetCropsAsync()
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The path has no parameters; the overload taking key below adds a filter.
                var response = await m_edmsClient.GetAsync("crops");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<ArrayResult<Crop>>(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Crop> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<Crop> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new ArrayResult<Crop> { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 添加问题
        /// </summary>
        /// <returns></returns>
        public async Task<Result> AddQuestionsAsync(QuestionInput input)
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // input is serialized to JSON, and the content type is then set to
                // application/json, replacing the text/plain that StringContent sets by default.
                var jsonContent = new StringContent(m_descriablize.SerializeObject(input));
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await m_edmsClient.PostAsync("questions", jsonContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // Parsed with DeserializeObject<Result>, whereas AddExpertOrderAsync parses
                    // its Result with DescriablizeModifyResultFromJson.
                    return m_descriablize.DeserializeObject<Result>(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new Result { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 获得专家列表
        /// </summary>
        /// <returns></returns>
        public async Task<PageResult<Experts>> GetExpertsAsync(int pageIndex, int pagesize, string key = "")
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // For example pageIndex 2, pagesize 10 and key "abc" give
                // "experts/page?pageIndex=2&pageSize=10&key=abc"; key is not escaped.
                var response = await m_edmsClient.GetAsync($"experts/page?pageIndex={pageIndex}&pageSize={pagesize}&key={key}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<PageResult<Experts>>(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new PageResult<Experts> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new PageResult<Experts> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new PageResult<Experts> { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 删除问题
        /// </summary>
        /// <returns></returns>
        public async Task<Result> DeleteQuestionAsync(string id)
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Sends DELETE to questions/{id}; only 401 has its own branch, mapped to Status -2
                // with an empty Msg, so a 400 becomes -10.
                var response = await m_edmsClient.DeleteAsync("questions/" + id);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new Result { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 专家订单
        /// </summary>
        /// <returns></returns>
        public async Task<Result> AddExpertOrderAsync(OrderInput input)
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Built the same way as AddQuestionsAsync: a JSON body with an explicit
                // application/json type, posted here to "orders".
                var jsonContent = new StringContent(m_descriablize.SerializeObject(input));
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                var response = await m_edmsClient.PostAsync("orders", jsonContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new Result { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 专家讲堂
        /// </summary>
        /// <returns></returns>
        public async Task<PageResult<ExpertVideo>> GetExpertVideosAsync(int pageIndex, int pageSize, string cropId, string keyword)
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // cropId and keyword are interpolated as given, so characters with special meaning
                // in a query are not escaped here.
                var response = await m_edmsClient.GetAsync($"videos/published/page?pageIndex={pageIndex}&pageSize={pageSize}&cropId={cropId}&keyword={keyword}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<PageResult<ExpertVideo>>(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new PageResult<ExpertVideo> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new PageResult<ExpertVideo> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new PageResult<ExpertVideo> { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 获取专家信息
        /// </summary>
        /// <param name="expertId"></param>
        /// <returns></returns>
        public async Task<EntityResult<Experts>> GetExpertInfoAsync(string expertId)
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // expertId is appended to the path without escaping.
                var response = await m_edmsClient.GetAsync($"experts/" + expertId);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<EntityResult<Experts>>(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<Experts> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new EntityResult<Experts> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new EntityResult<Experts> { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 获取植物类作物
        /// </summary>
        /// <returns></returns>
        public async Task<ArrayResult<Crop>> GetCropsAsync(string key)
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Overload of GetCropsAsync that adds a key filter; for example key "x" gives
                // "crops?key=x".
                var response = await m_edmsClient.GetAsync("crops?key=" + key);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<ArrayResult<Crop>>(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Crop> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<Crop> { Status = 1, Msg = "参数无效" };
                }
                else
                    throw new Exception();
            }
            catch
            {
                return new ArrayResult<Crop> { Status = -10, Msg = "网络异常" };
            }
        }

        /// <summary>
        /// 获取种植业相关植物搜索记录
        /// </summary>
        /// <param name="keyword"></param>
        /// <returns></returns>
        public async Task<ArrayResult<Plant>> GetPlantsAsync(string keyword)
        {
            try
            {
                m_edmsClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // keyword is appended unescaped, and the status checks below cover only 200, 401
                // and 400.
                var response = await m_edmsClient.GetAsync("plants?keyword=" + keyword);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<ArrayResult<Plant>>(result);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Plant> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<Plant> { Status = 1, Msg = "参数无效" };
                }
            }
            catch (Exception se )
            {
                se.ToString();
                // An exception gives an ArrayResult with default Status and Msg, not the -10
                // result the sibling methods return.
                return new ArrayResult<Plant> { };
            }
            // Reached for statuses other than 200, 401 and 400, since this method does not throw
            // for them.
            return new ArrayResult<Plant> { Status = -10, Msg = "网络异常" };
        }
        #endregion


        #region 四情监测站与农事
        /// <summary>
        /// 监测站
        /// </summary>
        public async Task<ArrayResult<MonitorStation>> GetMonitorStationsAsync()
        {
            // Delegates the request, status handling and parsing to GetArrayResultAsync, passing
            // the client, the relative path and the deserializer as a method group.
            return await GetArrayResultAsync(m_nomalClient, "api/v1/monitor-stations", m_descriablize.DeserializeObject<ArrayResult<MonitorStation>>);
        }

        /// <summary>
        /// 监测站的摄像头
        /// </summary>
        public async Task<ArrayResult<MonitorStationVideo>> GetMonitorStationVideosAsync(int id)
        {
            // id is an int, so the interpolated path needs no escaping; for example id 4 gives
            // "api/v1/monitor-stations/4/videos".
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/monitor-stations/{id}/videos", m_descriablize.DeserializeObject<ArrayResult<MonitorStationVideo>>);
        }

        /// <summary>
        /// 监测站的设备及其测点
        /// </summary>
        public async Task<ArrayResult<IotPointDevice>> GetMonitorStationPointsDeviceAsync(int id)
        {
            // Same helper and client as the station list, with the target type IotPointDevice.
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/monitor-stations/{id}/device-points", m_descriablize.DeserializeObject<ArrayResult<IotPointDevice>>);
        }

        /// <summary>
        /// 种植的当前生长周期(含指标)
        /// </summary>
        public async Task<EntityResult<CurrentPeriod>> GetCurrentPeriodAsync(string plantId)
        {
            // Passes HttpMethod.Get with a null body to EntityResultAsync on m_edmsClient, with
            // plantId interpolated into the path as given.
            return await EntityResultAsync(m_edmsClient, HttpMethod.Get, $"plants/{plantId}/current-period", null, m_descriablize.DeserializeObject<EntityResult<CurrentPeriod>>);
        }

        /// <summary>
        /// 作物的病虫害(category: 0=病害 1=虫害)分页
        /// </summary>
        public async Task<PageResult<Disaster>> GetDisastersAsync(int pageIndex, int pageSize, string cropId, int category, string keyword)
        {
            // cropId and keyword pass through Esc before entering the query, while the integer
            // arguments are interpolated directly; for example pageIndex 1, pageSize 10 and
            // category 0 give "pageIndex=1&pageSize=10" and "category=0".
            return await GetPageResultAsync(m_edmsClient, $"disasters/page?pageIndex={pageIndex}&pageSize={pageSize}&cropId={Esc(cropId)}&category={category}&keyword={Esc(keyword)}", m_descriablize.DeserializeObject<PageResult<Disaster>>);
        }

        /// <summary>
        /// 生长周期内的农事任务
        /// </summary>
        public async Task<ArrayResult<FarmTask>> GetFarmPeriodTasksAsync(string periodId)
        {
            // periodId is interpolated into the path as given, and the list comes back through
            // GetArrayResultAsync on m_edmsClient.
            return await GetArrayResultAsync(m_edmsClient, $"periods/{periodId}/farm-tasks", m_descriablize.DeserializeObject<ArrayResult<FarmTask>>);
        }
        #endregion
    }
}
