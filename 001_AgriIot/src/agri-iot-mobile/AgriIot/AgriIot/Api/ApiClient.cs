/*
 * Wraps the server's water-fertilizer HTTP endpoints as async methods that each return a result
 * object carrying a Status and Msg instead of throwing. Every method follows one sequence: put the
 * current m_token into the shared m_nomalClient as a Bearer header, send a GET or POST to a
 * relative path built from its arguments, and on 200 hand the body text to m_descriablize to turn
 * into the typed result. A 401 becomes Status -2, and a 400 becomes Status 1 in the methods that
 * test for it. Any other status, or any exception, ends in Status -10, so callers branch on Status
 * rather than catching errors.
 */
using AgriIot.Api.Models;
using AgriIot.Serve;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace AgriIot.Api
{
    public sealed partial class ApiClient
    {
        /// <summary>
        /// Reads program statistics for one device over a date range. Only 200 and 401 are mapped
        /// here; a 400 reply is not told apart from a network failure and also ends in Status -10.
        /// </summary>
        public async Task<ArrayResult<DRANOROProgramStatistic>> GetWaterFertilizerStatisticProgramAsync(int deviceId, string startDate, string endDate)
        {
            try
            {
                // The header goes on DefaultRequestHeaders, so it stays on the client for every
                // later request too. Setting it again on each call makes the request carry
                // whatever m_token holds at that moment, for example a token replaced by a new
                // login.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The path is relative, so HttpClient resolves it against the client's base
                // address. startDate and endDate go into the query string exactly as passed, with
                // no escaping, so callers must supply them already in the form the server expects.
                // QueryDRANOROProgramRecordsAsync requests this same path but reads the reply into
                // a different model.
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/program-records?startDate={1}&endDate={2}", deviceId, startDate, endDate));
                // Only exactly 200 counts as success. A 201 or 204 reply matches neither branch
                // and drops to the Status -10 result at the end.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // The whole body is read as text first, so deserialization works on a complete
                    // string rather than a stream.
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The deserializer's object is returned as it is, so whatever Status and Msg
                    // the server wrote into the JSON reach the caller unchanged.
                    ArrayResult<DRANOROProgramStatistic> result = m_descriablize.DescriablizeWaterFertilizerDRANOROProgramStatisticFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // Status -2 marks a rejected or expired login. This method takes its message
                    // from Constants.ErrMsgUnauthorize, while several methods further down write
                    // the text out literally.
                    return new ArrayResult<DRANOROProgramStatistic>
                    {
                        Status = -2,
                        Msg = Constants.ErrMsgUnauthorize
                    };
                }
            }
            catch
            {
            }
            // Reached in two ways: after any status the branches above do not handle, and after
            // any exception, which the empty catch absorbs. Exceptions include a connection
            // failure, a timeout, an unresolvable relative path and a throw inside the
            // deserializer. In each case the caller gets Status -10 with the network-error
            // message.
            return new ArrayResult<DRANOROProgramStatistic>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //获取详细信息
        public async Task<EntityResult<DRANOROProgramRecord>> GetWaterFertilizerProgramRecordsAsync(int deviceId, string recordid)
        {
            // Fetches the full record of one program run for a device. recordid is a string placed
            // into the path verbatim, so it must already be safe to use as a URL segment.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/program-records/{1}", deviceId, recordid));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The record-specific deserializer yields an EntityResult, a single object,
                    // where the statistics call above yields an ArrayResult list.
                    EntityResult<DRANOROProgramRecord> result = m_descriablize.DescriablizeWaterFertilizerDRANOROProgramRecordFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<DRANOROProgramRecord>
                    {
                        Status = -2,
                        Msg = Constants.ErrMsgUnauthorize
                    };
                }
            }
            catch
            {
            }
            return new EntityResult<DRANOROProgramRecord>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //水肥机当前的所有连接的所有网关
        public async Task<ArrayResult<DRANOROGateway>> GetWaterFertilizerGatewaysAsync(int deviceId)
        {
            // Lists the gateways linked to one device. Only 200 and 401 are mapped, as in the
            // methods above.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/gateways", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The gateway deserializer produces a list of DRANOROGateway. The
                    // unlinked-gateway query further down uses a separate deserializer and the
                    // smaller DRANOROGatewayBrif model.
                    ArrayResult<DRANOROGateway> result = m_descriablize.DescriablizeWaterFertilizerDRANOROGatewayFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DRANOROGateway>
                    {
                        Status = -2,
                        Msg = Constants.ErrMsgUnauthorize
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DRANOROGateway>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //水肥机当前的某块地下的所有传感器
        public async Task<ArrayResult<DRANOROPointDevice>> GetWaterFertilizerLandPointDevicesAsync(int deviceId, string lId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Both deviceId and lId appear in the path, so the request is scoped to one land
                // under one device. lId is inserted without escaping.
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/lands/{1}/point-devices", deviceId, lId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The land-specific point-device deserializer turns the body into
                    // DRANOROPointDevice items.
                    ArrayResult<DRANOROPointDevice> result = m_descriablize.DescriablizeWaterFertilizerLandDRANOROPointDeviceFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DRANOROPointDevice>
                    {
                        Status = -2,
                        Msg = Constants.ErrMsgUnauthorize
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DRANOROPointDevice>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //水肥机当前的所有传感器
        /// <summary>
        /// 查询水肥机所有传感器点位
        /// </summary>
        public async Task<ArrayResult<PointIdentity>> GetWaterFertilizerSensorPointsAsync(int deviceId)
        {
            try
            {
                // Fetches the sensor identities of one device. The reply goes through
                // DescriablizeWaterFertilizerControlPointsFromJson into a list of PointIdentity
                // values.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/sensor-identities", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    ArrayResult<PointIdentity> result = m_descriablize.DescriablizeWaterFertilizerControlPointsFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<PointIdentity>
                    {
                        Status = -2,
                        Msg = Constants.ErrMsgUnauthorize
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<PointIdentity>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Reads the device's system configuration and maps three statuses. 200 is deserialized,
        /// 401 gives Status -2 with a literal login-timeout message, and 400 gives Status 1 with an
        /// invalid-parameter message. This lets callers tell a rejected request apart from a
        /// network failure.
        /// </summary>
        public async Task<EntityResult<SystemConfig>> GetWaterFertilizerWFMConfigDataAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/system-config", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The configuration reply is read by the wfm-config deserializer into a single
                    // SystemConfig.
                    EntityResult<SystemConfig> result = m_descriablize.DescriablizeDRANOROWfmConfigFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<SystemConfig>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    // Status 1 is the only non-negative failure code this class builds itself. A
                    // caller that treats any Status below zero as failure will therefore miss a
                    // 400 reply.
                    return new EntityResult<SystemConfig>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new EntityResult<SystemConfig>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //获取宿主机ID
        public async Task<EntityResult<Int64>> GetWaterFertilizerHostDeviceDataAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Requests the host-devices path for one device. The reply is expected to hold a
                // single number rather than a model object.
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/host-devices", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The generic DeserializeObject is used with EntityResult<Int64>, so the data
                    // field has to fit a 64-bit integer for the result to be filled.
                    EntityResult<Int64> result = m_descriablize.DeserializeObject<EntityResult<Int64>>(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<Int64>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new EntityResult<Int64>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new EntityResult<Int64>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Reads the list of device types. It takes no argument and calls a path outside the mqtt
        /// prefix used everywhere else in this class.
        /// </summary>
        public async System.Threading.Tasks.Task<ArrayResult<DeviceType>> GetIotDeviceTypeAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync("api/v1/device-types");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The device-type deserializer returns an ArrayResult of DeviceType. A 400
                    // from this path is not mapped and ends as Status -10.
                    ArrayResult<DeviceType> result = m_descriablize.DescriablizePageResultDeviceTypeFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DeviceType>
                    {
                        Status = -2,
                        Msg = Constants.ErrMsgUnauthorize
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DeviceType>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //查询水肥机报警记录
        public async Task<ArrayResult<DRANOROAlarm>> GetWaterFertilizerAlarmsDataAsync(int deviceId, string start, string end)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Queries alarms for one device between start and end. Both values are copied into
                // the query string unescaped, the same way as the date range of the statistics
                // call.
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/alarms?startDate={1}&endDate={2}", deviceId, start, end));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The alarm deserializer yields DRANOROAlarm items. This method also maps 400
                    // to Status 1, unlike the earlier list reads.
                    ArrayResult<DRANOROAlarm> result = m_descriablize.DescriablizeDRANOROAlarmsFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DRANOROAlarm>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DRANOROAlarm>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DRANOROAlarm>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// Lists the groups of one rounding program. PostDRANORORoundProgramGroupsAsync sends to
        /// this same path with POST.
        /// </summary>
        public async Task<ArrayResult<DRANORORoundingGroup>> GetDRANORORoundProgramGroupsAsync(int deviceId, string pId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/rounding-programs/{1}/groups", deviceId, pId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The groups deserializer returns DRANORORoundingGroup items, the same type
                    // the POST method serializes. A group read here can therefore be passed back
                    // into that method.
                    ArrayResult<DRANORORoundingGroup> result = m_descriablize.DescriablizeDRANORORoundingProgramGroupsFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DRANORORoundingGroup>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DRANORORoundingGroup>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DRANORORoundingGroup>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //获取可以与该用户所在租户建立连接的未绑定网关（显示）
        public async Task<ArrayResult<DRANOROGatewayBrif>> GetWaterFertilizerGatewayUnlinkedScreenAsync()
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // String.Format with no placeholders returns the text unchanged, so the path is
                // fixed and depends on no argument. The set of gateways returned is decided by the
                // server from the caller's token alone.
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/gateways/unlinked-screen"));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The brief-gateway deserializer produces DRANOROGatewayBrif items, not the
                    // fuller DRANOROGateway of the device gateway list.
                    ArrayResult<DRANOROGatewayBrif> result = m_descriablize.DescriablizeWaterFertilizerDRANOROGatewayBrifFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DRANOROGatewayBrif>
                    {
                        Status = -2,
                        Msg = Constants.ErrMsgUnauthorize
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DRANOROGatewayBrif>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //查询水肥机历史水肥方案记录         
        public async Task<ArrayResult<DRANOROProgramRecordSimple>> QueryDRANOROProgramRecordsAsync(int deviceId, string start, string end)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Requests the same URL as GetWaterFertilizerStatisticProgramAsync and differs
                // only in how the reply is read. Here the generic DeserializeObject maps it to
                // DRANOROProgramRecordSimple items.
                HttpResponseMessage response = await m_nomalClient.GetAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/program-records?startDate={1}&endDate={2}", deviceId, start, end));
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    ArrayResult<DRANOROProgramRecordSimple> result = m_descriablize.DeserializeObject<ArrayResult<DRANOROProgramRecordSimple>>(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ArrayResult<DRANOROProgramRecordSimple>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ArrayResult<DRANOROProgramRecordSimple>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new ArrayResult<DRANOROProgramRecordSimple>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //	查询水肥机历史水肥方案记录详情
        public async Task<EntityResult<DRANOROProgramRecordDetail>> QueryDRANOROProgramRecordDetailAsync(string proId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The path carries only the record id and no device id, so the record is found by
                // proId alone. proId is interpolated without escaping.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/mqtt/v1/program-records/{proId}/detail");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The generic DeserializeObject maps the body to a single
                    // DRANOROProgramRecordDetail wrapped in EntityResult.
                    EntityResult<DRANOROProgramRecordDetail> result = m_descriablize.DeserializeObject<EntityResult<DRANOROProgramRecordDetail>>(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<DRANOROProgramRecordDetail>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new EntityResult<DRANOROProgramRecordDetail>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new EntityResult<DRANOROProgramRecordDetail>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        public async Task<EntityResult<DRANOROFertilizerPlot>> QueryFertilizerPlotAsync(string id)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Reads the fertilizer plot of one program record, addressed by record id alone,
                // like the detail query above.
                HttpResponseMessage response = await m_nomalClient.GetAsync($"api/mqtt/v1/program-records/{id}/fertilizer-plot");
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The plot data is read by the generic deserializer into one
                    // DRANOROFertilizerPlot.
                    EntityResult<DRANOROFertilizerPlot> result = m_descriablize.DeserializeObject<EntityResult<DRANOROFertilizerPlot>>(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new EntityResult<DRANOROFertilizerPlot>
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new EntityResult<DRANOROFertilizerPlot>
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new EntityResult<DRANOROFertilizerPlot>
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        public async Task<Result> PostDRANORORoundProgramGroupsAsync(int deviceId, string pId, DRANORORoundingGroup roundGroup)
        {
            try
            {
                // The body is serialized inside the try block, so a throw from the serializer also
                // ends as Status -10. StringContent(string) starts as UTF-8 text/plain. The next
                // line replaces that with a new application/json header that has no charset
                // parameter, while the bytes stay UTF-8.
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromRoundGroupObject(roundGroup));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // POSTs the group to the rounding program's groups path, which
                // GetDRANORORoundProgramGroupsAsync reads with GET.
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/rounding-programs/{1}/groups", deviceId, pId), content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // The reply to a write call is read by DescriablizeModifyResultFromJson into a
                    // plain Result with no data payload. The add-land, add-trigger and program
                    // posts below read their replies the same way.
                    Result result = m_descriablize.DescriablizeModifyResultFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        public async Task<Result> PostFormulaDataAsync(int deviceId, string name, double ecValue, double phValue, int time, int bucket)
        {
            try
            {
                // The formula is built from the arguments: time goes to StirTime and bucket to
                // Bucket. For example, (5, "A", 1.2, 6.5, 30, 2) posts Name "A", EcValue 1.2,
                // PhValue 6.5, StirTime 30 and Bucket 2 to water-fertilizers/5/formulas.
                Formula formula = new Formula
                {
                    Name = name,
                    EcValue = ecValue,
                    PhValue = phValue,
                    StirTime = time,
                    Bucket = bucket
                };
                // The formula-specific serializer produces the JSON text, which is then labelled
                // application/json as in the group post.
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromFormulaObject(formula));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/formulas", deviceId), content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    Result result = m_descriablize.DescriablizeModifyResultFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// 水肥机下发系统参数
        /// </summary>
        /// //api/mqtt/v1/water-fertilizers/{deviceId}/sync-down
        public async Task<ResultType> PostSyncDownDataAsync(int deviceId)
        {
            // Sends the device's system parameters down. The three sync-down methods differ only
            // in the path suffix: none here, hardware and software.
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Null content makes HttpClient send a POST with no body, so the device id in the
                // path is the only input.
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/sync-down", deviceId), null);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    // Sync-down replies are read into ResultType, a different type from the Result
                    // returned by the other posts, through DeserializeResultTypeFromJson.
                    ResultType result = m_descriablize.DeserializeResultTypeFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ResultType
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ResultType
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new ResultType
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// 水肥机下发硬件参数
        /// </summary>
        /// //api/mqtt/v1/water-fertilizers/{deviceId}/sync-down/hardware
        public async Task<ResultType> PostSyncDownHardwareAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The hardware suffix selects the hardware parameters. The status handling matches
                // the system sync-down call.
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/sync-down/hardware", deviceId), null);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    ResultType result = m_descriablize.DeserializeResultTypeFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ResultType
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ResultType
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new ResultType
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        /// <summary>
        /// 水肥机下发软件参数
        /// </summary>
        /// //api/mqtt/v1/water-fertilizers/{deviceId}/sync-down/software
        public async Task<ResultType> PostSyncDownSoftwareAsync(int deviceId)
        {
            try
            {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // The software suffix selects the software parameters. 200, 401 and 400 are mapped
                // and everything else gives Status -10.
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/sync-down/software", deviceId), null);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    ResultType result = m_descriablize.DeserializeResultTypeFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new ResultType
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new ResultType
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new ResultType
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        public async Task<Result> AddWaterFertilizerLandAsync(int deviceId, DRANOROLand land)
        {
            try
            {
                // The land object is serialized with its own serializer and posted to the device's
                // lands collection.
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromDRANOROLandObject(land));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // deviceId is the only part of the path. The land's own fields travel in the JSON
                // body.
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/lands", deviceId), content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    Result result = m_descriablize.DescriablizeModifyResultFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        public async Task<Result> AddWaterFertilizerTriggerAsync(int deviceId, DRANOROTrigger trigger)
        {
            try
            {
                // The trigger is serialized by the trigger-specific serializer before the header
                // is set.
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromDRANOROTriggerObject(trigger));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Posts to the device's triggers collection and maps 200, 401 and 400 like the
                // other write calls.
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/triggers", deviceId), content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    Result result = m_descriablize.DescriablizeModifyResultFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //可回收的通用程序
        public async Task<Result> PostCommonProgramDataAsync(int deviceId, DRANOROCommonProgram program)
        {
            try
            {
                // The common program is serialized with its own serializer into the request body.
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromCommonProgramObject(program));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Posts to the common-programs collection of the device. A 200 reply is read into
                // Result by the modify-result deserializer.
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/common-programs", deviceId), content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    Result result = m_descriablize.DescriablizeModifyResultFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

        //可回收轮灌方式
        public async Task<Result> PostRoundProgramDataAsync(int deviceId, RoundingProgram program)
        {
            try
            {
                // The rounding program is serialized by
                // SerializeObjectStringFromRoundProgramObject.
                StringContent content = new StringContent(m_descriablize.SerializeObjectStringFromRoundProgramObject(program));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
                // Posts to the device's rounding-programs collection. The groups of a program are
                // sent separately to its own groups path by PostDRANORORoundProgramGroupsAsync.
                HttpResponseMessage response = await m_nomalClient.PostAsync(String.Format("api/mqtt/v1/water-fertilizers/{0}/rounding-programs", deviceId), content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    string jsonData = await response.Content.ReadAsStringAsync();
                    Result result = m_descriablize.DescriablizeModifyResultFromJson(jsonData);
                    return result;
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    return new Result
                    {
                        Status = -2,
                        Msg = "登录超时，请重新登录"
                    };
                }
                else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                {
                    return new Result
                    {
                        Status = 1,
                        Msg = "参数无效"
                    };
                }
            }
            catch
            {
            }
            // Reached after an unmapped status or any exception during serialization, sending or
            // reading. The caller then sees Status -10 with the network-error message.
            return new Result
            {
                Status = -10,
                Msg = "网络异常"
            };
        }

    }
}
