/*
 * Wraps the server's linkage, trigger, protocol, template and water-fertilizer REST endpoints as
 * async calls that return a status-carrying result object instead of throwing. Most methods follow
 * one pattern: copy m_token into the Bearer header of the shared m_nomalClient, send the request,
 * and on a 200 hand the body text to a matching m_descriablize parser. A 401 yields Status -2,
 * some methods map 400 to Status 1, and any other status or any exception caught inside the try
 * ends in Status -10 with a fixed message. The linkage region at the end builds form or JSON
 * content and leaves sending and result mapping to the helpers EntityResultAsync,
 * GetPageResultAsync and SendResultAsync. Because the token goes onto the client's default
 * headers, each call needs m_token to be set beforehand, and the header stays on the client for
 * later requests.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using Microsoft.AspNetCore.SignalR.Client;
using Xamarin.Essentials;

namespace AgriIot.Api {
    public sealed partial class ApiClient {
        /// <summary>
        /// Sends a linkage's new alarm mode with PUT, as one multipart form field. For id 5 and
        /// alarmModel 2 the request goes to api/link/v1/linkages/5/alarm-mode with field alarmMode
        /// = "2". A 200 body is parsed into a Result, a 401 gives Status -2 with an empty message,
        /// and everything else gives Status -10.
        /// </summary>
        public async Task<Result> ModifyLinkAlarmAsync (int id, int alarmModel) {
            try {
                // This writes to the shared client's DefaultRequestHeaders, not to this one
                // request. It must happen before the send, and it leaves the header on
                // m_nomalClient for every later call made through it, whichever method makes that
                // call.
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                // The server sees only the form field name alarmMode, which is spelled differently
                // from the parameter alarmModel.
                var contentData = new MultipartFormDataContent () {
                    {new StringContent(alarmModel.ToString()),"alarmMode"}
                };
                // The id is formatted straight into the path. The form content holds a single
                // field.
                var response = await m_nomalClient.PutAsync (string.Format ("api/link/v1/linkages/{0}/alarm-mode", id), contentData);
                // Only an exact 200 counts as success. Other 2xx codes, such as 204, skip both
                // branches and fall through to the -10 result.
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    // The parse sits inside the try, so if the parser throws on an unexpected
                    // body, the catch swallows it and the method still returns -10.
                    return m_descriablize.DescriablizeModifyResultFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    // A 401 is the one failure that gets its own status, so callers can tell an
                    // expired login apart from other errors.
                    return new Result () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                // Reached in two ways: the empty catch has swallowed an exception, or the status
                // was neither 200 nor 401, for example 404 or 500. Callers cannot tell these cases
                // apart by Status alone. The extra braces only form a block and change nothing.
                return new Result {
                    Status = -10, Msg = "网络异常",
                };
            }

        }

        /// <summary>
        /// Deletes one linked point by its numeric id, using DELETE with no body, and maps results
        /// the same way as ModifyLinkAlarmAsync.
        /// </summary>
        public async Task<Result> DelLinkPointsAsync (int pointid) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                // The point id sits directly under link-points with no linkage id in the path. For
                // pointid 8 the path is api/link/v1/linkages/link-points/8.
                var response = await m_nomalClient.DeleteAsync (string.Format ("api/link/v1/linkages/link-points/{0}", pointid));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    // A delete reply is read with the same modify-result parser, so it is expected
                    // to have the same Result shape as a modify reply.
                    return m_descriablize.DescriablizeModifyResultFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new Result () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new Result {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Deletes a whole linkage by its string id. For "12" the path is api/link/v1/linkages/12.
        /// A null id concatenates as an empty string, which leaves the path ending in the slash.
        /// </summary>
        public async Task<Result> DelLinkageAsync (string id) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                // The id is appended as given; nothing here checks or escapes it.
                var response = await m_nomalClient.DeleteAsync ("api/link/v1/linkages/" + id);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeModifyResultFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new Result () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new Result {
                    Status = -10, Msg = "网络异常",
                };
            }

        }

        /// <summary>
        /// Fetches one page of triggers. For pageIndex 1, pageSize 20 and key "a", the request is
        /// api/v1/triggers/page?pageIndex=1&amp;pageSize=20&amp;key=a. A null key formats as empty,
        /// giving key=. Unlike the linkage calls above, this one maps 400 separately and gives the
        /// 401 result a message.
        /// </summary>
        public async Task<PageResult<IotTrigger>> GetTriggerAsync (int pageIndex, int pageSize, string key) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/v1/triggers/page?pageIndex={0}&pageSize={1}&key={2}", pageIndex, pageSize, key));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    // The page body goes to a page-specific parser that produces
                    // PageResult<IotTrigger>.
                    return m_descriablize.DescriablizePageTriggersFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    // This 401 result carries a user-facing message, while several sibling methods
                    // leave Msg empty for the same status.
                    return new PageResult<IotTrigger> () {
                        Status = -2, Msg = "登录超时，请重新登录",
                    };
                } else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest) {
                    // Status 1 marks invalid parameters and is distinct from -2 (login) and -10
                    // (network or anything else).
                    return new PageResult<IotTrigger> () {
                        Status = 1, Msg = "参数无效",
                    };
                }
            } catch {
            }
            {
                return new PageResult<IotTrigger> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Fetches one trigger by string id with GET api/v1/triggers/{id}. It parses the reply into
        /// an EntityResult wrapping an IotTriggerInputEntity, and maps statuses the same way as
        /// GetTriggerAsync.
        /// </summary>
        public async Task<EntityResult<IotTriggerInputEntity>> GetTriggerInfoAsync (string id) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                // The id is concatenated into the path as given; an id of "t1" gives
                // api/v1/triggers/t1.
                var response = await m_nomalClient.GetAsync ("api/v1/triggers/" + id);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeTriggerInputEntityFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new EntityResult<IotTriggerInputEntity> () {
                        Status = -2, Msg = "登录超时，请重新登录",
                    };
                } else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest) {
                    return new EntityResult<IotTriggerInputEntity> () {
                        Status = 1, Msg = "参数无效",
                    };
                }
            } catch {
            }
            {
                return new EntityResult<IotTriggerInputEntity> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Creates a trigger. The input is serialized to JSON through m_descriablize and POSTed to
        /// api/v1/triggers, and a 200 reply is parsed into a ResultString. It maps 401 and 400 like
        /// the other trigger calls.
        /// </summary>
        public async Task<ResultString> AddTriggerAsync (TriggerInput input) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);
                // The body text comes entirely from the serializer, so its JSON field names are
                // set there, not here.
                var content = new StringContent (m_descriablize.SerializeObjectPostTriggerInputObject (input));
                // StringContent built from a plain string defaults to text/plain. Replacing the
                // Content-Type header marks the body as JSON for the server.
                content.Headers.ContentType = new MediaTypeHeaderValue ("application/json");
                var response = await m_nomalClient.PostAsync ("api/v1/triggers", content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    // This reply uses the ResultString deserializer rather than the plain Result
                    // one used by the modify and delete calls.
                    return m_descriablize.DeserializeResultStringFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ResultString () {
                        Status = -2, Msg = "登录超时，请重新登录",
                    };
                } else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest) {
                    return new ResultString () {
                        Status = 1, Msg = "参数无效",
                    };
                }
            } catch {
            }
            {
                return new ResultString {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Turns a trigger on or off. The flag is wrapped in an EnableInput and PUT as JSON to
        /// api/v1/triggers/{id}/enable. A 400 gets no branch of its own here and ends as -10.
        /// </summary>
        public async Task<Result> ModifyTriggerEnabledAsync (string id, bool enabled) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);
                // This sends a JSON object, unlike ModifyLinkIsEnableAsync further down, which
                // sends the same kind of flag as a form field.
                var content = new StringContent (m_descriablize.SerializeObjectPostEnableInputObject (new EnableInput () {
                    Enabled = enabled,
                }));
                content.Headers.ContentType = new MediaTypeHeaderValue ("application/json");
                var response = await m_nomalClient.PutAsync ("api/v1/triggers/" + id + "/enable", content);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeModifyResultFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new Result () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new Result {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Deletes a trigger with DELETE api/v1/triggers/{id}. It maps 401 to -2 and 400 to 1, each
        /// with a message; all other outcomes give -10.
        /// </summary>
        public async Task<Result> DelTriggerAsync (string id) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.DeleteAsync ("api/v1/triggers/" + id);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeModifyResultFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new Result () {
                        Status = -2, Msg = "登录超时，请重新登录",
                    };
                } else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest) {
                    return new Result () {
                        Status = 1, Msg = "参数无效",
                    };
                }
            } catch {
            }
            {
                return new Result {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Lists the device protocols from api/v1/protocols. It takes no parameters and needs only
        /// the token. A 401 gives -2 with an empty message.
        /// </summary>
        public async Task<ArrayResult<Protocol>> GetIotDeviceProtocolsAsync () {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync ("api/v1/protocols");
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeIotProtocolFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<Protocol> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<Protocol> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Lists the data templates for a device type under one protocol. For typeId 3 and protocol
        /// "abc" the request is api/v1/device-types/3/templets?protocol=abc.
        /// </summary>
        public async Task<ArrayResult<DataTempletBrif>> GetIotDeviceTypeTempletsAsync (int typeId, string protocol) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                // The protocol string goes into the query as given; a null protocol formats as
                // empty.
                var response = await m_nomalClient.GetAsync (string.Format ("api/v1/device-types/{0}/templets?protocol={1}", typeId, protocol));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeIotDataTempateBrifFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DataTempletBrif> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            // This fallback has no surrounding block but behaves like the others: it covers both
            // swallowed exceptions and unhandled status codes.
            return new ArrayResult<DataTempletBrif> () {
                Status = -10,
                Msg = "网络异常",
            };
        }

        /// <summary>
        /// Despite its name, this returns the device types listed for one water-fertilizer device.
        /// For deviceId 7 the request is api/mqtt/v1/water-fertilizers/7/device-types.
        /// </summary>
        public async Task<ArrayResult<DeviceType>> GetWaterFertilizerAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/device-types", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerDeviceTypeFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DeviceType> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            return new ArrayResult<DeviceType> () {
                Status = -10,
                Msg = "网络异常",
            };
        }

        /// <summary>
        /// Lists the devices, with their points, under one device type of a water-fertilizer
        /// device. For deviceId 7 and typeId 2 the request is
        /// api/mqtt/v1/water-fertilizers/7/device-types/2/devices.
        /// </summary>
        public async Task<ArrayResult<DeviceWithPoints>> GetWaterFertilizerDevicePointsAsync (int deviceId, int typeId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/device-types/{1}/devices", deviceId, typeId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerDevicePointsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DeviceWithPoints> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            return new ArrayResult<DeviceWithPoints> () {
                Status = -10,
                Msg = "网络异常",
            };
        }

        /// <summary>
        /// Pages through the devices behind one gateway of a water-fertilizer device. The mac is a
        /// path segment. For deviceId 7, mac "m", page 1 of 10 and the default empty key, the
        /// request ends in gateways/m/devices?pageIndex=1&amp;pageSize=10&amp;key=.
        /// </summary>
        public async Task<PageResult<IotDeviceIdentity>> GetWaterFertilizerGatewayDevicesAsync (int deviceId, string mac, int pageIndex, int pageSize, string key = "") {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                // Five values are formatted into one path: the device id and mac go in the path,
                // and the paging values and key go in the query string.
                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/gateways/{1}/devices?pageIndex={2}&pageSize={3}&key={4}", deviceId, mac, pageIndex, pageSize, key));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerGatewayDeviceBrifFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new PageResult<IotDeviceIdentity> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new PageResult<IotDeviceIdentity> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Lists valve points. Unlike its neighbours, this path is under api/mqtt/v1/valves, not
        /// water-fertilizers, so deviceId 7 gives api/mqtt/v1/valves/7/valve-points.
        /// </summary>
        public async Task<ArrayResult<DRANOROValvePoint>> GetWaterFertilizerDeviceValvePointsAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/valves/{0}/valve-points", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeDeviceValvePointsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DRANOROValvePoint> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<DRANOROValvePoint> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Lists the formulas stored for a water-fertilizer device, with the usual 200 / 401 /
        /// otherwise -10 mapping.
        /// </summary>
        public async Task<ArrayResult<Formula>> GetWaterFertilizerFormulasAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/formulas", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerFormulaFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<Formula> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            // This fallback has no surrounding block, unlike most of its neighbours, but it has
            // the same effect.
            return new ArrayResult<Formula> () {
                Status = -10, Msg = "网络异常",
            };
        }

        /// <summary>
        /// Lists the control identities of a water-fertilizer device. Three other methods below
        /// reuse the parser named here.
        /// </summary>
        public async Task<ArrayResult<PointIdentity>> GetWaterFertilizerControlPointsAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/control-identities", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerControlPointsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<PointIdentity> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<PointIdentity> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Lists water-fertilizer devices filtered by group path and keyword. The query is built by
        /// concatenation: grouppath "g1" with the default keyword gives
        /// api/mqtt/v1/water-fertilizers?groupPath=g1&amp;keyword=.
        /// </summary>
        public async Task<ArrayResult<DRANORODeviceEx>> GetWaterFertilizerDevicesAsync (string grouppath, string keyword = "") {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync ("api/mqtt/v1/water-fertilizers?groupPath=" + grouppath + "&keyword=" + keyword);
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    // This is the only call here that uses the generic DeserializeObject instead
                    // of a dedicated parser; the target type is given as the type argument.
                    return m_descriablize.DeserializeObject<ArrayResult<DRANORODeviceEx>> (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DRANORODeviceEx> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<DRANORODeviceEx> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Fetches point identities rather than control identities. The reply is read with the
        /// control-points parser, so it must have the same PointIdentity array shape.
        /// </summary>
        public async Task<ArrayResult<PointIdentity>> GetWaterFertilizerControSensorlPointsAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/point-identities", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerControlPointsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<PointIdentity> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<PointIdentity> {
                    Status = -10, Msg = "网络异常",
                };
            }

        }

        /// <summary>
        /// A variant of GetWaterFertilizerControlPointsAsync that calls the contains-plc endpoint,
        /// parsed into the same PointIdentity array.
        /// </summary>
        public async Task<ArrayResult<PointIdentity>> GetWaterFertilizerControlPointsPLCAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/control-identities/contains-plc", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerControlPointsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<PointIdentity> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<PointIdentity> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Fetches sensor identities from the contains-plc endpoint. Although these are sensors,
        /// the reply is still parsed by the control-points parser into PointIdentity items.
        /// </summary>
        public async Task<ArrayResult<PointIdentity>> GetWaterFertilizerSensorPointsPLCAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/sensor-identities/contains-plc", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerControlPointsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<PointIdentity> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<PointIdentity> {
                    Status = -10, Msg = "网络异常",
                };
            }
        }

        /// <summary>
        /// Lists the rounding programs of a water-fertilizer device, with the usual status mapping.
        /// </summary>
        public async Task<ArrayResult<RoundingProgram>> GetWaterFertilizerRoundProgramsAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/rounding-programs", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerRoundProgramsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<RoundingProgram> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<RoundingProgram> {
                    Status = -10, Msg = "网络异常",
                };
            }

        }

        /// <summary>
        /// Lists the common programs of a water-fertilizer device as DRANOROCommonProgram items.
        /// </summary>
        public async Task<ArrayResult<DRANOROCommonProgram>> GetWaterFertilizerCommonProgramsAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/common-programs", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerCommonProgramsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DRANOROCommonProgram> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<DRANOROCommonProgram> {
                    Status = -10, Msg = "网络异常",
                };
            }

        }

        /// <summary>
        /// Lists the lands linked to a water-fertilizer device as DRANOROLand items.
        /// </summary>
        public async Task<ArrayResult<DRANOROLand>> GetWaterFertilizerLandsAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/lands", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerLandsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DRANOROLand> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<DRANOROLand> {
                    Status = -10, Msg = "网络异常",
                };
            }

        }

        /// <summary>
        /// Lists the water-fertilizer device's own triggers from the device-scoped path. These are
        /// a different type (DRANOROTrigger) from the paged IotTrigger list above.
        /// </summary>
        public async Task<ArrayResult<DRANOROTrigger>> GetWaterFertilizerTriggersAsync (int deviceId) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/triggers", deviceId));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerTriggersFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DRANOROTrigger> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<DRANOROTrigger> {
                    Status = -10, Msg = "网络异常",
                };
            }

        }

        /// <summary>
        /// Fetches a device's logs between two dates. The caller chooses the date strings' format;
        /// this method neither parses nor checks them. For deviceId 7 with "s" and "e" the query is
        /// logs?startDate=s&amp;endDate=e.
        /// </summary>
        public async Task<ArrayResult<DRANOROLog>> GetWaterFertilizerLogsAsync (int deviceId, string startDate, string endDate) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/logs?startDate={1}&endDate={2}", deviceId, startDate, endDate));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerLogsFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DRANOROLog> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<DRANOROLog> {
                    Status = -10, Msg = "网络异常",
                };
            }

        }

        /// <summary>
        /// Fetches valve statistics for the same kind of date range, passed through in the same way
        /// as in GetWaterFertilizerLogsAsync.
        /// </summary>
        public async Task<ArrayResult<DRANOROValveStatistic>> GetWaterFertilizerStatisticValveAsync (int deviceId, string startDate, string endDate) {
            try {
                m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue ("Bearer", m_token);

                // The date strings go into the query as given, so any characters in them reach the
                // URL unchanged.
                var response = await m_nomalClient.GetAsync (string.Format ("api/mqtt/v1/water-fertilizers/{0}/valve-statistics?startDate={1}&endDate={2}", deviceId, startDate, endDate));
                if (response.StatusCode == System.Net.HttpStatusCode.OK) {
                    var strJson = await response.Content.ReadAsStringAsync ();
                    return m_descriablize.DescriablizeWaterFertilizerDRANOROValveStatisticFromJson (strJson);
                } else if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized) {
                    return new ArrayResult<DRANOROValveStatistic> () {
                        Status = -2, Msg = "",
                    };
                }
            } catch {
            }
            {
                return new ArrayResult<DRANOROValveStatistic> {
                    Status = -10, Msg = "网络异常",
                };
            }

        }


        #region 联动
        /// <summary>
        /// 联动详情(含联动测点)
        /// </summary>
        public async Task<EntityResult<IotLink>> GetLinkByIdAsync (string id) {
            // Unlike the methods above, this one does not set the token or check statuses itself.
            // It delegates to EntityResultAsync with GET, a null body and the linkage deserializer
            // passed as a method group.
            return await EntityResultAsync (m_nomalClient, HttpMethod.Get, "api/link/v1/linkages/" + id, null, m_descriablize.DescriablizeLinkByIdFromJson);
        }

        /// <summary>
        /// 联动分页
        /// </summary>
        public async Task<PageResult<LinkageBrif>> GetLinkPageAsync (int pageIndex, int pageSize) {
            // Paging goes through GetPageResultAsync. Only pageIndex and pageSize reach the query;
            // this call sends no key.
            return await GetPageResultAsync (m_nomalClient, string.Format ("api/link/v1/linkages/page?pageIndex={0}&pageSize={1}", pageIndex, pageSize), m_descriablize.DescriablizeArrayLinkageBrifFromJson);
        }

        /// <summary>
        /// 启用/停用联动
        /// </summary>
        public async Task<Result> ModifyLinkIsEnableAsync (string id, bool isEnabled) {
            // bool.ToString produces "True" or "False", so the isEnabled form field carries
            // capitalised text.
            var contentData = new MultipartFormDataContent () {
                {new StringContent(isEnabled.ToString()),"isEnabled"}
            };
            // Sending and result mapping happen in SendResultAsync. This method only chooses the
            // verb, the path and the form body.
            return await SendResultAsync (HttpMethod.Put, string.Format ("api/link/v1/linkages/{0}/enabled", id), contentData);
        }

        /// <summary>
        /// 修改联动参数A
        /// </summary>
        public async Task<Result> ModifyLinkParam1Async (string id, float param1) {
            // Formatting with the invariant culture keeps the decimal point. 1.5f becomes "1.5"
            // even on a device whose culture would write "1,5".
            var contentData = new MultipartFormDataContent () {
                {new StringContent(param1.ToString(System.Globalization.CultureInfo.InvariantCulture)),"param1"}
            };
            return await SendResultAsync (HttpMethod.Put, string.Format ("api/link/v1/linkages/{0}/param1", id), contentData);
        }

        /// <summary>
        /// 修改联动参数B
        /// </summary>
        public async Task<Result> ModifyLinkParam2Async (string id, float param2) {
            // Param2 uses the same invariant formatting as param1, so both fields reach the server
            // in one number format.
            var contentData = new MultipartFormDataContent () {
                {new StringContent(param2.ToString(System.Globalization.CultureInfo.InvariantCulture)),"param2"}
            };
            return await SendResultAsync (HttpMethod.Put, string.Format ("api/link/v1/linkages/{0}/param2", id), contentData);
        }

        /// <summary>
        /// 添加联动：触发点、条件(参数A/B)、报警方式与联动测点
        /// </summary>
        public async Task<Result> PostLinkageAsync (string name, string deviceName, string pointName, long pointId, int condition, string param1, string param2, int alarmMode, System.Collections.Generic.List<LinkPoint> points) {
            // The TryParse results are ignored. On failure, the out value is 0, so "12.5" gives
            // 12.5f, while "" or "abc" silently gives 0 for that parameter.
            float.TryParse (param1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float a);
            float.TryParse (param2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float b);
            // New linkages are always created enabled. points.ToArray runs before any request, so
            // a null list throws here, and since there is no catch in this method, the returned
            // task faults.
            var link = new IotLink () {
                Name = name, DeviceName = deviceName, PointName = pointName, PointId = pointId, Condition = condition,
                Param1 = a, Param2 = b, AlarmMode = alarmMode, IsEnabled = true, linkPoints = points.ToArray (),
            };
            // The linkage is serialized through m_descriablize and wrapped by JsonContent before
            // SendResultAsync posts it to api/link/v1/linkages.
            return await SendResultAsync (HttpMethod.Post, "api/link/v1/linkages", JsonContent (m_descriablize.SerializeObjectPostLinkagesObject (link)));
        }

        /// <summary>
        /// 添加联动测点
        /// </summary>
        public async Task<Result> PostLinkPointsAsync (string id, LinkPoint[] points) {
            // Adds points to an existing linkage. The array is serialized as the body of a POST to
            // api/link/v1/linkages/{id}/link-points.
            return await SendResultAsync (HttpMethod.Post, string.Format ("api/link/v1/linkages/{0}/link-points", id), JsonContent (m_descriablize.SerializeObjectPostLinkPointsObject (points)));
        }
        #endregion
    }
}
