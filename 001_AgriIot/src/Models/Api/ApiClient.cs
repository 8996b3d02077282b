/*
 * Wraps the server's REST endpoints for devices, point values, timing programs, gateway frequency
 * points, lands and farm machines, plus a separate video cloud service, as async methods that
 * return result objects. Each method builds a request on one of two shared HttpClient instances,
 * sends it, and turns the reply into a result: an OK body goes through m_descriablize, a 401
 * becomes Status -2, a 400 becomes Status 1 where that case is handled, and any other status or
 * caught exception falls through to Status -10 with a network-error message. Calls on
 * m_nomalClient first reset its bearer Authorization header from m_token, so m_token must already
 * hold a login token. The video methods instead post form fields to m_fluorCloudUrl on
 * mthreePartClient and report through Code rather than Status. The last region hands the same work
 * to the helpers GetArrayResultAsync and EntityResultAsync.
 */
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages;
using AgriIot.Serve;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace AgriIot.Api
{
	public sealed partial class ApiClient
	{
		/// <summary>
		/// Renames device id by PUTting input, serialized as JSON, to api/v1/devices/{id}/name; for
		/// example, id 7 gives api/v1/devices/7/name. The result is the server's own result on 200,
		/// -2 on 401, 1 on 400, and -10 on any other status or on an exception.
		/// </summary>
		public async Task<Result> ModifyDeviceNameAsync(int id, IotStringInput input)
		{
			try
			{
				// The header is written to the shared client's DefaultRequestHeaders, so it stays
				// in place for every later request on m_nomalClient until the next assignment.
				// Setting it here picks up whatever m_token holds now.
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				StringContent strc = new StringContent(m_descriablize.SerializeObject(input));
				// The explicit content type replaces the StringContent default of text/plain, so
				// the server reads the body as JSON.
				strc.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var response = await m_nomalClient.PutAsync(string.Format("api/v1/devices/{0}/name", id), strc);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					// Only a 200 reply carries a body worth parsing; the server's own Status and
					// Msg come from this deserialization.
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }

			// Reached on any exception thrown above, deserialization included, and on any status
			// other than 200, 401 and 400, such as 404 or 500. Callers therefore get the same -10
			// for all of these cases.
			return new Models.Result { Status = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Sets the device's cycle by wrapping the integer in IotInt32ValueInput, so the body is
		/// the serialized object rather than a bare number. For example, cycle 30 is sent as that
		/// object with Value 30.
		/// </summary>
		public async Task<Result> ModifyDeviceCycleAsync(int id, int cycle)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				StringContent strc = new StringContent(m_descriablize.SerializeObject(new IotInt32ValueInput
				{
					Value = cycle
				}));
				strc.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var response = await m_nomalClient.PutAsync(string.Format("api/v1/devices/{0}/cycle", id), strc);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Unlike the name and cycle calls, the model is sent as multipart form data with one field
		/// named model, not as JSON.
		/// </summary>
		public async Task<Result> ModifyDeviceModelAsync(int id, string model)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				// The part name model must match what the endpoint binds. MultipartFormDataContent
				// sets its own multipart content type with a boundary, so no content type is
				// assigned here.
				MultipartFormDataContent content = new MultipartFormDataContent { { new StringContent(model), "model" } };
				var response = await m_nomalClient.PutAsync(string.Format("api/v1/devices/{0}/model", id), content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Makes no HTTP call: the write goes through m_loginPage.SetPointValue, and its integer
		/// return becomes Status. With no m_loginPage, the result stays at Status -10 with Msg
		/// unset. There is no try block, so an exception from SetPointValue reaches the caller.
		/// </summary>
		public async Task<Result> SetPointValueAsync(long id, string value)
		{
			Result result = new Result { Status = -10 };
			if (m_loginPage != null)
			{
				result.Status = await m_loginPage.SetPointValue(id, value);
			}
			return result;
		}

		/// <summary>
		/// Reads one point's current value with a GET to api/v1/points/{id}/value; the 200 body is
		/// parsed by DescriablizeDeviceNetCardFromJson into an EntityResult&lt;string&gt;. A 401
		/// yields Status -2 with an empty message, and a 400 is not singled out, so it ends at -10.
		/// </summary>
		public async Task<EntityResult<string>> GetPointsValue(long id)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				var response = await m_nomalClient.GetAsync(string.Format("api/v1/points/{0}/value", id));
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeDeviceNetCardFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new EntityResult<string> { Status = -2, Msg = "" };
				}
			}
			catch { }

			return new EntityResult<string> { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Switches a device's network flag by sending IotBoolValueInput with Value set to enabled.
		/// Only 401 is singled out, returning -2 with an empty message; a 400 falls through to -10.
		/// </summary>
		public async Task<Result> ModifyDeviceNetworkAsync(int id, bool enabled)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				StringContent strc = new StringContent(m_descriablize.SerializeObject(new IotBoolValueInput { Value = enabled }));
				strc.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var response = await m_nomalClient.PutAsync(string.Format("api/v1/devices/{0}/network", id), strc);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "" };
				}
			}
			catch { }
			return new Models.Result { Status = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Sends the device's auto task as one AutoTaskInput holding status and three float
		/// parameters, in a single PUT to api/v1/devices/{id}/auto-task. The parameters are passed
		/// through unchanged.
		/// </summary>
		public async Task<Result> PutDeviceAutoTask(int id, int status, float param1, float param2, float param3)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				StringContent strc = new StringContent(m_descriablize.SerializeObject(new AutoTaskInput
				{
					Status = status,
					Param1 = param1,
					Param2 = param2,
					Param3 = param3
				}));
				strc.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var response = await m_nomalClient.PutAsync(string.Format("api/v1/devices/{0}/auto-task", id), strc);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Deletes one device with an HTTP DELETE to api/v1/devices/{deviceId}. A 200 is parsed as
		/// a modify result, a 401 gives -2 with an empty message, and every other outcome, 400
		/// included, gives -10.
		/// </summary>
		public async Task<Result> DeleteDevicesAsync(int deviceId)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				var response = await m_nomalClient.DeleteAsync(string.Format("api/v1/devices/{0}", deviceId));
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "" };
				}

			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Starts a pan-tilt movement on a video device by posting form fields to device/ptz/start
		/// under m_fluorCloudUrl on mthreePartClient. No bearer header is set; the caller supplies
		/// accessToken, which travels as a form field. Results use Code instead of Status, with the
		/// same -2, 1 and -10 values for 401, 400 and failures.
		/// </summary>
		public async Task<VideoInit> GetVideoStartAsync(string accessToken, string deviceSerial, int channelNo, int direction, int speed)
		{
			try
			{
				// channelNo, direction and speed are sent as their decimal text from ToString,
				// because each form part is string content.
				MultipartFormDataContent content = new MultipartFormDataContent {
					{ new StringContent(accessToken), "accessToken" },
					{ new StringContent(deviceSerial), "deviceSerial" },
					{ new StringContent(channelNo.ToString()), "channelNo" },
					{ new StringContent(direction.ToString()), "direction" },
					{ new StringContent(speed.ToString()), "speed" }
				};
				// m_fluorCloudUrl is joined by plain concatenation, so the result is a correct URL
				// only if the base ends with a slash, as in a base ending in / followed by
				// device/ptz/start.
				var response = await mthreePartClient.PostAsync(m_fluorCloudUrl + "device/ptz/start", content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeVideoInitUPJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new VideoInit { Code = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new VideoInit { Code = 1, Msg = "参数无效" };
				}
			}
			catch { }
			return new VideoInit { Code = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Posts appKey and appSecret as form fields to token/get on the video service and returns
		/// the reply parsed by DescriablizeVideoTokenUPJson, using the same Code values as the
		/// other video calls.
		/// </summary>
		public async Task<VideoToken> GetVideoTokernStartAsync(string appKey, string appSecret)
		{
			try
			{
				MultipartFormDataContent content = new MultipartFormDataContent {
					{ new StringContent(appKey), "appKey" },
					{ new StringContent(appSecret), "appSecret" }
				};
				var response = await mthreePartClient.PostAsync(m_fluorCloudUrl + "token/get", content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeVideoTokenUPJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new VideoToken { Code = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new VideoToken { Code = 1, Msg = "参数无效" };
				}
			}
			catch { }

			return new VideoToken { Code = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Mirrors GetVideoStartAsync but posts to device/ptz/stop and leaves out speed. The reply
		/// is parsed with the same VideoInit deserializer.
		/// </summary>
		public async Task<VideoInit> GetVideoStopAsync(string accessToken, string deviceSerial, int channelNo, int direction)
		{
			try
			{
				MultipartFormDataContent content = new MultipartFormDataContent {
					{ new StringContent(accessToken), "accessToken" },
					{ new StringContent(deviceSerial), "deviceSerial" },
					{ new StringContent(channelNo.ToString()), "channelNo" },
					{ new StringContent(direction.ToString()), "direction" },
				};
				var response = await mthreePartClient.PostAsync(m_fluorCloudUrl + "device/ptz/stop", content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeVideoInitUPJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new VideoInit { Code = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new VideoInit { Code = 1, Msg = "参数无效" };
				}
			}
			catch { }
			return new VideoInit { Code = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// 获取定时方案(默认拉全部)
		/// pIndex 1
		/// pSize 1
		/// 使用总数拉全部 如定时方案总数=20
		/// pIndex 1
		/// psize count
		/// </summary>
		public async Task<PageResult<TimingProgramBrif>> GetAllTimingPlanPageAsync()
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				// The first request asks for a single record, only to learn the total count from
				// RecordCount.
				var response = await m_nomalClient.GetAsync("api/timing/v1/timing-programs/page?pageIndex=1&pageSize=1");
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					PageResult<TimingProgramBrif> planResult = m_descriablize.DescriablizeTimingProgramBrifsFromJson(str);

					// The second request reuses that count as pageSize so that one page holds
					// every program; for example, RecordCount 20 gives pageIndex=1&pageSize=20.
					// The Authorization header set above still applies because it lives on the
					// shared client.
					var response2 = await m_nomalClient.GetAsync(String.Format("api/timing/v1/timing-programs/page?pageIndex=1&pageSize={0}", planResult.RecordCount));
					if (response2.StatusCode == HttpStatusCode.OK)
					{
						var str2 = await response2.Content.ReadAsStringAsync();
						return m_descriablize.DescriablizeTimingProgramBrifsFromJson(str2);
					}

				}

			}
			catch { }

			// Reached when either request returns anything but 200, because neither 401 nor 400 is
			// singled out here, or when any step throws.
			return new PageResult<TimingProgramBrif> { Status = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Fetches the display view of one timing program from timing-programs/{id}/view. The id is
		/// appended by concatenation as given, and only 200 is handled, so every other status gives
		/// -10.
		/// </summary>
		public async Task<EntityResult<TimingProgramView>> GetTimingProgramViewAsync(string id)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				var response = await m_nomalClient.GetAsync("api/timing/v1/timing-programs/" + id + "/view");
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeEntityResultTimingProgramViewFromJson(str);
				}

			}
			catch { }

			return new EntityResult<TimingProgramView> { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Fetches the editable form of a program, as a TimingProgramInput, from the path without
		/// /view. This is the same type that PutTimingProgramParamsAsync and AddTimingProgramAsync
		/// serialize and send.
		/// </summary>
		public async Task<EntityResult<TimingProgramInput>> GetTimingProgramAsync(string id)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				var response = await m_nomalClient.GetAsync("api/timing/v1/timing-programs/" + id);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeEntityResultTimingProgramInputFromJson(str);
				}

			}
			catch { }

			return new EntityResult<TimingProgramInput> { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Writes four frequency points for gateway id as one IotFrePoints body to
		/// api/v1/gateways/{id}/frepoints. The 200 body is parsed as an array result of
		/// IotFrePoints rather than a plain Result, and any non-200 status gives -10.
		/// </summary>
		public async Task<ArrayResult<IotFrePoints>> ModifyFrepointsAsync(int id, int frePoint1, int frePoint2, int frePoint3, int frePoint4)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				StringContent strc = new StringContent(
					m_descriablize.SerializeObject(new IotFrePoints { frePoint1 = frePoint1, frePoint2 = frePoint2, frePoint3 = frePoint3, frePoint4 = frePoint4 }));
				strc.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				var response = await m_nomalClient.PutAsync(String.Format("api/v1/gateways/{0}/frepoints", id), strc);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeTimingModifyFrepointsGroupsFromJson(str);
				}
			}
			catch { }

			return new ArrayResult<IotFrePoints> { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Enables or disables a timing program by PUTting an EnableInput carrying Enabled to
		/// timing-programs/{pId}/enable. The body is serialized by its own dedicated method rather
		/// than the generic SerializeObject.
		/// </summary>
		public async Task<Result> PutTimingProgramEnableAsync(string pId, bool enabled)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				StringContent strc = new StringContent(
					m_descriablize.SerializeObjectPostEnableInputObject(new EnableInput { Enabled = enabled }
						));

				strc.Headers.ContentType = new MediaTypeHeaderValue("application/json");

				var response = await m_nomalClient.PutAsync("api/timing/v1/timing-programs/" + pId + "/enable", strc);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}
		/// <summary>
		/// Overwrites timing program id with the full program object via PUT. The content is built
		/// before the header is set, which works because both steps finish before the send.
		/// </summary>
		public async Task<Result> PutTimingProgramParamsAsync(string id, TimingProgramInput program)
		{
			try
			{
				StringContent strc = new StringContent(
					m_descriablize.SerializeObjectStringFromTimingProgramInputObject(program));
				strc.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				var response = await m_nomalClient.PutAsync("api/timing/v1/timing-programs/" + id, strc);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}

			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Creates a program with a POST to the collection path, using the same serializer as the
		/// update. No id is passed, and the server's reply is returned as a plain Result.
		/// </summary>
		public async Task<Result> AddTimingProgramAsync(TimingProgramInput program)
		{
			try
			{
				StringContent strc = new StringContent(
					m_descriablize.SerializeObjectStringFromTimingProgramInputObject(program));
				strc.Headers.ContentType = new MediaTypeHeaderValue("application/json");
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				var response = await m_nomalClient.PostAsync("api/timing/v1/timing-programs", strc);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}

			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Deletes one timing program. Only 200 is parsed, so 401 and 400 here also come back as
		/// -10.
		/// </summary>
		public async Task<Result> DeleteTimingProgramsAsync(string id)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);
				var response = await m_nomalClient.DeleteAsync("api/timing/v1/timing-programs/" + id);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}

			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Each land edit sends one multipart field to api/v1/lands/{landId}/&lt;property&gt;; here
		/// the field name and the path segment are both name.
		/// </summary>
		public async Task<Result> ModifyLandNameAsync(int landId, string name)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				MultipartFormDataContent content = new MultipartFormDataContent { { new StringContent(name), "name" } };
				var response = await m_nomalClient.PutAsync(String.Format("api/v1/lands/{0}/name", landId), content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// Same pattern as the name edit, with the crop text sent in a field named crop.
		/// </summary>
		public async Task<Result> ModifyLandCropAsync(int landId, string crop)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				MultipartFormDataContent content = new MultipartFormDataContent { { new StringContent(crop), "crop" } };
				var response = await m_nomalClient.PutAsync(String.Format("api/v1/lands/{0}/crop", landId), content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}

		/// <summary>
		/// area is sent as the caller's string unchanged, so any number formatting is left to the
		/// caller; for example, "12.5" reaches the server exactly as passed.
		/// </summary>
		public async Task<Result> ModifyLandAreaAsync(int landId, string area)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				MultipartFormDataContent content = new MultipartFormDataContent { { new StringContent(area), "area" } };
				var response = await m_nomalClient.PutAsync(String.Format("api/v1/lands/{0}/area", landId), content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }

			return new Models.Result { Status = -10, Msg = "网络异常" };
		}


		/// <summary>
		/// The parameter alt is posted under the field name altitude, and the path segment is
		/// altitude as well.
		/// </summary>
		public async Task<Result> ModifyLandAltitudeAsync(int landId, string alt)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				MultipartFormDataContent content = new MultipartFormDataContent { { new StringContent(alt), "altitude" } };
				var response = await m_nomalClient.PutAsync(String.Format("api/v1/lands/{0}/altitude", landId), content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }
			return new Models.Result { Status = -10, Msg = "网络异常" };
		}


		/// <summary>
		/// The form field is soilType while the path segment is soil-type. The two spellings
		/// differ, and each must match what the server expects.
		/// </summary>
		public async Task<Result> ModifyLandSoilTypeAsync(int landId, string soil)
		{
			try
			{
				m_nomalClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

				MultipartFormDataContent content = new MultipartFormDataContent { { new StringContent(soil), "soilType" } };
				var response = await m_nomalClient.PutAsync(String.Format("api/v1/lands/{0}/soil-type", landId), content);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					var str = await response.Content.ReadAsStringAsync();
					return m_descriablize.DescriablizeModifyResultFromJson(str);
				}
				else if (response.StatusCode == HttpStatusCode.Unauthorized)
				{
					return new Models.Result { Status = -2, Msg = "登录超时，请重新登录" };
				}
				else if (response.StatusCode == HttpStatusCode.BadRequest)
				{
					return new Models.Result { Status = 1, Msg = "参数无效" };
				}
			}
			catch { }


			return new Models.Result { Status = -10, Msg = "网络异常" };
		}


		#region 土地流转与农机
		/// <summary>
		/// 土地流转地块(where 为筛选条件，如 1=1)
		/// </summary>
		public async Task<ArrayResult<IotLandConver>> GetLandConversAsync(string where)
		{
			// The where text enters the query string after passing through Esc. The helper
			// receives the client, the relative path and a generic DeserializeObject for
			// ArrayResult<IotLandConver> as its parser.
			return await GetArrayResultAsync(m_nomalClient, $"api/v1/land-convers?where={Esc(where)}", m_descriablize.DeserializeObject<ArrayResult<IotLandConver>>);
		}

		/// <summary>
		/// 地图上的农机(位置与作业状态)
		/// </summary>
		public async Task<ArrayResult<IotMechine>> GetMechineMapDataAsync()
		{
			// Passes a fixed path and a machine-array parser to GetArrayResultAsync, so status
			// handling for this call lives in that helper.
			return await GetArrayResultAsync(m_nomalClient, "api/v1/machines/map-machines", m_descriablize.DescriablizeArrayMechinesFromJson);
		}

		/// <summary>
		/// 农机详情
		/// </summary>
		public async Task<EntityResult<IotMechineInfo>> GetMechineDetailDataAsync(int id)
		{
			// Calls EntityResultAsync with GET, the machine id in the path and null for the body,
			// since this GET sends no content.
			return await EntityResultAsync(m_nomalClient, HttpMethod.Get, $"api/v1/machines/{id}", null, m_descriablize.DescriablizeEntryMechineInfoFromJson);
		}

		/// <summary>
		/// 农机历史轨迹(时间 yyyy-MM-dd HH:mm:ss)
		/// </summary>
		public async Task<ArrayResult<IotHistoryInput>> GetMachineHistoryPatrolDataAsync(string plateNumber, string startTime, string endTime)
		{
			// The plate number and both times each pass through Esc before entering the path or
			// query. The times take the yyyy-MM-dd HH:mm:ss form named in the summary, which
			// contains a space and colons.
			return await GetArrayResultAsync(m_nomalClient, $"api/v1/machines/{Esc(plateNumber)}/history?startTime={Esc(startTime)}&endTime={Esc(endTime)}", m_descriablize.DescriablizeArrayMachineHistoryPatrolFromJson);
		}
		#endregion
	}
}
