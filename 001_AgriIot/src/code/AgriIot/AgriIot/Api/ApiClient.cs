/*
 * Sends authenticated HTTP requests for water-fertilizer devices and LED screens to a REST
 * backend, and turns each reply into a Result-family object that the caller checks by Status
 * instead of catching exceptions. Every method follows the same path: optionally serialize a model
 * through m_descriablize, set a Bearer header from m_token on the shared m_nomalClient, send to a
 * relative route, then map the status code. A 200 body is parsed by an m_descriablize method. A
 * 401 becomes Status -2 with a login-timeout message, and a 400 becomes Status 1 with an
 * invalid-parameter message in the methods that check for it. Any other status, and any exception,
 * falls through to Status -10 with a network-error message.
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
        #region 智能阀组
        /// <summary>
        /// 新增 水肥一体网关
        /// </summary>
        public async Task<Result> AddWaterFertilizerGatewayAsync(int deviceId, DRANOROGateway gateway)
        {
            // Adds a gateway under device deviceId by POSTing it as JSON. The whole exchange sits
            // inside the try, so a failure in serialization, header setup, transport or parsing
            // ends in the Status -10 result at the bottom instead of reaching the caller.
            try
            {
                // Each model type has its own serializer method on m_descriablize, and each call
                // in this class is paired with the one that matches its argument type.
                string json = m_descriablize.SerializeObjectStringFromDRANOROGatewayObject(gateway);
                // A StringContent built from a plain string is encoded as UTF-8 and starts with a
                // text/plain content type, which the next line replaces.
                var content = new StringContent(json);
                // Sets the JSON media type so the backend reads the body as JSON. The new header
                // value carries no charset parameter, but the bytes are still UTF-8.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // The header goes on the shared client's default headers, and it is set on every
                // call. A token refreshed in m_token is therefore picked up on the next request,
                // and it also stays in place for later requests from the same client.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The route is relative, so m_nomalClient must have a BaseAddress. Without one,
                // HttpClient throws InvalidOperationException, and the catch turns that into
                // Status -10.
                var responseMessage = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/gateways", content);
                // Only an exact 200 counts as success. A 201 or 204 reply does not match any
                // branch and ends as Status -10.
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    // The body is handed to the shared modify-result parser, and its Status and
                    // Msg come from the server's JSON rather than from this method.
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Status -2 lets callers tell an expired session apart from other failures and
                    // send the user back to log in.
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // Status 1 marks a 400 reply. Its message comes from this method, not from the
                    // body the server sent.
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            // This line is reached after a caught exception or an unmatched status. For example, a
            // 500 or a 404 reply returns Status -10 with the network-error message.
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 新增 水肥一体 泵房
        /// </summary>
        public async Task<Result> PostWaterFertilizerGatewayDeviceAsync(int deviceId, DRANORODeviceInput device)
        {
            // Works the same way as AddWaterFertilizerGatewayAsync but POSTs a device entry to the
            // device's devices collection.
            try
            {
                // The device input is serialized with the gateway-device serializer, so its JSON
                // shape is set by that method, not here.
                string json = m_descriablize.SerializeObjectStringFromDRANOROGatewayDeviceObject(device);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.PostAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/devices", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Deletes one formula of a device. A DELETE here carries no body, so no content or
        /// content-type setup is needed. DeleteFormulaDataAsync sends the same request to the same
        /// route.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerFormulaAsync(int deviceId, string fid)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The formula id is placed into the path as given, without escaping.
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/formulas/{fid}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Removes one gateway from a device using the same route family that
        /// AddWaterFertilizerGatewayAsync posts to, with the gateway id appended.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerGatewayAsync(int deviceId, string gId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/gateways/{gId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Deletes one common program. The same route is the target of PutCommonProgramDataAsync.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerCommonProgramAsync(int deviceId, string pId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/common-programs/{pId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Deletes one rounding program by id. DeleteRoundProgramDataAsync sends the same request.
        /// </summary>
        public async Task<Result> DeleteWaterFertilizerRoundingProgramAsync(int deviceId, string pId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Updates valve points for a device with a PUT of the serialized input.
        /// </summary>
        public async Task<Result> PutWaterFertilizerValvePointsAsync(int deviceId, DRANOROValvePointInput input)
        {
            try
            {
                string json = m_descriablize.SerializeObjectStringFromDRANOROValvePointObject(input);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // This route sits under valve-points keyed directly by deviceId, not under the
                // water-fertilizers path that the other methods in this region use.
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/valve-points/{deviceId}", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Replaces one land record of a device. landId selects the record in the URL, and the body
        /// carries the new contents.
        /// </summary>
        public async Task<Result> PutWaterFertilizerLandAsync(int deviceId, string landId, DRANOROLand land)
        {
            try
            {
                string json = m_descriablize.SerializeObjectStringFromDRANOROLandObject(land);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // landId goes into the path without escaping, so it should be a plain path
                // segment.
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/lands/{landId}", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Updates one trigger. tId selects the trigger in the route, and the body is the
        /// serialized trigger.
        /// </summary>
        public async Task<Result> PutWaterFertilizerTriggerAsync(int deviceId, string tId, DRANOROTrigger trigger)
        {
            try
            {
                string json = m_descriablize.SerializeObjectStringFromDRANOROTriggerObject(trigger);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // DeleteDRANOROTriggerAsync targets this same route with DELETE.
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/triggers/{tId}", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Deletes the trigger tId of device deviceId and maps the reply the same way as the other
        /// calls.
        /// </summary>
        public async Task<Result> DeleteDRANOROTriggerAsync(int deviceId, string tId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/triggers/{tId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 删除 园区
        /// </summary>
        /// <param name="deviceId">设备编号</param>
        /// <param name="landId">园区编号</param>
        public async Task<Result> DeleteWaterFertilizerLandAsync(int deviceId, string landId)
        {
            // The delete runs against the lands collection that PutWaterFertilizerLandAsync writes
            // to.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/lands/{landId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// 更新 系统配置
        /// </summary>
        public async Task<Result> PutWaterFertilizerSystemConfigDataAsync(int deviceId, SystemConfig config)
        {
            // Updates the device's system settings. Unlike the other PUTs in this region, the
            // request carries its data in the URL.
            try
            {
                string json = m_descriablize.SerializeObjectStringFromDRANOROWfmConfigObject(config);
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The PUT sends null content, so every setting travels in the query string, and
                // deviceId appears both in the path and as id. Name and LogoUri are turned from
                // null into empty strings and then escaped; for example, Name "Farm 1" is sent as
                // Name=Farm%201. IfpDelay and IfpAdvance are inserted by string interpolation
                // without escaping.
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/system-config?id={deviceId}&Name={Uri.EscapeDataString(config.Name ?? string.Empty)}&LogoUri={Uri.EscapeDataString(config.LogoUri ?? string.Empty)}&IfpDelay={config.IfpDelay}&IfpAdvance={config.IfpAdvance}", null);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    // Even though the request has no body, a 200 reply is still parsed as a modify
                    // result.
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Sends a program command to the device's program-commands route as a PUT with a JSON
        /// body.
        /// </summary>
        public async Task<Result> PutDRANORORoundProgramCommandAsync(int deviceId, DRANOROProgramCommandInput input)
        {
            try
            {
                // The command input goes through its own serializer, so which fields are sent is
                // decided there.
                string json = m_descriablize.SerializeObjectStringFromProgramCommandObject(input);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/program-commands", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Updates one group inside a rounding program.
        /// </summary>
        public async Task<Result> PutDRANORORoundProgramGroupsAsync(int deviceId, string pId, DRANORORoundingGroup roundGroup)
        {
            try
            {
                string json = m_descriablize.SerializeObjectStringFromRoundGroupObject(roundGroup);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The group segment of the route comes from roundGroup.Id, not from a separate
                // argument, so the object's own Id chooses which group is updated.
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}/groups/{roundGroup.Id}", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Removes a group from a rounding program. Here the group id is passed directly as a long,
        /// while the matching PUT reads it from the group object.
        /// </summary>
        public async Task<Result> DeleteDRANORORoundProgramGroupsAsync(int deviceId, string pId, long groupId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // pId and groupId go into the path as given, and groupId is formatted by
                // interpolation.
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}/groups/{groupId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Builds a Formula from loose arguments and PUTs it to the formula fId. The time argument
        /// becomes StirTime, and bucket becomes Bucket.
        /// </summary>
        public async Task<Result> PutFormulaDataAsync(int deviceId, string fId, string name, double ecValue, double phValue, int time, int bucket)
        {
            try
            {
                // For example, name "A", ecValue 1.2, phValue 6.5, time 30 and bucket 2 produce a
                // Formula with those values in Name, EcValue, PhValue, StirTime and Bucket. Any
                // other Formula properties keep their defaults.
                string json = m_descriablize.SerializeObjectStringFromFormulaObject(new Formula { Name = name, EcValue = ecValue, PhValue = phValue, StirTime = time, Bucket=bucket});
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The formula id selects the record to update, and the same route is used by both
                // formula delete methods.
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/formulas/{fId}", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Deletes a formula with the same request that DeleteWaterFertilizerFormulaAsync sends.
        /// </summary>
        public async Task<Result> DeleteFormulaDataAsync(int deviceId, string fId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/formulas/{fId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Replaces a whole rounding program. The groups inside it can also be changed one at a
        /// time with PutDRANORORoundProgramGroupsAsync.
        /// </summary>
        public async Task<Result> PutRoundProgramDataAsync(int deviceId, string pId, RoundingProgram program)
        {
            try
            {
                string json = m_descriablize.SerializeObjectStringFromRoundProgramObject(program);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The route names the program only by pId, which is passed separately from the
                // serialized program.
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Deletes the rounding program pId with the same request that
        /// DeleteWaterFertilizerRoundingProgramAsync sends.
        /// </summary>
        public async Task<Result> DeleteRoundProgramDataAsync(int deviceId, string pId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var responseMessage = await m_nomalClient.DeleteAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/rounding-programs/{pId}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        /// <summary>
        /// Replaces one common program of a device with the serialized program body.
        /// </summary>
        public async Task<Result> PutCommonProgramDataAsync(int deviceId, string pId, DRANOROCommonProgram program)
        {
            try
            {
                string json = m_descriablize.SerializeObjectStringFromCommonProgramObject(program);
                var content = new StringContent(json);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // DeleteWaterFertilizerCommonProgramAsync uses this same route with DELETE.
                var responseMessage = await m_nomalClient.PutAsync($"api/mqtt/v1/water-fertilizers/{deviceId}/common-programs/{pId}", content);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    return new Result { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    return new Result { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            return new Result { Status = -10, Msg = "网络异常" };
        }
        #endregion
        #region LED

        /// <summary>
        /// 分页查询LED数据
        /// </summary>
        public async Task<PageResult<IotLED>> GetLEDPageAsync(int pageIndex, int pageSize, string where)
        {
            // Fetches one page of LED screens. The result is a PageResult instead of a plain
            // Result, but the status mapping is the same.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // This route is under api/v1, not the mqtt route family. pageIndex, pageSize and
                // where are copied into the query string, and where is inserted as given, without
                // escaping.
                var responseMessage = await m_nomalClient.GetAsync($"api/v1/leds/page?pageindex={pageIndex}&pagesize={pageSize}&where={where}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    // A dedicated page parser reads the 200 body, so the paging fields come from
                    // the server's JSON.
                    return m_descriablize.DescriablizeLEDPageGroupsFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // Failure results are new PageResult objects that carry only Status and Msg,
                    // so their paging data keeps its default values.
                    return new PageResult<IotLED> { Status = -2, Msg = "登录超时，请重新登录" };
                }
                else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
                {
                    // The 400 branch matches the other methods in this region and returns Status
                    // 1.
                    return new PageResult<IotLED> { Status = 1, Msg = "参数无效" };
                }
            }
            catch { }
            // Returned after an exception or any status not matched above, such as a 500.
            return new PageResult<IotLED> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Loads one LED screen by Id. This method has no 400 branch, so a 400 reply ends as Status
        /// -10, not Status 1.
        /// </summary>
        public async Task<EntityResult<IotLED>> GetLEDEntityAsync(int Id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Id is an int, so the path segment is always a plain number.
                var responseMessage = await m_nomalClient.GetAsync($"api/v1/leds/{Id}");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    // The LED entity parser builds the EntityResult from the 200 body.
                    return m_descriablize.DescriablizeLEDEntityGroupsFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 still returns Status -2, but its Msg is empty, so a caller that shows
                    // Msg directly gets no text.
                    return new EntityResult<IotLED> { Status = -2, Msg = "" };
                }
            }
            catch { }
            // Returned after exceptions, 400 replies and any other status not handled above.
            return new EntityResult<IotLED> { Status = -10, Msg = "网络异常" };
        }

        /// <summary>
        /// Lists the points of one region of an LED screen. Like GetLEDEntityAsync, it handles only
        /// 200 and 401 explicitly.
        /// </summary>
        public async Task<ArrayResult<LedRegionPoint>> GetLEDRegionPointsAsync(int Id, int regionId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Both ids are ints and form a nested route: the LED first, then its region, then
                // that region's points.
                var responseMessage = await m_nomalClient.GetAsync($"api/v1/leds/{Id}/regions/{regionId}/points");
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    // The region-points parser returns an ArrayResult built from the 200 body.
                    return m_descriablize.DescriablizeLEDRegionsPointsFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // An expired session gives Status -2 with an empty message, the same as
                    // GetLEDEntityAsync.
                    return new ArrayResult<LedRegionPoint> { Status = -2, Msg = "" };
                }
            }
            catch { }
            // A 400 or any other status not matched above, and every exception, ends here with
            // Status -10.
            return new ArrayResult<LedRegionPoint> { Status = -10, Msg = "网络异常" };
        }

        #endregion
    }
}
