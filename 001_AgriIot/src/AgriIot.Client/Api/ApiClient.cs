/*
 * Wraps the server's REST endpoints for round plans, round groups and their points, devices,
 * gateways, users and messages in async methods that catch every exception and hand back a result
 * object. Each public method follows the same path: it writes the bearer token onto the shared
 * client's default headers, builds a relative URL plus an optional form or JSON body, sends it,
 * and on 200 passes the reply text to the deserializer object. Other outcomes are folded into the
 * Status field: 401 becomes -2, 400 becomes 1 in the methods that check it, and any other code or
 * exception becomes -10. The client, token, user id and deserializer are shared fields, so they
 * must hold usable values before any call is made.
 */
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Xamarin.Forms;

namespace AgriIot.Api
{
    public sealed partial class ApiClient
    {
        //删除组态分组
        public async Task<Result> DeleteRoundGroupAsync(long id)
        {
            // The try covers the header write, the request, reading the body and deserializing. A
            // connection failure, a timeout or a parse error in the reply all land in the empty
            // catch and end as the -10 result below.
            try
            {
                // The header is set on the shared client, not on a single request message, so it
                // is rewritten before every call and picks up the token as it is at that moment.
                // Concurrent calls through this client all send whichever value was written last.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The path is relative, so the client needs a base address; without one HttpClient
                // throws, and the catch turns that into -10. Example: id 42 sends DELETE
                // api/v1/round-groups/42.
                HttpResponseMessage response = await m_nomalClient.DeleteAsync($"api/v1/round-groups/{id}");
                // Only exactly 200 counts as success. Since this method has no 401 or 400 branch,
                // a 204, a 401 or any other code falls through to the same -10 result as a network
                // error.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // Reading the content is awaited inside the try, so a connection that drops
                    // while the body is streaming still ends as -10 instead of throwing to the
                    // caller.
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // Parsing is left to the deserializer, which builds the Result the caller
                    // sees, including the status and message that the server put in its reply.
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
            }
            catch
            {
            }
            // Reached by every case not returned above: any non-200 code and any swallowed
            // exception. Status -10 carries the network-error message.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        //组态点删除
        public async Task<Result> DeleteRoundGroupPoinsAsync(int id)
        {
            // Same flow as deleting a group, but for a single point; this id is an int while the
            // group delete takes a long.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Example: id 7 sends DELETE api/v1/round-group-points/7.
                HttpResponseMessage response = await m_nomalClient.DeleteAsync($"api/v1/round-group-points/{id}");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
            }
            catch
            {
            }
            // Also reached on 401, so an expired login here looks to the caller like a network
            // error.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        /// <summary>
        /// 修改组态计划的Path
        /// </summary>
        public async Task<Result> ModifyRoundIntervalPathAsync(int id, int startTime)
        {
            // Unlike the delete methods, this one separates 401 and 400 from network failures
            // before falling back to -10.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The value passed as startTime is sent under the form field name "interval", not
                // "startTime". Example: startTime 30 becomes a multipart part named interval with
                // the text 30.
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(startTime.ToString()),"interval"}
                };
                // The id only selects the plan in the path and is not repeated in the body.
                // Example: id 5 sends PUT api/v1/round-plans/5/interval.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/interval", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    // On 200 the server's own status and message come back through the
                    // deserializer, so a 200 reply can still describe a refused change.
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // 401 maps to -2 with a message asking the user to log in again; nothing here
                    // refreshes or clears the token.
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    // 400 maps to Status 1 with an invalid-parameters message. This is the only
                    // failure code these methods produce that is positive.
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            // Covers every other status code, such as 403, 404 or 500, along with any exception.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        /// <summary>
        /// 修改组态开始时间
        /// </summary>
        public async Task<Result> ModifyRoundTimePathAsync(int id, string startTime)
        {
            // The string goes out as given; nothing here parses or formats it, so the caller
            // decides its format.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The field name comes from nameof, so it is literally "startTime"; renaming the
                // parameter would also rename the field sent to the server.
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(startTime),nameof(startTime)}
                };
                // Example: id 5 and startTime "08:00" send PUT api/v1/round-plans/5/start-time
                // with one part named startTime.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/start-time", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    // The same modify-result deserializer serves every Result-returning method in
                    // this file.
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            // Covers every other status code and any exception.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        //修改显示时间参数
        public async Task<Result> ModifyRoundGoupsTimePathAsync(int id, string startTime)
        {
            // Unlike the plan methods around it, this one targets a round group rather than a
            // round plan.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The string is sent under the field name "openSpan" while the path ends in
                // start-date, so the field name and the path name differ.
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(startTime),"openSpan"}
                };
                // Example: id 5 sends PUT api/v1/round-groups/5/start-date with one part named
                // openSpan.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-groups/{id}/start-date", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            // Covers every other status code and any exception.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        //时间开始执行
        public async Task<Result> ModifyRoundStartDataPathAsync(int id, string startData)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The field is named "startDate" while the parameter is startData; the value is
                // sent unchanged, so its format is up to the caller.
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(startData),"startDate"}
                };
                // Same path suffix as the group method above, but under round-plans.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/start-date", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            // Covers every other status code and any exception.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        /// <summary>
        /// PUTs to the plan's send sub-resource, with the id both in the path and again as a form
        /// field. Example: id 9 sends PUT api/v1/round-plans/9/send with a part named id holding 9.
        /// </summary>
        public async Task<Result> ModifyRoundSendStatusPathAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(id.ToString()),nameof(id)}
                };
                // This method does check 401 and 400, unlike the start and stop methods below,
                // which build the same body.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/send", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }

            }
            catch
            {
            }
            // Covers every other status code and any exception.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Builds the same id body as the send method, but only 200 is told apart, so a 401 or a
        /// 400 here also comes back as -10.
        /// </summary>
        public async Task<Result> ModifyRoundStartStatusPathAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(id.ToString()),nameof(id)}
                };
                // Example: id 9 sends PUT api/v1/round-plans/9/start.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/start", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
            }
            catch
            {
            }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Stop counterpart of the start method, with the same body and the same handling: anything
        /// but 200 becomes -10.
        /// </summary>
        public async Task<Result> ModifyRoundStopStatusPathAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(id.ToString()),nameof(id)}
                };
                // Example: id 9 sends PUT api/v1/round-plans/9/stop.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/stop", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
            }
            catch
            {
            }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Sends the count under the field name maxVCount via nameof. This method has no 401 or 400
        /// branch, so those codes also end as -10.
        /// </summary>
        public async Task<Result> ModifyRoundmaxVCountPathAsync(int id, int maxVCount)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(maxVCount.ToString()),nameof(maxVCount)}
                };
                // Example: id 3 and maxVCount 10 send PUT api/v1/round-plans/3/max-v-count with a
                // part named maxVCount holding 10.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/max-v-count", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
            }
            catch
            {
            }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        //周期执行
        public async Task<Result> ModifyRoundCycleTimesPathAsync(int id, int cycleTimes)
        {
            // Same shape as the max-v-count call: the field name comes from nameof and every
            // non-200 code becomes -10.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(cycleTimes.ToString()),nameof(cycleTimes)}
                };
                // Example: id 3 and cycleTimes 4 send PUT api/v1/round-plans/3/cycle-times with a
                // part named cycleTimes holding 4.
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-plans/{id}/cycle-times", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
            }
            catch
            {
            }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        /// <summary>
        /// The parameter is called description, but its text is sent as the form field "name" to
        /// the group's name sub-resource.
        /// </summary>
        public async Task<Result> ModifyRoundGroupNameAsync(int id, string description)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // StringContent throws ArgumentNullException for a null string, and the catch
                // turns that into -10, so a null description never reaches the server.
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(description),"name"}
                };
                HttpResponseMessage responseMessage = await m_nomalClient.PutAsync($"api/v1/round-groups/{id}/name", multipartFormDataContent);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            // Covers every other status code and any exception.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        /// <summary>
        /// 检索用户的所有设备（分组）
        /// </summary>
        public async Task<ArrayResult<DeviceBrif>> GetDevicesGroupStatusAsync(int group)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The group value appears twice, in the path and in the query. Example: group 3
                // requests api/v1/device-type-groups/3/devices?group=3.
                var request = $"api/v1/device-type-groups/{group}/devices?group={group}";
                HttpResponseMessage response = await m_nomalClient.GetAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // The same array deserializer turns the reply into DeviceBrif items for all
                    // four device-list methods in this file.
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // 401 returns -2 with an empty Msg, so a caller that shows Msg displays
                    // nothing; Status is what tells the cases apart.
                    return new ArrayResult<DeviceBrif>()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DeviceBrif>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        //获取网关下设备
        public async Task<PageResult<IotDevice>> GetDeviceChildrenAsync(int id,int pageIndex, int pageSize, string where)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Paging and filter values are inserted into the query as given. Example: id 12,
                // pageIndex 1, pageSize 20 and where "abc" request
                // api/v1/devices/12/children/page?pageIndex=1&pageSize=20&where=abc. A null where
                // becomes an empty value, because interpolation writes null as nothing.
                var request = $"api/v1/devices/{id}/children/page?pageIndex={pageIndex}&pageSize={pageSize}&where={where}";
                HttpResponseMessage response = await m_nomalClient.GetAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // Paged results go through their own deserializer, which fills a PageResult of
                    // IotDevice rather than an array result.
                    return m_descriablize.DescriablizePageDeviceChildrenFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new PageResult<IotDevice>()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {
            }
            return new PageResult<IotDevice>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// 检索用户的所有设备分组
        /// </summary>
        public async Task<ArrayResult<DeviceBrif>> GetDevicesCategoriesAsync(int group)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Same path as the group-status call, but without the repeated group query
                // parameter.
                var request = $"api/v1/device-type-groups/{group}/devices";
                HttpResponseMessage response = await m_nomalClient.GetAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceBrif>()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DeviceBrif>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        //获取设备类型分组
        public async Task<ArrayResult<DeviceBrif>> GetDevicesTypeCategoriesAsync(int id, int group)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Nests the type group under one device. Example: id 12 and group 3 request
                // api/v1/devices/12/device-type-groups/3/devices.
                var request = $"api/v1/devices/{id}/device-type-groups/{group}/devices";
                HttpResponseMessage response = await m_nomalClient.GetAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceBrif>()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DeviceBrif>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// 检索用户的所有设备(模糊查询)
        /// </summary>
        /// <param name="keyword"></param>
        public async Task<ArrayResult<DeviceBrif>> GetDeviceBrifAsync(string keyword)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The keyword is appended by concatenation, which treats null as an empty string,
                // so a null keyword requests api/v1/devices?keyword= with an empty value.
                var request = "api/v1/devices?keyword=" + keyword;
                HttpResponseMessage response = await m_nomalClient.GetAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayDeviceStatusFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // This list method, unlike the three before it, also maps 400 to Status 1.
                    return new ArrayResult<DeviceBrif>()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DeviceBrif>()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DeviceBrif>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// 用户信息读取
        /// </summary>
        public async Task<EntityResult<User>> GetUserInfoAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The stored user id picks which user's record is read; there is no parameter, so
                // only the user held in that field can be fetched.
                var request = "api/v1/users/" + m_uid;
                HttpResponseMessage response = await m_nomalClient.GetAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeEntityUserFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<User>()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {
            }
            return new EntityResult<User>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //获取组态计划
        public async Task<ArrayResult<RoundingTS>> GetRoundPlansById(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Example: id 8 requests api/v1/devices/tz-gateways/8/roundings; the reply becomes
                // an array of RoundingTS.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/devices/tz-gateways/{id}/roundings");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeArrayRoundFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<RoundingTS>()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<RoundingTS>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Matches the HttpClientHandler.ServerCertificateCustomValidationCallback signature. It
        /// accepts a server certificate only when platform validation reported no errors, so a name
        /// mismatch, an untrusted chain or a missing certificate all return false and the TLS
        /// handshake fails. The message, certificate and chain arguments are not inspected.
        /// </summary>
        private static bool ServerCertificateCustomValidation(
                   HttpRequestMessage message,
                   X509Certificate2 certificate2,
                   X509Chain chain,
                   SslPolicyErrors sslErrors)
        {
            // SslPolicyErrors is a flags enum, so any combination of errors differs from None and
            // is rejected.
            if (sslErrors == SslPolicyErrors.None)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 分页检索设备的状态记录
        /// </summary>
        public async Task<PageResult<DevLinkRecord>> GetDevLinkRecordAsync(int id, string startTime, string endTime, int pageIndex, int pageSize)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The time bounds are caller-formatted strings placed into the query unchanged.
                // Example: id 4, pageIndex 2 and pageSize 50 request
                // api/v1/devices/4/status-records/page?pageIndex=2&pageSize=50, followed by the
                // startTime and endTime values.
                var request = $"api/v1/devices/{id}/status-records/page?pageIndex={pageIndex}&pageSize={pageSize}&startTime={startTime}&endTime={endTime}";
                HttpResponseMessage response = await m_nomalClient.GetAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // A dedicated deserializer fills the PageResult of DevLinkRecord.
                    return m_descriablize.DescriablizePageDevLinkRecordValueFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new PageResult<DevLinkRecord>()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new PageResult<DevLinkRecord>()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            // Covers every other status code and any exception.
            return new PageResult<DevLinkRecord>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        public async Task<ArrayResult<Messagees>> GetMessageesHistAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // A fixed path with no paging or filter arguments: whatever the server returns as
                // recent is read in one request.
                var request = "api/v1/messages/recent";
                HttpResponseMessage response = await m_nomalClient.GetAsync(request);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // The reply is turned into an array of Messagees by its own deserializer.
                    return m_descriablize.DescriablizeMessageesHistGroupsFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<Messagees>()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {

            }
            return new ArrayResult<Messagees>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        public async Task<EntityResult<string>> GetDeviceNetCardAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // This path sits under gateways rather than devices. Example: deviceId 6 requests
                // api/v1/gateways/6/net-card.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/v1/gateways/{deviceId}/net-card");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // The result wraps a single string instead of a model object.
                    return m_descriablize.DescriablizeDeviceNetCardFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<string>()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {

            }
            return new EntityResult<string>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// 设备扫描添加
        /// </summary>
        public async Task<EntityResult<DeviceBrif>> ScanAddDevicesAsync(string comCode, int typeId, string protocol, int parentId, string deviceGroup, string groupPath)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // All six fields take their names from nameof, so the parameter names are the wire
                // names. A null comCode, protocol, deviceGroup or groupPath makes StringContent
                // throw, and that ends as -10 without sending anything.
                var multipartFormDataContent = new MultipartFormDataContent
                {
                   {new StringContent(comCode),nameof(comCode)},
                   {new StringContent(typeId.ToString()),nameof(typeId)},
                   {new StringContent(protocol),nameof(protocol)},
                   {new StringContent(parentId.ToString()),nameof(parentId)},
                   {new StringContent(deviceGroup),nameof(deviceGroup)},
                   {new StringContent(groupPath),nameof(groupPath)},
                };
                // This is the only POST here; adding a device creates data, while the other writes
                // are PUT or DELETE.
                HttpResponseMessage response = await m_nomalClient.PostAsync("api/v1/devices/scan", multipartFormDataContent);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    // On 200 the reply is parsed into the newly added DeviceBrif wrapped in an
                    // EntityResult.
                    return m_descriablize.DescriablizePostAddDevicesResultFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<DeviceBrif>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new EntityResult<DeviceBrif>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            // Covers every other status code and any exception.
            return new EntityResult<DeviceBrif>()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //重启
        public async Task<Result> ModifyRestartdAsync(int id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // PUT with null content sends a request with no body; the gateway id in the path
                // is all the server gets. Example: id 2 sends PUT api/v1/gateways/2/restart.
                var responseMessage = await m_nomalClient.PutAsync($"api/v1/gateways/{id}/restart", null);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await responseMessage.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // 401 gives -2 with an empty Msg; there is no 400 branch, so a 400 ends as
                    // -10.
                    return new Result()
                    {
                        Status = -2,
                        Msg = ""
                    };
                }
            }
            catch
            {
            }
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };
        }
        /// <summary>
        /// 根据Id修改设备
        /// </summary>
        public async Task<Result> ModifyDeviceAsync(int id, IotDeviceModifyInput input)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The only JSON body in this file: the input model is serialized by the same
                // object that deserializes replies, instead of being built as multipart form
                // parts.
                var content = new StringContent(m_descriablize.SerializeObject(input));
                // StringContent defaults to text/plain, so the header is replaced to mark the body
                // as JSON. The new header carries no charset parameter, though the text is still
                // encoded as UTF-8 by StringContent's default.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // Example: id 11 sends PUT api/v1/devices/11 with the serialized input as the
                // body.
                HttpResponseMessage response = await m_nomalClient.PutAsync($"api/v1/devices/{id}", content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonResult = await response.Content.ReadAsStringAsync();
                    return m_descriablize.DescriablizeModifyResultFromJson(jsonResult);
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result()
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result()
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch { }
            // Covers every other status code and any exception, including a failure while
            // serializing the input.
            return new Result()
            {
                Status = -10,
                Msg = "网络异常"
            };

        }
    }
}
