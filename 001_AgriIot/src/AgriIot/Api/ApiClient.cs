/*
 * Wraps the server's REST endpoints for lands, users, devices, gateways, cameras, points, image
 * files and address lookup as async methods that return result objects with a status code and
 * message. The methods written out in full share one pattern: put m_token as a Bearer header on
 * the shared m_nomalClient, send the request, hand a 200 body to an m_descriablize parser, and
 * turn 401 into Status -2 and, in many of them, 400 into Status 1. In those methods, any other
 * status code and any caught exception fall through to a Status -10 network-error result. The
 * methods in the grouped region instead pass the client, a relative URL and a parser to
 * GetArrayResultAsync, GetPageResultAsync or RequestAsync. GetUserAsync is the only method here
 * that writes state, copying the returned user id into m_uid.
 */
using AgriIot.Api.Models;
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
        /// <summary>
        /// Fetches one land's detail, with landId placed in the URL path as given; a 200 body goes
        /// through the generic DeserializeObject into EntityResult&lt;IotLandDetail&gt; rather than
        /// a dedicated parser.
        /// </summary>
        public async Task<EntityResult<IotLandDetail>> GetLandByIdAsync(string landId)
        {
            try
            {
                // Set on every call because the header lives on the shared client's default
                // headers: it applies to every later request sent through m_nomalClient until
                // replaced, and setting it again here picks up whatever m_token holds at this
                // moment.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // A relative URI like this one is resolved by HttpClient against m_nomalClient's
                // BaseAddress.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/lands/{landId}");
                // Only 200 counts as success; 201, 204 or any other 2xx code matches neither
                // branch and ends in the -10 result at the bottom.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The body is read only on the success path; other responses are never read.
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<EntityResult<IotLandDetail>>(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // -2 is the status this class uses for a rejected token, and this method's
                    // message tells the user that the login has expired and they should log out
                    // and back in.
                    return new EntityResult<IotLandDetail> { Status = -2, Msg = "登录已过期，请退出重新登录！" };
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            // Reached after a caught exception or any status other than 200 and 401, such as 404
            // or 500, so all of those reach the caller as Status -10.
            return new EntityResult<IotLandDetail> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Lists the device points linked to one land; unlike GetLandByIdAsync it also maps 400 to
        /// Status 1.
        /// </summary>
        public async Task<ArrayResult<IotDevicePoint>> GetLandDevicePointsWhereAsync(string id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/lands/{id}/device-points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    // Same parser GetDevicePoints uses for a device type, so both return
                    // ArrayResult<IotDevicePoint>.
                    return m_descriablize.DescriablizeDevicePointsGroupsFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotDevicePoint>() { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Status 1 marks a request the server rejected as invalid, kept apart from the
                    // negative statuses used for login and network failures.
                    return new ArrayResult<IotDevicePoint>() { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new ArrayResult<IotDevicePoint> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Creates a land: the input is serialized by m_descriablize and posted as a JSON body.
        /// </summary>
        public async Task<Result> AddLandsAsync(IotLandInput land)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new StringContent(m_descriablize.SerializeObjectIotLandToStringObject(land));
                // Replaced with application/json because StringContent defaults to text/plain;
                // every StringContent body in this class gets this same step before sending.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await m_nomalClient.PostAsync("api/v1/lands", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    // The write methods share DescriablizeModifyResultFromJson, which yields a
                    // plain Result with no entity.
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

        /// <summary>
        /// Updates an existing land: the same serialized body as AddLandsAsync, sent with PUT to
        /// the land's own path.
        /// </summary>
        public async Task<Result> PutLandInputInfoAsync(string landId, IotLandInput landInput)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new StringContent(m_descriablize.SerializeObjectIotLandToStringObject(landInput));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await m_nomalClient.PutAsync($"api/v1/lands/{landId}", content);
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

        /// <summary>
        /// Deletes a land by id; with no 400 branch, a 400 reply falls through to -10.
        /// </summary>
        public async Task<Result> DeleteLandInfoAsync(string id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync($"api/v1/lands/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // This -2 carries an empty message, unlike the update methods that spell out
                    // the timeout text, so a caller that shows Msg shows nothing here.
                    return new Result { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Loads the signed-in user and, on success, stores the user's id in m_uid.
        /// </summary>
        public async Task<EntityResult<User>> GetUserAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/user");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    var result = m_descriablize.DescriablizeEntityUserFromJson(responseStr);
                    // Only a parsed reply with Status 0 is returned; a 200 whose body holds any
                    // other status leaves the if, and the caller gets the -10 network error rather
                    // than the server's own message.
                    if (result.Status == 0)
                    {
                        // This method changes m_uid only here, so a failed call leaves any earlier
                        // id in place.
                        m_uid = result.Result.Id;
                        return result;
                    }
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<User> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new EntityResult<User> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Lists liaisons; only 200 and 401 are told apart, so any other status yields -10.
        /// </summary>
        public async Task<ArrayResult<IotLiaisons>> GetLiaisonsAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/liaisons");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeLiaisonArrayFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotLiaisons> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new ArrayResult<IotLiaisons> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Fetches the current user's modules; the element type comes from the Weather models
        /// namespace.
        /// </summary>
        public async Task<ArrayResult<Api.Models.Weather.UserModule>> GetUserModule()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/user/modules");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeUseModulesArrayFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Api.Models.Weather.UserModule> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new ArrayResult<Api.Models.Weather.UserModule> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Updates the user's profile from UserInput with PUT; the reply is a plain Result.
        /// </summary>
        public async Task<Result> ModifyUserInfoAsync(UserInput input)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new StringContent(m_descriablize.SerializeObjectPostUserInputObject(input));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await m_nomalClient.PutAsync("api/v1/user", content);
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

        public async Task<Result> ModifyUserPasswordAsync(string srcPassword, string dstPassword)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Both passwords travel together in one PasswordInput body; nothing here compares
                // or checks them before sending.
                var content = new StringContent(m_descriablize.SerializeObjectPostUserPasswordObject(new PasswordInput { SrcPassword = srcPassword, DstPassword = dstPassword }));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await m_nomalClient.PutAsync("api/v1/user/password", content);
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

        /// <summary>
        /// Reads a device's stored location, which has the same type ModifyDevicePositionAsync
        /// sends.
        /// </summary>
        public async Task<EntityResult<IotMapLocation>> GetDeviceLocationAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/location");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityMapLocationFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<IotMapLocation> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new EntityResult<IotMapLocation> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Searches devices: the where argument is appended after ?keyword= exactly as given.
        /// </summary>
        public async Task<ArrayResult<DeviceBrif>> GetDevicesWhereAsync(string where)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/devices" + "?keyword=" + where);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceBrif> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DeviceBrif>() { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new ArrayResult<DeviceBrif> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Pages through devices, e.g. (2, 20, "pump") requests
        /// api/v1/devices/page?pageIndex=2&amp;pageSize=20&amp;keyword=pump.
        /// </summary>
        public async Task<PageResult<IotDevice>> GetDevicesPageWhereAsync(int pageIndex, int pageSize, string keyword)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/devices/page?pageIndex={pageIndex}&pageSize={pageSize}&keyword={keyword}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    // Read with the generic DeserializeObject into PageResult<IotDevice>, as in
                    // GetLandByIdAsync.
                    return m_descriablize.DeserializeObject<PageResult<IotDevice>>(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new PageResult<IotDevice> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new PageResult<IotDevice>() { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new PageResult<IotDevice> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Lists the devices of one device type, filtered by group path and keyword, with the type
        /// id in the path and the other two in the query.
        /// </summary>
        public async Task<ArrayResult<IotDevice>> GetDevicesExAsync(int id, string groupPath, string keyword)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/device-types/{id}/devices-ex?groupPath={groupPath}&keyword={keyword}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<ArrayResult<IotDevice>>(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotDevice> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<IotDevice>() { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new ArrayResult<IotDevice> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Fetches one device's details; only 200 and 401 are distinguished.
        /// </summary>
        public async Task<EntityResult<IotDevice>> GetDeviceInfoAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/devices/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityDeviceFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<IotDevice> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new EntityResult<IotDevice> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Lists the points of one device, whereas GetDevicePoints returns the points of every
        /// device of a type.
        /// </summary>
        public async Task<ArrayResult<IotPoint>> GetDevicePointsAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/devices/{id}/points");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayPointFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotPoint> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new ArrayResult<IotPoint> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Reads device info through the gateways route and parses it into TzDeviceEx.
        /// </summary>
        public async Task<EntityResult<TzDeviceEx>> GetTZDeviceAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/gateways/devices/{id}/device-info");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeTZDeviceFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<TzDeviceEx> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new EntityResult<TzDeviceEx> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Reads a gateway's info by gateway id into TzGatewayEx, with the same status handling as
        /// GetTZDeviceAsync.
        /// </summary>
        public async Task<EntityResult<TzGatewayEx>> GetDevicegatewayAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/gateways/{id}/gateway-info");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDevicegatewayFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<TzGatewayEx> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new EntityResult<TzGatewayEx> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Loads the devices to plot on the map for a group path, appended after ?groupPath= as
        /// given.
        /// </summary>
        public async Task<ArrayResult<IotMapDevice>> GetMapGroupPathDevicesAsync(string groupPath)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/devices/map-devices" + "?groupPath=" + groupPath);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeDeviceArrayIotMapDeviceResultFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotMapDevice> { Status = -2, Msg = "" };
                }
            }
            catch
            {
            }
            return new ArrayResult<IotMapDevice> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Saves a device's position: lng, lat and address are wrapped in an IotMapLocation and
        /// sent with PUT to the same path GetDeviceLocationAsync reads.
        /// </summary>
        public async Task<Result> ModifyDevicePositionAsync(int id, double lng, double lat, string address)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new StringContent(m_descriablize.SerializeObjectPostMapLocationObject(new IotMapLocation { Lng = lng, Lat = lat, Address = address }));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await m_nomalClient.PutAsync($"api/v1/devices/{id}/location", content);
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

        /// <summary>
        /// Searches cameras by keyword; the reply is read as a PageResult although no page index or
        /// size is sent.
        /// </summary>
        public async Task<PageResult<IotVideo>> GetCammerasKeywordAsync(string keyword)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/cameras" + "?keyword=" + keyword);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DeserializeObject<PageResult<IotVideo>>(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new PageResult<IotVideo> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new PageResult<IotVideo>() { Status = 1, Msg = "参数无效" };
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }
            return new PageResult<IotVideo> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Loads the cameras to show on the map for a group path.
        /// </summary>
        public async Task<ArrayResult<IotMapVideo>> GetMapVideosAsync(string groupPath)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/cameras/map-cameras" + "?groupPath=" + groupPath);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayMapVideosFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<IotMapVideo> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<IotMapVideo>() { Status = 1, Msg = "参数无效" };
                }
            }
            catch
            {
            }
            return new ArrayResult<IotMapVideo> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Fetches one camera by id; its -2 result carries the timeout text, unlike the device
        /// getters that leave Msg empty.
        /// </summary>
        public async Task<EntityResult<IotVideo>> GetCamerasInfoAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/cameras/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityVideoFromJson(responseStr);
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<IotVideo> { Status = -2, Msg = "登录超时，请重新登录" };
                }
            }
            catch
            {
            }
            return new EntityResult<IotVideo> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Registers a camera. The JSON body is built by string interpolation rather than an
        /// m_descriablize serializer, so every value passes through JsonStr first to keep quotes,
        /// backslashes and control characters from breaking the document.
        /// </summary>
        public async Task<ResultType> PostVideoAsync(string name, string comCode, string deviceType, string appKey, string appSecret, string channel, string url)
        {
            try
            {
                // In this verbatim interpolated string, {{ and }} produce literal braces and a
                // doubled quote produces one quote, so a name of Gate 1 becomes the line
                // "deviceName": "Gate 1", and a null argument becomes an empty string value.
                var inputStr = $@"{{
                    ""deviceName"": ""{JsonStr(name)}"",
                    ""comCode"": ""{JsonStr(comCode)}"",
                    ""deviceType"": ""{JsonStr(deviceType)}"",
                    ""appKey"": ""{JsonStr(appKey)}"",
                    ""appSecret"": ""{JsonStr(appSecret)}"",
                    ""channel"": ""{JsonStr(channel)}"",
                    ""deviceUrl"": ""{JsonStr(url)}""
                }}";
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var content = new StringContent(inputStr);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                HttpResponseMessage response = await m_nomalClient.PostAsync("api/v1/cameras", content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
                    // Unlike the other writes, the reply is parsed into ResultType by
                    // DeserializeResultTypeFromJson.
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
            catch
            {
            }
            return new ResultType { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Deletes a camera; like DeleteLandInfoAsync it has no 400 branch and returns an empty
        /// message on 401.
        /// </summary>
        public async Task<Result> DeleteCammeraAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.DeleteAsync($"api/v1/cameras/{id}");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string responseStr = await response.Content.ReadAsStringAsync();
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


        private static string JsonStr(string s)
        {
            // Without this check, s.Length below would throw on null; here null gives an empty
            // JSON string value.
            if (s == null) return string.Empty;
            // Capacity starts at the input length and grows as escapes make the output longer.
            var sb = new System.Text.StringBuilder(s.Length);
            foreach (var c in s)
            {
                if (c == '"') sb.Append("\\\"");
                else if (c == '\\') sb.Append("\\\\");
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        #region 分组、地块、设备类型与测点
        /// <summary>
        /// 当前用户管理的分组(树，第一项为根)
        /// </summary>
        public async Task<ArrayResult<DeviceGroup>> GetUserDeviceGroupAsync()
        {
            // Passes the shared client, a relative URL and the parser for the body to
            // GetArrayResultAsync; every method in this region has this shape, and none sets the
            // Authorization header itself.
            return await GetArrayResultAsync(m_nomalClient, "api/v1/user/device-groups", m_descriablize.DescriablizeEntityDeviceGroupFromJson);
        }

        /// <summary>
        /// 全部分组(泵房/区域)
        /// </summary>
        public async Task<ArrayResult<DeviceGroup>> GetDeviceGroupAsync()
        {
            // Same parser as GetUserDeviceGroupAsync, applied to the device-groups endpoint
            // instead of the user's own groups.
            return await GetArrayResultAsync(m_nomalClient, "api/v1/device-groups", m_descriablize.DescriablizeEntityDeviceGroupFromJson);
        }

        /// <summary>
        /// 地图上的地块(status = -1 不过滤)
        /// </summary>
        public async Task<ArrayResult<IotMapLand>> GetMapViewLandsAsync(string groupPath, int status)
        {
            // groupPath goes through Esc before entering the query, unlike the methods above that
            // append arguments directly; status is an int and needs no such step.
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/lands/map-lands?groupPath={Esc(groupPath)}&status={status}", m_descriablize.DescriablizeIotMapLandsFromJson);
        }

        /// <summary>
        /// 分组下的地块(status = -1 不过滤)
        /// </summary>
        public async Task<ArrayResult<IotLand>> GetIotLandsAsync(string groupPath, int status)
        {
            // Same query as GetMapViewLandsAsync on the plain lands endpoint, parsed into IotLand
            // rather than IotMapLand.
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/lands?groupPath={Esc(groupPath)}&status={status}", m_descriablize.DescriablizeIotLandArrayFromJson);
        }

        /// <summary>
        /// 可关联到地块的控制点
        /// </summary>
        public async Task<ArrayResult<PointIdentity>> GetLandPointIdentitiesAsync()
        {
            // Shares its parser with GetIotControlPointsAsync, so both return PointIdentity lists.
            return await GetArrayResultAsync(m_nomalClient, "api/v1/lands/point-identities", m_descriablize.DescriablizeEntityIotPointIdentitiesFromJson);
        }

        /// <summary>
        /// 设备类型分组(气象站、控制类、采集类、PLC)及各类型的设备数
        /// </summary>
        public async Task<ArrayResult<DataLogic.DeviceTypeGroup>> GetDeviceTypeGroups(string groupPath)
        {
            // The group path is the only filter and goes through Esc.
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/device-types/groups?groupPath={Esc(groupPath)}", m_descriablize.DescriablizeDeviceTypeGroupsFromJson);
        }

        /// <summary>
        /// 设备类型
        /// </summary>
        public async Task<ArrayResult<IotDeviceType>> GetDeviceTypeAsync()
        {
            return await GetArrayResultAsync(m_nomalClient, "api/v1/device-types", m_descriablize.DescriablizePageResultDeviceTypeGroupsFromJson);
        }

        /// <summary>
        /// 某类型的设备
        /// </summary>
        public async Task<ArrayResult<IotDevice>> GetDeviceTypesAsync(int typeId)
        {
            // typeId sits in the path as an int, so it needs no escaping.
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/device-types/{typeId}/devices", m_descriablize.DescriablizeDeviceTypesFromJson);
        }

        /// <summary>
        /// 某类型设备的全部测点(按设备排列)
        /// </summary>
        public async Task<ArrayResult<IotDevicePoint>> GetDevicePoints(int typeId)
        {
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/device-types/{typeId}/device-points", m_descriablize.DescriablizeDevicePointsGroupsFromJson);
        }

        /// <summary>
        /// 按关键字查测点(含设备信息)
        /// </summary>
        public async Task<ArrayResult<IotDevicePoint>> GetPointAsync(string keyword)
        {
            // DescriablizePointExFromJson yields the same IotDevicePoint element type that the
            // device-point lists use.
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/points?keyword={Esc(keyword)}", m_descriablize.DescriablizePointExFromJson);
        }

        /// <summary>
        /// 按关键字查控制点(可写的测点)
        /// </summary>
        public async Task<ArrayResult<PointIdentity>> GetIotControlPointsAsync(string keyword)
        {
            return await GetArrayResultAsync(m_nomalClient, $"api/v1/points/control-identities?keyword={Esc(keyword)}", m_descriablize.DescriablizeEntityIotPointIdentitiesFromJson);
        }

        /// <summary>
        /// 测点历史数据(日期 yyyy-MM-dd)
        /// </summary>
        public async Task<PageResult<DataLogic.PointValue>> GetPointHistAsync(long pointId, string startDate, string endDate)
        {
            // Both dates go through Esc, and GetPageResultAsync is used here so the reply comes
            // back as a PageResult rather than an ArrayResult.
            return await GetPageResultAsync(m_nomalClient, $"api/v1/points/{pointId}/history?startDate={Esc(startDate)}&endDate={Esc(endDate)}", m_descriablize.DescriablizePagePointValueFromJson);
        }

        /// <summary>
        /// 六个测点同一时刻的历史值(每行 Value1..Value6 对应 ids 的顺序)
        /// </summary>
        public async Task<ArrayResult<PointData6>> GetPointData6Async(string startTime, string endTime, long[] ids)
        {
            // The query travels in a POST body rather than URL parameters, with ids and the time
            // range wrapped in QueryPointsParams.
            var input = new DataLogic.QueryPointsParams { Ids = ids, StartTime = startTime, EndTime = endTime };
            // RequestAsync returns a status and the raw body; status 0 is taken as success and the
            // body is parsed.
            var (status, json) = await RequestAsync(m_nomalClient, HttpMethod.Post, "api/v1/points/data6", JsonContent(m_descriablize.SerializeObjectStringFromQueryPointsParamsObject(input)));
            if (status == 0)
                return m_descriablize.DescriablizeArrayPoint6ResultFromJson(json);
            // Any other status is passed through unchanged as Status, with StatusMsg supplying the
            // text.
            return new ArrayResult<PointData6> { Status = status, Msg = StatusMsg(status) };
        }

        /// <summary>
        /// 经纬度转地址(高德逆地理编码接口，经由服务器地址)
        /// </summary>
        public async Task<GaodeMapLocationResult<RegeocodeModel>> GetGaodeMapLocationAsync(double lat, double lng)
        {
            // Longitude comes first and both values are fixed to six decimals with the invariant
            // culture, so the separator is a dot whatever the device locale; e.g. lat 30.5 and lng
            // 114.25 give 114.250000,30.500000.
            var location = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F6},{1:F6}", lng, lat);
            // This path has no api/v1 prefix, unlike every other request in the class.
            var (status, json) = await RequestAsync(m_nomalClient, HttpMethod.Get, $"v3/geocode/regeo?output=json&location={location}");
            if (status == 0)
                return m_descriablize.DescriablizeGaoDeMapLocalModelFromJson(json);
            // This result type holds Status as a string, so failure is reported as "0", with
            // StatusMsg's text in Info rather than Msg.
            return new GaodeMapLocationResult<RegeocodeModel> { Status = "0", Info = StatusMsg(status) };
        }

        /// <summary>
        /// 上传图片(type: user/alarm/patrol/expert)，应答中 Data.Src 为图片地址
        /// </summary>
        public async Task<DataLogic.ImageFileModel> PostImagesFile(Plugin.Media.Abstractions.MediaFile file, string type)
        {
            // The form has two parts: the type field and the file stream, named after the last
            // segment of file.Path, e.g. a path ending in photo.jpg is sent as photo.jpg.
            var content = new MultipartFormDataContent
            {
                { new StringContent(type), "type" },
                { new StreamContent(file.GetStream()), "file", System.IO.Path.GetFileName(file.Path) }
            };
            // No content type is set here; MultipartFormDataContent supplies multipart/form-data
            // with its own boundary.
            var (status, json) = await RequestAsync(m_nomalClient, HttpMethod.Post, "api/v1/files/images", content);
            if (status == 0)
                return m_descriablize.DescriablizeAlarmFileImageFromJson(json);
            // ImageFileModel reports a failed status in Code rather than Status.
            return new DataLogic.ImageFileModel { Code = status, Msg = StatusMsg(status) };
        }
        #endregion
    }
}
