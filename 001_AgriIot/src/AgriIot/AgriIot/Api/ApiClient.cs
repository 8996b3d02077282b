/*
 * Sends authenticated requests to a REST backend for LED screens, pump houses, rotation-irrigation
 * plans and groups, and farm patrol records, and returns each reply as a Result-style object
 * instead of throwing. Outside the farm region, each method follows the same steps. It writes a
 * bearer header from m_token onto the shared m_nomalClient, then builds multipart form fields or a
 * JSON body produced by m_descriablize. It sends one request to a relative path and, on 200, gives
 * the body to an m_descriablize parser. Some methods map 401 to Status -2 and 400 to Status 1. Any
 * other status, and any exception, yields Status -10 with the network-error message.
 */
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace AgriIot.Api
{
    public sealed partial class ApiClient
    {   
        /*修改名称颜色*/
        public async Task<Result> ModifyLEDNameColorAsync(int id, int nameColor)
        {
            // The try covers building, sending and parsing. An exception from any of them,
            // including one thrown by the m_descriablize parser on an unexpected body, is
            // swallowed by the empty catch and reported as Status -10 below.
            try
            {
                // The header goes onto the client's default headers, not onto a single request
                // message. It therefore stays on m_nomalClient, and every later request from this
                // client carries the token read here until the next method reassigns it.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The colour value travels as a multipart/form-data part, not as JSON. The server
                // finds it by the part name passed to Add.
                var content = new MultipartFormDataContent();
                
                // int.ToString() sends the number as decimal text, e.g. 255 becomes the part text
                // "255".
                var contentNeme = new StringContent(nameColor.ToString());
                content.Add(contentNeme, "nameColor");
                // The id is put into the path, e.g. id 7 gives api/v1/leds/7/name-color. A
                // relative URI needs m_nomalClient to have a BaseAddress; otherwise HttpClient
                // throws and the catch turns that into Status -10.
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/name-color", content);
                // Only an exact 200 is parsed. Other success codes such as 201 or 204 fall through
                // to the network-error result at the end.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    // The returned Result is whatever m_descriablize builds from the reply text,
                    // so its Status and Msg come from the server's body, not from this method.
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if(response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Status -2 marks a 401 reply. The message tells the user the login has timed
                    // out and to log in again.
                    return new Result { Status= -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // A 400 becomes Status 1 with the invalid-parameter message. This keeps
                    // rejected input apart from the -10 used for transport failures.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            // Reached for every status not handled above, e.g. 404 or 500, and after any
            // exception. A caller therefore cannot tell a server error from a lost connection by
            // Status alone.
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*编辑LEd屏名称*/
        public async Task<Result> ModifyLEDNameAsync(int id, string name)
        {
            try
            {
                // Same header step as the other methods, so a token change between calls takes
                // effect on the next request.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new MultipartFormDataContent();

                // The name is sent unchanged as a text part. A null name makes the StringContent
                // constructor throw, which the catch reports as Status -10.
                var contentNeme = new StringContent(name);
                content.Add(contentNeme, "name");
                // PUT to the name sub-resource of the screen, e.g. id 7 gives api/v1/leds/7/name.
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/name", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Same 400 mapping as ModifyLEDNameColorAsync. The methods that follow lack
                    // this branch, so they report a 400 as -10.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*修改显示时间*/
        public async Task<Result> ModifyLEDSwitchTimeAsync(int id, int switchTime)
        {
            try
            {
                // Token is applied before the body is built; the order does not matter, as long as
                // it happens before PutAsync.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new MultipartFormDataContent();

                // The switch time is sent as decimal text under the part name switchTime. Its unit
                // is not defined here, so the server decides it.
                var contentNeme = new StringContent(switchTime.ToString());
                content.Add(contentNeme, "switchTime");
                // There is no 400 branch in this method, so a rejected value comes back as Status
                // -10 rather than Status 1.
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/switch-time", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Status -2 is returned with an empty message here, unlike the name methods.
                    // Callers that show Msg need their own login-timeout text.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*修改屏幕亮度*/
        public async Task<Result> ModifyLEDBrightnessAsync(int id, int bright)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new MultipartFormDataContent();

                // Convert.ToString on an int gives the same decimal text as ToString(), e.g. 80
                // becomes "80".
                var contentNeme = new StringContent(Convert.ToString(bright));
                // The part is named brightness even though the parameter is bright; the server
                // matches on this part name.
                content.Add(contentNeme, "brightness");
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/brightness", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Same empty-message -2 as ModifyLEDSwitchTimeAsync.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*修改否固定显示栏目名*/
        public async Task<Result> ModifyLEDShowNameAsync(int id, bool showName)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new MultipartFormDataContent();
                
                // bool.ToString() yields "True" or "False" with a capital first letter, so the
                // server receives that exact text in the showName part.
                var contentNeme = new StringContent(showName.ToString());
                content.Add(contentNeme, "showName");
                // PUT to the show-name sub-resource; the reply is parsed like the other
                // single-field updates.
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/show-name", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*开机*/
        public async Task<Result> ModifyLEDPowerUpAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Power-up is a PUT with a null body. The screen is chosen only by the id in the
                // path, e.g. api/v1/leds/7/power-up.
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/power-up", null);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Only 200 and 401 are distinguished; any other status ends as -10.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

    /*关机*/
        public async Task<Result> ModifyLEDPowerOffAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Power-off mirrors power-up with the power-off path and no body.
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/power-off", null) ;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*修改字体颜色*/
        public async Task<Result> ModifyLEDFontColorAsync(int id, int fontColor)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new MultipartFormDataContent();
                
                // The font colour is sent as decimal text under fontColor, in the same way
                // nameColor is sent by ModifyLEDNameColorAsync.
                var contentNeme = new StringContent(fontColor.ToString());
                content.Add(contentNeme, "fontColor");
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/font-color", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Unlike the other colour-independent updates above, this 401 branch carries
                    // the login-timeout message.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*2.50提交LED区域点*/
        public async Task<Result> PostLEDRegionPoints(int id, int regionId, LedPointInput point)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                
                // The point object is turned into a JSON string by m_descriablize and sent as the
                // raw request body, not as form fields.
                var content = new StringContent(m_descriablize.SerializeObjectStringFromPostLedPointsObject(point));
                // StringContent defaults to text/plain. Replacing the media type with
                // application/json tells the server to read the body as JSON.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // POST adds a point under the given screen and region, e.g. id 3, regionId 2 gives
                // api/v1/leds/3/regions/2/points.
                var response = await m_nomalClient.PostAsync($"api/v1/leds/{id}/regions/{regionId}/points", content);
                
                // Only 200 is handled here, so a 401 or 400 is also reported as Status -10.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*修改LED区域点*/
        public async Task<Result> PutLEDRegionPoints(int id, int region, int ledPointId, LedPointInput point)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                
                // Uses the same serializer as PostLEDRegionPoints, so the create and update bodies
                // have the same JSON shape.
                var content = new StringContent(m_descriablize.SerializeObjectStringFromPostLedPointsObject(point));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // Three ids go into the path, e.g. id 3, region 2, ledPointId 15 gives
                // api/v1/leds/3/regions/2/points/15.
                var response = await m_nomalClient.PutAsync($"api/v1/leds/{id}/regions/{region}/points/{ledPointId}", content);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*增加LED*/
        public async Task<ResultType> LEDAddAsync(string name, string comCode, int switchTime, string protocol, int regionCount, int screenCount,
            int nameColor, int fontColor, bool showName, bool showTime, string model)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // One form part is built for each of the eleven arguments. Each is added under the
                // field name the server reads, so renaming a part name here changes what the
                // server sees.
                var content = new MultipartFormDataContent();
                var contentName = new StringContent(name);
                var contentcomCode = new StringContent(comCode);
                var contentswitchTime = new StringContent(switchTime.ToString());
                var contentprotocol = new StringContent(protocol);
                var contentregionCount = new StringContent(regionCount.ToString());
                var contentscreenCount = new StringContent(screenCount.ToString());
                var contentnameColor = new StringContent(nameColor.ToString());
                var contentfontColor = new StringContent(fontColor.ToString());
                // showName and showTime are sent as "True" or "False" by bool.ToString().
                var contentshowName = new StringContent(showName.ToString());
                var contentshowTime = new StringContent(showTime.ToString());
                var contentmodel = new StringContent(model);
                content.Add(contentName, "name");
                content.Add(contentcomCode, "comCode");
                content.Add(contentswitchTime, "switchTime");
                content.Add(contentprotocol, "protocol");
                content.Add(contentregionCount, "regionCount");
                content.Add(contentscreenCount, "screenCount");
                content.Add(contentnameColor, "nameColor");
                content.Add(contentfontColor, "fontColor");
                content.Add(contentshowName, "showName");
                content.Add(contentshowTime, "showTime");
                content.Add(contentmodel, "model");

                // POST to the collection path creates a new screen; unlike the update methods, no
                // id is in the path.
                var response = await m_nomalClient.PostAsync("api/v1/leds", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    // This parses into ResultType rather than Result, using
                    // DeserializeResultTypeFromJson.
                    return m_descriablize.DeserializeResultTypeFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized) {
                    return new ResultType { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest) {
                    // Same status codes as the Result-returning methods, just built as ResultType.
                    return new ResultType { Status = 1,Msg="参数无效"};
                }
            }
            catch
            {
            }
            return new ResultType { Status = -10, Msg = "网络异常" };
        }

        /*保存LED区域分组*/
        public async Task<Result>  PostLEDRegionsGroups(int id, int regionId ,System.Collections.Generic.List<int> Points)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // The list of point ids is serialized by m_descriablize into the JSON body.
                var content = new StringContent(m_descriablize.SerializeObjectStringFromIntsObject(Points));
                content.Headers.ContentType= new MediaTypeHeaderValue("application/json");
                // regionId is appended to the query string by concatenation, e.g. id 3 and
                // regionId 2 give api/v1/leds/3/regions?regionId=2.
                var response = await m_nomalClient.PostAsync($"api/v1/leds/{id}/regions?regionId=" + regionId, content);
                
                // No 401 or 400 branch, so every non-200 reply is reported as Status -10.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*13.移除LED*/
        public async Task<Result> DeleteLEDAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // DELETE with no body removes the whole screen identified by id.
                var response = await m_nomalClient.DeleteAsync($"api/v1/leds/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*8.移除点*/
        public async Task<Result> DeleteLEDPointsAsync(int id, int regionId, int pointId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Removes one point, addressed by screen, region and point id in the path.
                var response = await m_nomalClient.DeleteAsync($"api/v1/leds/{id}/regions/{regionId}/points/{pointId}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*9.移除采集点*/
        public async Task<Result> DeleteLEDDevicesAsync(int id, int regionId, int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Same as DeleteLEDPointsAsync, but the last path segment is a device id under
                // devices.
                var response = await m_nomalClient.DeleteAsync($"api/v1/leds/{id}/regions/{regionId}/devices/{deviceId}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2,Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*7.泵房列表*/
        public async Task<ArrayResult<IotPumpHouse>> GetPumpHousesAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // GET with no parameters; the whole list comes back in one reply.
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/pump-houses");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    // The reply is parsed into an ArrayResult of IotPumpHouse by the pump-house
                    // parser.
                    return m_descriablize.DescriablizeArrayResultPumpHouseFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Array results use the same status codes as the single-result methods, with
                    // no items set.
                    return new ArrayResult<IotPumpHouse> 
                    { Status = -2,Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<IotPumpHouse>
                    { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new ArrayResult<IotPumpHouse>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /*10.统计图表*/
        public async Task<ArrayResult<IotPoint>> GetPumpHousesStatisticPointsAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // deviceId is placed in the path, e.g. 12 gives
                // api/v1/pump-houses/12/water-fertilizer-points.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/pump-houses/{deviceId}/water-fertilizer-points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    // Parsed into an ArrayResult of IotPoint, the data for the chart.
                    return m_descriablize.DescriablizeArrayPointFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotPoint> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<IotPoint>
                    { Status = 1, Msg = "参数无效" };
                }
            }
            catch  {}
            return new ArrayResult<IotPoint>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /*2.36获取轮灌方案列表*/
        public async Task<PageResult<IotRoundingProgramBrif>> GetRoundPlansAsync(int pageIndex, int pageSize)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Paging values go into the query string, e.g. pageIndex 1 and pageSize 20 give
                // api/v1/rounding-programs/page?pageIndex=1&pageSize=20.
                var response = await m_nomalClient.GetAsync($"api/v1/rounding-programs/page?pageIndex={pageIndex}&pageSize={pageSize}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    // Parsed into a PageResult of IotRoundingProgramBrif by
                    // DescriablizeRoundPlansGroupsFromJson.
                    return m_descriablize.DescriablizeRoundPlansGroupsFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Status -2 with an empty message; any other non-200 status ends as -10.
                    return new PageResult<IotRoundingProgramBrif>
                    { Status = -2, Msg = "" };
                }
            }
            catch {}
            return new PageResult<IotRoundingProgramBrif>
            {
                Status = -10,
                Msg = "网络异常"
            }; 
        }

        /*2.36新增轮灌方案*/
        public async Task<ResultType> PostRoundPlans(string Name, string startData, string startTime, int maxVCount , int cycleTimes, int interval, int deviceId, bool isEnabled)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Eight form parts are built, one per argument, and sent as multipart/form-data.
                var content = new MultipartFormDataContent();
                var contentName = new StringContent(Name);
                // The startData argument is sent under the part name startDate. Both it and
                // startTime pass through as the caller's strings with no format check here.
                var content_startData = new StringContent(startData);
                var content_startTime = new StringContent(startTime);
                var content_maxVCount = new StringContent(maxVCount.ToString());
                var content_cycleTimes = new StringContent(cycleTimes.ToString());
                var content_interval = new StringContent(interval.ToString());
                var content_deviceId = new StringContent(deviceId.ToString());
                // isEnabled becomes "True" or "False".
                var content_isEnabled = new StringContent(isEnabled.ToString());
                content.Add(contentName, "name");
                content.Add(content_startData, "startDate");
                content.Add(content_startTime, "startTime");
                content.Add(content_maxVCount, "maxVCount");
                content.Add(content_cycleTimes, "cycleTimes");
                content.Add(content_interval, "interval");
                content.Add(content_deviceId, "deviceId");
                content.Add(content_isEnabled, "isEnabled");

                // Creation posts to api/v1/round-plans, while GetRoundPlansAsync reads the list
                // from api/v1/rounding-programs/page.
                var response = await m_nomalClient.PostAsync("api/v1/round-plans", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    // Like LEDAddAsync, the reply is parsed into ResultType.
                    return m_descriablize.DeserializeResultTypeFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ResultType { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ResultType { Status = 1, Msg = "参数无效" };
                }
            }
            catch {}
            return new ResultType
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /*2.38保存分组*/
        public async Task<Result> PostPintsGroups(int id , System.Collections.Generic.List<PostPoints> Points)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                
                // The PostPoints list is serialized to a JSON body. The path
                // api/v1/round-groups/{id}/points shows that id here is a group id, not a plan id.
                var content = new StringContent(m_descriablize.SerializeObjectStringFromPostPointsObject(Points));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // Only 200 is parsed; every other status, including 401, becomes Status -10.
                var response = await m_nomalClient.PostAsync($"api/v1/round-groups/{id}/points", content);
                
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*新建分组*/
        public async Task<Result> PostPlansGroups(int id, string Name, string openSpan)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new MultipartFormDataContent();
                var contentName = new StringContent(Name);
                // openSpan is passed through as text, so its format is whatever the caller
                // supplies.
                var content_openSpan = new StringContent(openSpan);
                content.Add(contentName, "name");
                content.Add(content_openSpan, "openSpan");
                
                // Here id is the plan under which the new group is created, e.g. id 4 gives
                // api/v1/round-plans/4/groups.
                var response = await m_nomalClient.PostAsync($"api/v1/round-plans/{id}/groups", content);
                
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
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

        /*查看轮灌方案*/
        public async Task<EntityResult<IotRoundingProgramBrif>> GetRoundIntiAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // GET one plan by id.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/round-plans/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    // Parsed into an EntityResult that wraps a single IotRoundingProgramBrif.
                    return m_descriablize.DescriablizeRoundInitGroupsFromJson(responseStr);
                }
            }
            catch
            {
               
            }
            return new EntityResult<IotRoundingProgramBrif>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Sends a PUT with a null body to api/v1/round-plans/{id}/reset. Only 200 is parsed; every
        /// other outcome, including 401, becomes Status -10.
        /// </summary>
        public async Task<Result> ResetRoundPlansAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var response = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/reset", null);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*2.42删除轮灌方案*/
        public async Task<Result> DeleteRoundPlansAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

                // DELETE the plan by id; the reply body is still parsed as a Result on 200.
                var response = await m_nomalClient.DeleteAsync($"api/v1/round-plans/{id}");

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
            }
            catch
            {
                
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /*获取轮灌分组信息*/
        public async Task<ArrayResult<RoundGroups>> GetRoundGroups(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Reads the groups of one plan; id is a plan id, matching the path used by
                // PostPlansGroups.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/round-plans/{id}/groups");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    // The parsed list is held in temp and returned unchanged.
                    ArrayResult<RoundGroups> temp = m_descriablize.DescriablizeArrayResultRoundGroupsFromJson(responseStr);
                    return temp;
                }
            }
            catch
            {
                
            }
            return new ArrayResult<RoundGroups>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /*查看分组信息*/
        public async Task<ArrayResult<RoundPoints>> GetRoundPoints(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Reads the points of one group; id is a group id, matching the path used by
                // PostPintsGroups.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/round-groups/{id}/points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeRoundPointsGroupsFromJson(responseStr);
                }
            }
            catch
            {
                
            }
            // Returned for any non-200 status or any exception, as in the other list reads.
            return new ArrayResult<RoundPoints>
            {
                Status=-10,
                Msg="网络异常"
            };
        }


        #region 农事巡检
        /// <summary>
        /// 巡检任务(where 为筛选条件，如 PatrolTask.Status != 2)
        /// </summary>
        public async Task<ArrayResult<IotPatrolTask>> GetFarmPatrolTaskAsync(string where)
        {
            // The where filter goes through Esc before it is placed in the where query parameter.
            // The URL, m_nomalClient and the patrol-task parser are then handed to
            // GetArrayResultAsync.
            return await GetArrayResultAsync(m_nomalClient, $"api/farm/v1/patrol-tasks?where={Esc(where)}", m_descriablize.DescriablizeArrayFarmPatrolTaskFromJson);
        }

        /// <summary>
        /// 修改巡检任务状态(0=未开始 1=进行中 2=已完成)
        /// </summary>
        public async Task<Result> PutFarmPatrolTaskStatusAsync(long id, int status)
        {
            // The status is wrapped in an IotInt32ValueInput, e.g. status 2 gives Value 2. That
            // object is serialized by m_descriablize and passed through JsonContent as the body of
            // a PUT sent by SendResultAsync.
            return await SendResultAsync(HttpMethod.Put, $"api/farm/v1/patrol-tasks/{id}/status", JsonContent(m_descriablize.SerializeObject(new IotInt32ValueInput { Value = status })));
        }

        /// <summary>
        /// 巡检任务实际开始时间
        /// </summary>
        public async Task<Result> PutFarmPatrolTaskRealStartTimeAsync(long id, string time)
        {
            // The time string is wrapped in an IotStringInput without parsing, so the caller
            // controls its format.
            return await SendResultAsync(HttpMethod.Put, $"api/farm/v1/patrol-tasks/{id}/real-start-time", JsonContent(m_descriablize.SerializeObject(new IotStringInput { Value = time })));
        }

        /// <summary>
        /// 巡检任务实际结束时间
        /// </summary>
        public async Task<Result> PutFarmPatrolTaskRealEndTimeAsync(long id, string time)
        {
            // Same pattern as the real start time, sent to the real-end-time path.
            return await SendResultAsync(HttpMethod.Put, $"api/farm/v1/patrol-tasks/{id}/real-end-time", JsonContent(m_descriablize.SerializeObject(new IotStringInput { Value = time })));
        }

        /// <summary>
        /// 巡检反馈(where 如 PatrolTaskId=1 或 Id=1)
        /// </summary>
        public async Task<ArrayResult<IotPatrolResult>> GetFarmPatrolResultsAsync(string where)
        {
            // Same as GetFarmPatrolTaskAsync, but the URL is the patrol-results path and the
            // parser is the patrol-result one.
            return await GetArrayResultAsync(m_nomalClient, $"api/farm/v1/patrol-results?where={Esc(where)}", m_descriablize.DescriablizeArrayFarmPatrolResultFromJson);
        }

        /// <summary>
        /// 提交巡检反馈，应答为新建的反馈
        /// </summary>
        public async Task<EntityResult<IotPatrolResult>> PostFarmPatrolResultsAsync(IotPatrolResultInput input)
        {
            // The whole input is serialized as the JSON body and sent with POST. EntityResultAsync
            // is given the single-entry parser, so the result wraps one IotPatrolResult rather
            // than a list.
            return await EntityResultAsync(m_nomalClient, HttpMethod.Post, "api/farm/v1/patrol-results", JsonContent(m_descriablize.SerializeObject(input)), m_descriablize.DescriablizeEntryFarmPatrolResultFromJson);
        }

        /// <summary>
        /// 修改巡检反馈
        /// </summary>
        public async Task<Result> PutFarmPatrolResultsAsync(long id, IotPatrolResultInput input)
        {
            // PUT with the same input type as the POST, addressed by the feedback id in the path.
            return await SendResultAsync(HttpMethod.Put, $"api/farm/v1/patrol-results/{id}", JsonContent(m_descriablize.SerializeObject(input)));
        }

        /// <summary>
        /// 删除巡检反馈
        /// </summary>
        public async Task<Result> DelPatrolResultByIdAsync(long id)
        {
            // SendResultAsync is called with only method and path, as a delete sends no body.
            return await SendResultAsync(HttpMethod.Delete, $"api/farm/v1/patrol-results/{id}");
        }

        /// <summary>
        /// 生长周期(where 如 1=1&&type=0)
        /// </summary>
        public async Task<ArrayResult<IotGrowCycle>> GetFarmGroupCyclesAsync(string where)
        {
            // The filter text may contain & characters, as in the summary's example. It goes
            // through Esc before being placed after where=, and GetArrayResultAsync uses the
            // grow-cycle parser.
            return await GetArrayResultAsync(m_nomalClient, $"api/farm/v1/grow-cycles?where={Esc(where)}", m_descriablize.DescriablizeArrayFarmGrowCycleFromJson);
        }
        #endregion
    }
}
