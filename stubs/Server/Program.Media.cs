// Stand-in for the AgriIot cloud: cameras and the video cloud (EZVIZ-style /api/lapp), monitor stations, pest lamp images,
// reverse geocoding (AMap v3 shape), uploaded images and recent messages.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AgriIot.Server
{
    public static partial class Program
    {
        // 上传的图片（只在内存里）
        private static readonly ConcurrentDictionary<string, (byte[] Bytes, string Type)> s_images = new ConcurrentDictionary<string, (byte[], string)>();
        // 萤石开放平台令牌 → 过期时间
        private static readonly ConcurrentDictionary<string, DateTime> s_videoTokens = new ConcurrentDictionary<string, DateTime>();

        private static JsonObject IotVideo(JsonObject c) => Pick(c, "id", "name", "comCode", "deviceType", "protocol", "url", "appKey", "appSecret", "serial", "channel", "lastDate", "devImage");

        private static void MapMedia(WebApplication app)
        {
            #region 摄像头
            app.MapGet("/api/v1/cameras", (string keyword, FarmState state) =>
            {
                lock (state.Lock)
                    return Page(Rows(state.Table("cameras")).Where(c => Contains(c, keyword, "name", "comCode", "serial")).Select(IotVideo), 1, 0);
            });

            app.MapGet("/api/v1/cameras/map-cameras", (string groupPath, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("cameras")).Where(c => InGroup(c, groupPath))
                        .Select(c => Pick(c, "id", "name", "comCode", "lng", "lat", "deviceType", "protocol", "url", "appKey", "appSecret", "serial", "channel"));
                    return Ok(Array(rows));
                }
            });

            app.MapGet("/api/v1/cameras/{id:int}", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var c = state.Find(state.Table("cameras"), id.ToString(CultureInfo.InvariantCulture));
                    return c == null ? Fail("摄像头不存在") : Ok(IotVideo(c));
                }
            });

            // 添加摄像头：ResultType 的 Result 为新 id
            app.MapPost("/api/v1/cameras", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var name = Str(body, "deviceName");
                var serial = Str(body, "comCode");
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(serial))
                    return Fail("请输入摄像头名称和序列号");
                lock (state.Lock)
                {
                    var cameras = state.Table("cameras");
                    if (Rows(cameras).Any(c => (string)c["comCode"] == serial.Trim()))
                        return Fail("摄像头已存在");
                    int channel = int.TryParse(Str(body, "channel"), out var ch) ? ch : 1;
                    int id = (int)state.NextId();
                    cameras.Add(new JsonObject
                    {
                        ["id"] = id, ["name"] = name.Trim(), ["comCode"] = serial.Trim(), ["deviceType"] = Str(body, "deviceType") ?? "", ["protocol"] = "ezviz",
                        ["url"] = string.IsNullOrWhiteSpace(Str(body, "deviceUrl")) ? $"ezopen://open.ys7.com/{serial.Trim()}/{channel}.live" : Str(body, "deviceUrl"),
                        ["appKey"] = Str(body, "appKey") ?? "", ["appSecret"] = Str(body, "appSecret") ?? "", ["serial"] = serial.Trim(), ["channel"] = channel,
                        ["lastDate"] = Now(), ["devImage"] = "", ["groupPath"] = "", ["lng"] = 0.0, ["lat"] = 0.0
                    });
                    return Ok(JsonValue.Create(id));
                }
            });

            app.MapDelete("/api/v1/cameras/{id:int}", (int id, FarmState state) => Remove(state, state.Table("cameras"), id.ToString(CultureInfo.InvariantCulture), "摄像头不存在"));

            // 萤石开放平台：appKey/appSecret 换令牌；云台控制要有效令牌和本平台的序列号
            app.MapPost("/api/lapp/token/get", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request) ?? new JsonObject();
                // An appKey and appSecret count as known when any camera row stores that pair,
                // instead of being checked against an EZVIZ developer account.
                bool known;
                lock (state.Lock)
                    known = Rows(state.Table("cameras")).Any(c => (string)c["appKey"] == Str(body, "appKey") && (string)c["appSecret"] == Str(body, "appSecret"));
                if (!known)
                    return Json(new JsonObject { ["code"] = 10017, ["msg"] = "appKey不存在" });
                var token = "at." + Guid.NewGuid().ToString("N");
                var expire = DateTime.Now.AddDays(7);
                s_videoTokens[token] = expire;
                return Json(new JsonObject
                {
                    ["code"] = 200, ["msg"] = "操作成功!",
                    ["data"] = new JsonObject { ["accessToken"] = token, ["expireTime"] = new DateTimeOffset(expire).ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture) }
                });
            });

            foreach (var action in new[] { "start", "stop" })
            {
                app.MapPost("/api/lapp/device/ptz/" + action, async (HttpContext context, FarmState state) =>
                {
                    var body = await ReadInput(context.Request) ?? new JsonObject();
                    var token = Str(body, "accessToken") ?? "";
                    if (!s_videoTokens.TryGetValue(token, out var expire) || expire < DateTime.Now)
                        return Json(new JsonObject { ["code"] = 10002, ["msg"] = "accessToken过期或异常" });
                    // Only accessToken, deviceSerial and direction are read; the channelNo and
                    // speed that EZVIZ PTZ calls carry are ignored, and a serial stored on any
                    // camera here passes, without EZVIZ's check that the device belongs to the
                    // token's account.
                    bool known;
                    lock (state.Lock)
                        known = Rows(state.Table("cameras")).Any(c => (string)c["serial"] == Str(body, "deviceSerial"));
                    if (!known)
                        return Json(new JsonObject { ["code"] = 20002, ["msg"] = "设备不存在" });
                    int direction = Int(body, "direction") ?? -1;
                    if (direction < 0 || direction > 11)
                        return Json(new JsonObject { ["code"] = 10001, ["msg"] = "参数错误" });
                    return Json(new JsonObject { ["code"] = 200, ["msg"] = "操作成功!" });
                });
            }
            #endregion

            #region 四情监测站
            app.MapGet("/api/v1/monitor-stations", (FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("monitorStations")).Select(s => Pick(s, "id", "name"))));
            });

            app.MapGet("/api/v1/monitor-stations/{id:int}/videos", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var station = state.Find(state.Table("monitorStations"), id.ToString(CultureInfo.InvariantCulture));
                    if (station == null)
                        return Fail("监测站不存在");
                    var ids = (station["cameraIds"] as JsonArray ?? new JsonArray()).Select(n => n.ToString()).ToHashSet();
                    var rows = Rows(state.Table("cameras")).Where(c => ids.Contains(c["id"].ToString())).Select(c => Pick(c, "id", "name", "comCode", "url", "deviceType"));
                    return Ok(Array(rows));
                }
            });

            app.MapGet("/api/v1/monitor-stations/{id:int}/device-points", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var station = state.Find(state.Table("monitorStations"), id.ToString(CultureInfo.InvariantCulture));
                    if (station == null)
                        return Fail("监测站不存在");
                    var ids = (station["deviceIds"] as JsonArray ?? new JsonArray()).Select(n => n.ToString()).ToHashSet();
                    var rows = Rows(state.Devices).Where(d => ids.Contains(d["id"].ToString())).Select(d =>
                    {
                        var row = Pick(d, "id", "name", "comCode", "pComCode", "typeId", "status", "lastTime", "power", "signal");
                        row["deviceTYpe"] = (string)d["deviceType"];
                        row["points"] = Array(PointsOf(state, d).Select(IotPoint));
                        return row;
                    });
                    return Ok(Array(rows));
                }
            });
            #endregion

            #region 虫情测报灯图片（不是信封，直接给对象、数字、数组）
            app.MapGet("/pest/image/{imei}", (string imei, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var last = Rows(state.Table("pestImages")).Where(p => (string)p["imei"] == imei).OrderByDescending(p => (string)p["dataTime"], StringComparer.Ordinal).FirstOrDefault();
                    return last == null ? Results.BadRequest() : Json(last.DeepClone());
                }
            });

            app.MapGet("/pest/image/{imei}/count", (string imei, string startTime, string endTime, FarmState state) =>
            {
                lock (state.Lock)
                {
                    int count = Rows(state.Table("pestImages")).Count(p => (string)p["imei"] == imei && InRange((string)p["dataTime"], startTime, endTime));
                    return Results.Text(count.ToString(CultureInfo.InvariantCulture), "text/plain");
                }
            });

            app.MapGet("/pest/images/{imei}", (string imei, int? pageNum, int? pageSize, string startTime, string endTime, FarmState state) =>
            {
                lock (state.Lock)
                {
                    int size = pageSize is > 0 ? pageSize.Value : 20;
                    var rows = Rows(state.Table("pestImages")).Where(p => (string)p["imei"] == imei && InRange((string)p["dataTime"], startTime, endTime))
                        .OrderByDescending(p => (string)p["dataTime"], StringComparer.Ordinal).Skip(((pageNum ?? 1) - 1) * size).Take(size);
                    return Json(Array(rows));
                }
            });

            // 重庆虫情平台（CQCB1）：某时段的拍照记录，{code, msg, data:[{imei, picUrl, photoTime 毫秒}]}
            app.MapGet("/open/getTelemeterInterval", (string imei, string startAt, string endAt, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("pestImages")).Where(p => (string)p["imei"] == imei && InRange((string)p["dataTime"], startAt, endAt))
                        .OrderByDescending(p => (string)p["dataTime"], StringComparer.Ordinal).Select(p => (JsonNode)new JsonObject
                        {
                            ["imei"] = imei, ["picUrl"] = p["image"]?.DeepClone(), ["photoTime"] = new DateTimeOffset(ParseTime((string)p["dataTime"]).Value).ToUnixTimeMilliseconds()
                        });
                    return Json(new JsonObject { ["code"] = 200, ["msg"] = "success", ["data"] = new JsonArray(rows.ToArray()) });
                }
            });
            #endregion

            #region 逆地理编码（高德 v3 形状）
            // location=经度,纬度：在某地块范围内给出地块，否则给最近的设备地址
            app.MapGet("/v3/geocode/regeo", (string location, FarmState state) =>
            {
                // Unlike AMap, no key parameter is read, and the reply carries only
                // formatted_address, built from the farm's lands and devices with a fixed province
                // and city prefix instead of real geocoding.
                var parts = (location ?? "").Split(',');
                if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lng)
                    || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat))
                    return Json(new JsonObject { ["status"] = "0", ["info"] = "INVALID_PARAMS", ["infocode"] = "20000" });
                string address;
                lock (state.Lock)
                {
                    var land = Rows(state.Lands).FirstOrDefault(l => InRegion(Str(l["region"]), lng, lat));
                    if (land != null)
                        address = "河南省郑州市" + GroupName(state, land) + (string)land["name"];
                    else
                    {
                        var nearest = Rows(state.Devices).OrderBy(d => Math.Pow((double)d["lng"] - lng, 2) + Math.Pow((double)d["lat"] - lat, 2)).FirstOrDefault();
                        // 保存过的安装地址已带省市
                        address = (string)nearest?["address"] ?? "";
                        if (!address.StartsWith("河南省郑州市", StringComparison.Ordinal))
                            address = "河南省郑州市" + address;
                    }
                }
                return Json(new JsonObject
                {
                    ["status"] = "1", ["info"] = "OK", ["infocode"] = "10000",
                    ["regeocode"] = new JsonObject { ["formatted_address"] = address }
                });
            });
            #endregion

            #region 图片上传
            app.MapPost("/api/v1/files/images", async (HttpContext context) =>
            {
                if (!context.Request.HasFormContentType)
                    return Results.BadRequest();
                var form = await context.Request.ReadFormAsync();
                var file = form.Files.GetFile("file");
                if (file == null || file.Length == 0)
                    return Json(new JsonObject { ["code"] = 1, ["msg"] = "请选择图片" });
                using var stream = new MemoryStream();
                await file.CopyToAsync(stream);
                var name = Guid.NewGuid().ToString("N") + (Path.GetExtension(file.FileName) is { Length: > 0 } ext ? ext : ".jpg");
                s_images[name] = (stream.ToArray(), form["type"].ToString());
                var src = $"{context.Request.Scheme}://{context.Request.Host}/files/images/{name}";
                return Json(new JsonObject { ["code"] = 0, ["msg"] = "", ["data"] = new JsonObject { ["src"] = src, ["title"] = file.FileName } });
            });

            app.MapGet("/files/images/{name}", (string name) =>
                s_images.TryGetValue(name, out var image) ? Results.Bytes(image.Bytes, "image/jpeg") : Results.NotFound());

            // 新版安装包（关于我们 → 检查版本更新 → 立即更新）
            app.MapGet("/ota/sxApp/{file}", (string file) =>
                file.EndsWith(".apk", StringComparison.OrdinalIgnoreCase) ? Results.Bytes(System.Text.Encoding.ASCII.GetBytes("PK stand-in apk " + file), "application/vnd.android.package-archive") : Results.NotFound());
            #endregion

            // 最近消息：设备上下线记录
            app.MapGet("/api/v1/messages/recent", (FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("statusRecords")).OrderByDescending(r => (string)r["createTime"], StringComparer.Ordinal).Take(20)
                        .Select(r => Pick(r, "name", "content", "status", "deviceId", "createTime", "color"));
                    return Ok(Array(rows));
                }
            });
        }

        /// <summary>点是否在地块的多边形（"[[lng,lat],...]"）内。</summary>
        private static bool InRegion(string region, double lng, double lat)
        {
            if (string.IsNullOrEmpty(region))
                return false;
            double[][] polygon;
            try
            {
                polygon = System.Text.Json.JsonSerializer.Deserialize<double[][]>(region);
            }
            catch (System.Text.Json.JsonException)
            {
                return false;
            }
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                if ((polygon[i][1] > lat) != (polygon[j][1] > lat)
                    && lng < (polygon[j][0] - polygon[i][0]) * (lat - polygon[i][1]) / (polygon[j][1] - polygon[i][1]) + polygon[i][0])
                    inside = !inside;
            }
            return inside;
        }
    }
}
