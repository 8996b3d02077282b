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
    public static partial class Program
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
            MapUserMore(app);
            MapAlarms(app);
            MapHome(app);
            MapDevices(app);
            MapPoints(app);
            MapLands(app);
            MapMedia(app);
            MapLeds(app);
            MapRounds(app);
            MapPatrol(app);
            MapPrograms(app);
            MapWaterFertilizers(app);
            MapExperts(app);
            MapFarmMisc(app);
            MapSim(app);
            return app;
        }

        #region token
        // 除登录与模拟上报外，每个请求都要带登录得到的 Bearer 令牌（hub 也可用 access_token 查询参数）
        private static async Task CheckToken(HttpContext context, Func<Task> next)
        {
            var path = context.Request.Path;
            // 第三方风格的接口（萤石开放平台、高德逆地理编码、虫情图片、重庆虫情平台、物联网卡）和安装包下载不要令牌
            if (path.StartsWithSegments("/connect/token") || path.StartsWithSegments("/sim") || path.StartsWithSegments("/api/lapp") || path.StartsWithSegments("/files")
                || path.StartsWithSegments("/v3") || path.StartsWithSegments("/pest") || path.StartsWithSegments("/open") || path.StartsWithSegments("/ota") || path.StartsWithSegments("/facade"))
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

        /// <summary>JSON 数组请求体（如 [1,2]、[{...}]），不是数组时为 null。</summary>
        private static async Task<JsonArray> ReadArray(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            try
            {
                return JsonNode.Parse(text) as JsonArray;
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

        /// <summary>PageResult：第 pageIndex 页（从 1 起），pageSize ≤ 0 时一页全给。</summary>
        private static IResult Page(IEnumerable<JsonNode> rows, int pageIndex, int pageSize)
        {
            var all = rows.ToList();
            if (pageIndex < 1)
                pageIndex = 1;
            int size = pageSize > 0 ? pageSize : Math.Max(all.Count, 1);
            var page = all.Skip((pageIndex - 1) * size).Take(size).Select(r => r?.DeepClone());
            return Json(new JsonObject
            {
                ["status"] = 0,
                ["msg"] = "",
                ["pageCount"] = (all.Count + size - 1) / size,
                ["recordCount"] = all.Count,
                ["result"] = new JsonArray(page.ToArray())
            });
        }

        private static JsonArray Array(IEnumerable<JsonNode> rows) => new JsonArray(rows.Select(r => r?.DeepClone()).ToArray());

        private static IEnumerable<JsonObject> Rows(JsonArray table) => table.OfType<JsonObject>();

        /// <summary>只取模型里有的字段；没有值的不给（应用把 null 读进数值属性会出错）。</summary>
        private static JsonObject Pick(JsonObject row, params string[] names)
        {
            var result = new JsonObject();
            foreach (var name in names)
            {
                var value = row?[name];
                if (value != null)
                    result[name] = value.DeepClone();
            }
            return result;
        }

        // 表单（multipart / urlencoded）或 JSON 请求体，统一成 JsonObject；表单值都是字符串
        private static async Task<JsonObject> ReadInput(HttpRequest request)
        {
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                var body = new JsonObject();
                foreach (var pair in form)
                    body[pair.Key] = pair.Value.ToString();
                return body;
            }
            return await ReadBody(request);
        }

        private static string Str(JsonNode node) => node is JsonValue v && v.TryGetValue(out string s) ? s : node?.ToString();

        private static string Str(JsonObject body, string name) => Str(Field(body, name));

        private static double? Dbl(JsonNode node)
        {
            var text = Str(node);
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : null;
        }

        private static double? Dbl(JsonObject body, string name) => Dbl(Field(body, name));

        private static int? Int(JsonObject body, string name)
        {
            var d = Dbl(body, name);
            return d.HasValue ? (int)d.Value : null;
        }

        private static bool? Bool(JsonObject body, string name)
        {
            var node = Field(body, name);
            if (node is JsonValue v && v.TryGetValue(out bool b))
                return b;
            var text = Str(node);
            if (bool.TryParse(text, out b))
                return b;
            return text == "1" ? true : text == "0" ? false : null;
        }

        /// <summary>分组路径形如 "1,2,"：空路径为全部，否则取该分组及其下级；页面也会写成筛选表达式（grouppath like'1,2,%'）。</summary>
        private static bool InGroup(JsonObject row, string groupPath)
        {
            if (string.IsNullOrWhiteSpace(groupPath))
                return true;
            if (System.Text.RegularExpressions.Regex.IsMatch(groupPath, @"\blike\b|[=<>]", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                return Where(groupPath)(row);
            var path = Str(row["groupPath"]) ?? "";
            return path.StartsWith(groupPath.Trim(), StringComparison.Ordinal);
        }

        private static DateTime? ParseTime(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            string[] formats = { FarmState.TimeFormat, "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd" };
            if (DateTime.TryParseExact(text.Trim(), formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var t))
                return t;
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : null;
        }

        /// <summary>时间是否在 [start, end] 内；只给日期的 end 包含当天整天，空的一端不限。</summary>
        private static bool InRange(string time, string start, string end)
        {
            var t = ParseTime(time);
            if (t == null)
                return string.IsNullOrWhiteSpace(start) && string.IsNullOrWhiteSpace(end);
            var s = ParseTime(start);
            var e = ParseTime(end);
            if (e.HasValue && end.Trim().Length <= 10)
                e = e.Value.AddDays(1).AddTicks(-1);
            return (!s.HasValue || t >= s) && (!e.HasValue || t <= e);
        }

        private static bool Contains(JsonObject row, string keyword, params string[] names)
        {
            if (string.IsNullOrWhiteSpace(keyword))
                return true;
            return names.Any(n => (Str(row[n]) ?? "").Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 页面写的筛选表达式：以 &amp;&amp; 或 and 连接的 "字段 运算 值"，运算为 = == != &gt; &lt; &gt;= &lt;= like（% 通配）。
        /// 字段 "A.B" 交给 resolve（关联对象的字段），否则取行的同名字段（不分大小写）；"1=1" 恒真。
        /// </summary>
        private static Func<JsonObject, bool> Where(string expr, Func<JsonObject, string, JsonNode> resolve = null)
        {
            if (string.IsNullOrWhiteSpace(expr))
                return _ => true;
            var clauses = new List<Func<JsonObject, bool>>();
            foreach (var part in System.Text.RegularExpressions.Regex.Split(expr, @"&&|\band\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
            {
                var m = System.Text.RegularExpressions.Regex.Match(part, @"^\s*([\w.]+)\s*(!=|==|>=|<=|=|>|<|\blike\b)\s*'?(.*?)'?\s*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (!m.Success)
                    continue;
                string name = m.Groups[1].Value, op = m.Groups[2].Value.ToLowerInvariant(), value = m.Groups[3].Value;
                clauses.Add(row =>
                {
                    string left;
                    if (double.TryParse(name, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                        left = name;
                    else if (name.Contains('.') && resolve != null)
                        left = Str(resolve(row, name));
                    else
                        left = Str(Field(row, name.Substring(name.LastIndexOf('.') + 1)));
                    return Compare(left, op, value);
                });
            }
            return row => clauses.All(c => c(row));
        }

        private static bool Compare(string left, string op, string value)
        {
            if (op == "like")
            {
                var pattern = "^" + System.Text.RegularExpressions.Regex.Escape(value).Replace("%", ".*") + "$";
                return left != null && System.Text.RegularExpressions.Regex.IsMatch(left, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            int cmp;
            if (double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out var a)
                && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var b))
                cmp = a.CompareTo(b);
            else
                cmp = string.Compare(left ?? "", value, StringComparison.OrdinalIgnoreCase);
            return op switch
            {
                "!=" => cmp != 0,
                ">" => cmp > 0,
                "<" => cmp < 0,
                ">=" => cmp >= 0,
                "<=" => cmp <= 0,
                _ => cmp == 0
            };
        }

        /// <summary>对行做修改（lock 内）：找不到时回 Fail(missing)，change 返回拒绝的原因或 null。</summary>
        private static IResult Change(FarmState state, JsonArray table, string id, string missing, Func<JsonObject, string> change)
        {
            lock (state.Lock)
            {
                var row = state.Find(table, id);
                if (row == null)
                    return Fail(missing);
                var refused = change(row);
                return refused == null ? Ok() : Fail(refused);
            }
        }

        private static IResult Remove(FarmState state, JsonArray table, string id, string missing)
        {
            lock (state.Lock)
            {
                var row = state.Find(table, id);
                if (row == null)
                    return Fail(missing);
                table.Remove(row);
                return Ok();
            }
        }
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

        // 用户资料、密码、联系人与用户管理的分组
        private static void MapUserMore(WebApplication app)
        {
            app.MapGet("/api/v1/users/{id}", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var user = state.Find(state.Users, id);
                    if (user == null)
                        return Fail("用户不存在");
                    var copy = (JsonObject)user.DeepClone();
                    copy.Remove("password");
                    return Ok(copy);
                }
            });

            app.MapPut("/api/v1/user", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var user = CurrentUser(context);
                    foreach (var name in new[] { "nickName", "realName", "phone", "email", "wechat", "sign", "headPath" })
                    {
                        var value = Str(body, name);
                        if (value != null)
                            user[name] = value;
                    }
                    return Ok();
                }
            });

            app.MapPut("/api/v1/user/password", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var user = CurrentUser(context);
                    if (Str(body, "SrcPassword") != (string)user["password"])
                        return Fail("原密码错误");
                    var password = Str(body, "DstPassword");
                    if (string.IsNullOrWhiteSpace(password) || password.Length < 6)
                        return Fail("新密码至少6位");
                    user["password"] = password;
                    return Ok();
                }
            });

            app.MapGet("/api/v1/liaisons", (FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("liaisons"))));
            });

            // 用户管理的分组（树，根为用户所在分组）
            app.MapGet("/api/v1/user/device-groups", (HttpContext context, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var root = state.Find(state.Groups, CurrentUser(context)["groupId"]?.ToString() ?? "");
                    return Ok(root == null ? new JsonArray() : new JsonArray(GroupTree(state, root)));
                }
            });
        }

        private static void MapAlarms(WebApplication app)
        {
            // 历史报警：按日期、等级、类别（-1 为全部）、关键字筛选，新的在前
            app.MapGet("/api/v1/alarms/page", (int? pageIndex, int? pageSize, string startDate, string endDate, int? level, int? category, string keyword, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Alarms)
                        .Where(a => InRange((string)a["alarmTime"], startDate, endDate))
                        .Where(a => level is null or < 0 || (int)a["level"] == level)
                        .Where(a => category is null or < 0 || (int)a["category"] == category)
                        .Where(a => Contains(a, keyword, "name", "content", "source"))
                        .OrderByDescending(a => (string)a["alarmTime"], StringComparer.Ordinal);
                    return Page(rows, pageIndex ?? 1, pageSize ?? 10);
                }
            });

            app.MapGet("/api/v1/alarms/real-time", (FarmState state) => Ok(state.RealTimeAlarms()));

            app.MapGet("/api/v1/alarms/{id}", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var alarm = state.Find(state.Alarms, id);
                    return alarm == null ? Fail("报警不存在") : Ok(alarm.DeepClone());
                }
            });

            // 确认：未处理(0) → 已确认(1)（状态同 App 的 AlarmState：0 产生 1 响应 2 忽略 3 处理 4 评价）
            MapAlarmChange(app, "ack", (alarm, body, user) =>
            {
                if ((int)alarm["status"] != 0)
                    return "报警已确认";
                alarm["status"] = 1;
                alarm["acker"] = (string)user["account"];
                alarm["ackTime"] = Now();
                return null;
            });

            // 忽略(误报警)：未处理(0) → 已忽略(2)
            MapAlarmChange(app, "ignore", (alarm, body, user) =>
            {
                if ((int)alarm["status"] != 0)
                    return "报警已处理";
                alarm["status"] = 2;
                alarm["handler"] = (string)user["account"];
                alarm["handleContent"] = "误报警，忽略";
                alarm["handleTime"] = Now();
                return null;
            });

            // 提交处理结果：→ 已处理(3)
            MapAlarmChange(app, "handle", (alarm, body, user) =>
            {
                if ((int)alarm["status"] >= 2)
                    return "报警已处理";
                var content = (string)Field(body, "Content");
                if (string.IsNullOrWhiteSpace(content))
                    return "请输入报警处理信息";
                var level = Field(body, "Level");
                if (level != null && (int)level >= 1 && (int)level <= 5)
                    alarm["level"] = (int)level;
                alarm["status"] = 3;
                alarm["handler"] = (string)user["account"];
                alarm["handleContent"] = content;
                alarm["handleImage"] = (string)Field(body, "Image") ?? "";
                alarm["handleTime"] = Now();
                return null;
            });

            // 评价：已处理(3) → 已评价(4)
            MapAlarmChange(app, "grade", (alarm, body, user) =>
            {
                if ((int)alarm["status"] != 3)
                    return "报警尚未处理";
                var score = Field(body, "Score");
                if (score == null || (int)score < 1 || (int)score > 100)
                    return "评分无效";
                alarm["status"] = 4;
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

        // 首页：用户的应用模块与天气
        private static void MapHome(WebApplication app)
        {
            app.MapGet("/api/v1/user/modules", (HttpContext context, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var ids = (CurrentUser(context)["modules"] as JsonArray ?? new JsonArray()).Select(i => (int)i).ToList();
                    var rows = state.Modules.OfType<JsonObject>().Where(m => ids.Contains((int)m["id"])).Select(m => m.DeepClone());
                    return Ok(new JsonArray(rows.ToArray()));
                }
            });

            app.MapGet("/api/weather/v1/weather/today-weather", (FarmState state) =>
            {
                lock (state.Lock)
                {
                    var today = (JsonObject)(state.Weather["today"]?.DeepClone() ?? new JsonObject());
                    today["position"] = (string)state.Weather["position"];
                    today["tm"] = Now();
                    return Ok(today);
                }
            });

            // 七天预报从昨天开始，日期按今天推算
            app.MapGet("/api/weather/v1/weather/forecast-7days-array", (FarmState state) =>
            {
                lock (state.Lock)
                {
                    var days = state.Weather["forecast"] as JsonArray ?? new JsonArray();
                    var rows = days.OfType<JsonObject>().Select((d, i) =>
                    {
                        var day = (JsonObject)d.DeepClone();
                        day["days"] = DateTime.Today.AddDays(i - 1).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        return (JsonNode)day;
                    });
                    return Ok(new JsonArray(rows.ToArray()));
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
