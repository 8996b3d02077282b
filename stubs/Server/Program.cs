// Stand-in for the AgriIot cloud: an ASP.NET Core app on 127.0.0.1 serving the routes and the hub that the app calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace AgriIot.Server
{
    public static class Program
    {
        public const string PortSetting = "AGRIIOT_SERVER_PORT";
        private const string UserKey = "agriiot.user";

        // 中文原样输出，不转义
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static void Main(string[] args)
        {
            string url = null;
            if (!args.Any(a => a.StartsWith("--urls", StringComparison.Ordinal)))
            {
                var port = Environment.GetEnvironmentVariable(PortSetting);
                url = "http://127.0.0.1:" + (string.IsNullOrWhiteSpace(port) ? "5000" : port.Trim());
            }
            Build(args, url).Run();
        }

        /// <summary>Builds the server; url null leaves the address to --urls. The seed defaults to seed.json beside the program.</summary>
        public static WebApplication Build(string[] args, string url, string seedPath = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            if (url != null)
                builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(FarmState.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
            builder.Services.AddSignalR();

            var app = builder.Build();
            app.Use(CheckToken);
            app.MapHub<MessageHub>(MessageHub.Path);
            MapLogin(app);
            MapUser(app);
            MapAlarms(app);
            MapSim(app);
            return app;
        }

        #region token
        // 除登录与模拟上报外，每个请求都要带登录得到的 Bearer 令牌（hub 也可用 access_token 查询参数）
        private static async Task CheckToken(HttpContext context, Func<Task> next)
        {
            var path = context.Request.Path;
            if (path.StartsWithSegments("/connect/token") || path.StartsWithSegments("/sim"))
            {
                await next();
                return;
            }
            string token = null;
            var header = context.Request.Headers.Authorization.ToString();
            if (header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                token = header.Substring(7).Trim();
            else if (path.StartsWithSegments(MessageHub.Path))
                token = context.Request.Query["access_token"];
            var user = context.RequestServices.GetRequiredService<FarmState>().UserOfToken(token);
            if (user == null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            context.Items[UserKey] = user;
            await next();
        }

        private static JsonObject CurrentUser(HttpContext context) => (JsonObject)context.Items[UserKey];
        #endregion

        #region envelopes
        private static IResult Json(JsonNode node) => Results.Text(node.ToJsonString(JsonOptions), "application/json");

        private static IResult Ok(JsonNode result = null, int status = 0, string msg = "")
        {
            var envelope = new JsonObject { ["status"] = status, ["msg"] = msg };
            if (result != null)
                envelope["result"] = result;
            return Json(envelope);
        }

        private static IResult Fail(string msg) => Ok(null, 1, msg);

        private static async Task<JsonObject> ReadBody(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            try
            {
                return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // 应用用 Newtonsoft 序列化（属性名首字母大写），这里按名字不分大小写读取
        private static JsonNode Field(JsonObject body, string name)
        {
            foreach (var pair in body)
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                    return pair.Value;
            }
            return null;
        }

        private static string Now() => DateTime.Now.ToString(FarmState.TimeFormat, CultureInfo.InvariantCulture);
        #endregion

        #region routes
        // IdentityServer 风格的密码模式：表单 grant_type=password&username&password
        private static void MapLogin(WebApplication app)
        {
            app.MapPost("/connect/token", async (HttpRequest request, FarmState state) =>
            {
                if (!request.HasFormContentType)
                    return Results.Json(new Dictionary<string, string> { ["error"] = "invalid_request" }, statusCode: 400);
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "password")
                    return Results.Json(new Dictionary<string, string> { ["error"] = "unsupported_grant_type" }, statusCode: 400);
                var token = state.Login(form["username"], form["password"]);
                if (token == null)
                    return Results.Json(new Dictionary<string, string> { ["error"] = "invalid_grant" }, statusCode: 400);
                return Json(new JsonObject { ["access_token"] = token, ["expires_in"] = 86400, ["token_type"] = "Bearer" });
            });
        }

        private static void MapUser(WebApplication app)
        {
            app.MapGet("/api/v1/user", (HttpContext context, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var user = (JsonObject)CurrentUser(context).DeepClone();
                    user.Remove("password");
                    return Ok(user);
                }
            });
        }

        private static void MapAlarms(WebApplication app)
        {
            app.MapGet("/api/v1/alarms/real-time", (FarmState state) => Ok(state.RealTimeAlarms()));

            app.MapGet("/api/v1/alarms/{id}", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var alarm = state.Find(state.Alarms, id);
                    return alarm == null ? Fail("报警不存在") : Ok(alarm.DeepClone());
                }
            });

            // 确认：未处理(2) → 已确认(3)
            MapAlarmChange(app, "ack", (alarm, body, user) =>
            {
                if ((int)alarm["status"] != 2)
                    return "报警已确认";
                alarm["status"] = 3;
                alarm["acker"] = (string)user["account"];
                alarm["ackTime"] = Now();
                return null;
            });

            // 忽略(误报警)：直接记为已处理
            MapAlarmChange(app, "ignore", (alarm, body, user) =>
            {
                if ((int)alarm["status"] > 3)
                    return "报警已处理";
                alarm["status"] = 4;
                alarm["handler"] = (string)user["account"];
                alarm["handleContent"] = "误报警，忽略";
                alarm["handleTime"] = Now();
                return null;
            });

            // 提交处理结果：→ 4
            MapAlarmChange(app, "handle", (alarm, body, user) =>
            {
                if ((int)alarm["status"] > 3)
                    return "报警已处理";
                var content = (string)Field(body, "Content");
                if (string.IsNullOrWhiteSpace(content))
                    return "请输入报警处理信息";
                var level = Field(body, "Level");
                if (level != null && (int)level >= 1 && (int)level <= 5)
                    alarm["level"] = (int)level;
                alarm["status"] = 4;
                alarm["handler"] = (string)user["account"];
                alarm["handleContent"] = content;
                alarm["handleImage"] = (string)Field(body, "Image") ?? "";
                alarm["handleTime"] = Now();
                return null;
            });

            // 评价：已提交处理(4) → 5
            MapAlarmChange(app, "grade", (alarm, body, user) =>
            {
                if ((int)alarm["status"] != 4)
                    return "报警尚未处理";
                var score = Field(body, "Score");
                if (score == null || (int)score < 1 || (int)score > 100)
                    return "评分无效";
                alarm["status"] = 5;
                alarm["grader"] = (string)user["account"];
                alarm["gradeScore"] = (int)score;
                alarm["gradeContent"] = (string)Field(body, "Content") ?? "";
                alarm["gradeTime"] = Now();
                return null;
            });
        }

        /// <summary>PUT api/v1/alarms/{id}/{action}: change returns null when done, else the reason it was refused.</summary>
        private static void MapAlarmChange(WebApplication app, string action, Func<JsonObject, JsonObject, JsonObject, string> change)
        {
            app.MapPut("/api/v1/alarms/{id}/" + action, async (string id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var alarm = state.Find(state.Alarms, id);
                    if (alarm == null)
                        return Fail("报警不存在");
                    var refused = change(alarm, body, CurrentUser(context));
                    return refused == null ? Ok() : Fail(refused);
                }
            });
        }

        // 模拟现场上报：{pointId, value}；推送点位值，越限时新增未处理报警并推送 OnAlarm
        private static void MapSim(WebApplication app)
        {
            app.MapPost("/sim/report", async (HttpContext context, FarmState state, IHubContext<MessageHub> hub) =>
            {
                var body = await ReadBody(context.Request);
                var pointId = body == null ? null : Field(body, "pointId");
                var value = body == null ? null : Field(body, "value");
                if (pointId == null || value == null)
                    return Results.BadRequest();
                var report = state.Report((long)pointId, value.ToString(), DateTime.Now);
                if (report == null)
                    return Fail("点位不存在或数值无效");
                await MessageHub.Push(hub, report);
                return Ok(new JsonObject { ["point"] = report.Message, ["alarm"] = report.Alarm });
            });
        }
        #endregion
    }
}
