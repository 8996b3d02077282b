// Stand-in for the AgriIot cloud: LED boards and the points shown in their regions.
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AgriIot.Server
{
    public static partial class Program
    {
        private static JsonObject IotLed(JsonObject led)
        {
            var row = (JsonObject)led.DeepClone();
            row.Remove("regionPoints");
            row.Remove("power");
            return row;
        }

        private static JsonArray LedPoints(JsonObject led) => led["regionPoints"] as JsonArray ?? (JsonArray)(led["regionPoints"] = new JsonArray());

        private static void MapLeds(WebApplication app)
        {
            app.MapGet("/api/v1/leds/page", (int? pageIndex, int? pageSize, string where, FarmState state) =>
            {
                lock (state.Lock)
                    return Page(Rows(state.Table("leds")).Where(Where(where)).Select(IotLed), pageIndex ?? 1, pageSize ?? 10);
            });

            app.MapGet("/api/v1/leds/{id:int}", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var led = state.Find(state.Table("leds"), id.ToString(CultureInfo.InvariantCulture));
                    return led == null ? Fail("LED屏不存在") : Ok(IotLed(led));
                }
            });

            // 添加 LED 屏：ResultType 的 Result 为新 id
            app.MapPost("/api/v1/leds", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var name = Str(body, "name");
                var comCode = Str(body, "comCode");
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(comCode))
                    return Fail("请输入名称和编码");
                int regions = Int(body, "regionCount") ?? 1;
                if (regions < 1 || regions > 8)
                    return Fail("分区数无效");
                lock (state.Lock)
                {
                    var leds = state.Table("leds");
                    if (Rows(leds).Any(l => (string)l["comCode"] == comCode.Trim()))
                        return Fail("LED屏已存在");
                    int id = (int)state.NextId();
                    leds.Add(new JsonObject
                    {
                        ["id"] = id, ["name"] = name.Trim(), ["comCode"] = comCode.Trim(), ["model"] = Str(body, "model") ?? "", ["lng"] = 0.0, ["lat"] = 0.0,
                        ["address"] = "", ["status"] = 1, ["switchTime"] = Int(body, "switchTime") ?? 5, ["acqTime"] = "", ["protocol"] = Str(body, "protocol") ?? "",
                        ["regionCount"] = regions, ["screenCount"] = Int(body, "screenCount") ?? 1, ["nameColor"] = Int(body, "nameColor") ?? 1,
                        ["fontColor"] = Int(body, "fontColor") ?? 1, ["showName"] = Bool(body, "showName") ?? true, ["showTime"] = Bool(body, "showTime") ?? true,
                        ["showModel"] = 0, ["brightness"] = 8, ["image"] = "", ["createTime"] = Now(), ["groupPath"] = "", ["power"] = true, ["regionPoints"] = new JsonArray()
                    });
                    return Ok(JsonValue.Create(id));
                }
            });

            app.MapDelete("/api/v1/leds/{id:int}", (int id, FarmState state) => Remove(state, state.Table("leds"), id.ToString(CultureInfo.InvariantCulture), "LED屏不存在"));

            MapLedField(app, "name", "name", (led, v) => string.IsNullOrWhiteSpace(v) ? "请输入名称" : Set(led, "name", v.Trim()));
            MapLedField(app, "name-color", "nameColor", (led, v) => int.TryParse(v, out var c) && c >= 0 ? Set(led, "nameColor", c) : "颜色无效");
            MapLedField(app, "font-color", "fontColor", (led, v) => int.TryParse(v, out var c) && c >= 0 ? Set(led, "fontColor", c) : "颜色无效");
            MapLedField(app, "switch-time", "switchTime", (led, v) => int.TryParse(v, out var t) && t > 0 ? Set(led, "switchTime", t) : "切换时间无效");
            MapLedField(app, "brightness", "brightness", (led, v) => int.TryParse(v, out var b) && b >= 1 && b <= 16 ? Set(led, "brightness", b) : "亮度为1到16");
            MapLedField(app, "show-name", "showName", (led, v) => bool.TryParse(v, out var b) ? Set(led, "showName", b) : "参数无效");
            // 屏幕状态 status：1 开机 0 关机（页面的“开机”开关绑定它）
            MapLedField(app, "power-up", null, (led, v) => Set(led, "status", 1));
            MapLedField(app, "power-off", null, (led, v) => Set(led, "status", 0));

            app.MapGet("/api/v1/leds/{id:int}/regions/{region:int}/points", (int id, int region, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var led = state.Find(state.Table("leds"), id.ToString(CultureInfo.InvariantCulture));
                    if (led == null)
                        return Fail("LED屏不存在");
                    var rows = LedPoints(led).OfType<JsonObject>().Where(p => (int)p["region"] == region).Select(p =>
                    {
                        var point = state.Find(state.Points, p["pointId"].ToString());
                        var device = point == null ? null : state.Find(state.Devices, point["deviceId"].ToString());
                        return new JsonObject
                        {
                            ["id"] = (int)p["id"], ["region"] = region, ["name"] = (string)p["name"], ["deviceName"] = (string)device?["name"] ?? "",
                            ["deviceCode"] = (string)device?["comCode"] ?? "", ["pointName"] = (string)point?["name"] ?? ""
                        };
                    });
                    return Ok(Array(rows));
                }
            });

            app.MapPost("/api/v1/leds/{id:int}/regions/{region:int}/points", async (int id, int region, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                return Change(state, state.Table("leds"), id.ToString(CultureInfo.InvariantCulture), "LED屏不存在", led =>
                    AddLedPoint(state, led, region, Str(body, "Name"), Str(body, "PointId")));
            });

            // 一次加入多个点位（点位 id 列表），显示名用点位名
            app.MapPost("/api/v1/leds/{id:int}/regions", async (int id, int regionId, HttpContext context, FarmState state) =>
            {
                var input = await ReadArray(context.Request);
                var body = input?.Select(Dbl).ToList();
                if (body == null || body.Any(d => d == null))
                    return Results.BadRequest();
                return Change(state, state.Table("leds"), id.ToString(CultureInfo.InvariantCulture), "LED屏不存在", led =>
                {
                    foreach (var number in body)
                    {
                        var pointId = ((long)number.Value).ToString(CultureInfo.InvariantCulture);
                        var point = state.Find(state.Points, pointId);
                        var refused = AddLedPoint(state, led, regionId, (string)point?["name"], pointId);
                        if (refused != null)
                            return refused;
                    }
                    return null;
                });
            });

            app.MapPut("/api/v1/leds/{id:int}/regions/{region:int}/points/{ledPointId:int}", async (int id, int region, int ledPointId, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                return Change(state, state.Table("leds"), id.ToString(CultureInfo.InvariantCulture), "LED屏不存在", led =>
                {
                    var row = LedPoints(led).OfType<JsonObject>().FirstOrDefault(p => (int)p["id"] == ledPointId && (int)p["region"] == region);
                    if (row == null)
                        return "显示点位不存在";
                    var name = Str(body, "Name");
                    if (!string.IsNullOrWhiteSpace(name))
                        row["name"] = name.Trim();
                    var pointId = Str(body, "PointId");
                    if (pointId != null && pointId != "0")
                    {
                        if (state.Find(state.Points, pointId) == null)
                            return "点位不存在";
                        row["pointId"] = long.Parse(pointId, CultureInfo.InvariantCulture);
                    }
                    return null;
                });
            });

            app.MapDelete("/api/v1/leds/{id:int}/regions/{region:int}/points/{ledPointId:int}", (int id, int region, int ledPointId, FarmState state) =>
                Change(state, state.Table("leds"), id.ToString(CultureInfo.InvariantCulture), "LED屏不存在", led =>
                {
                    var row = LedPoints(led).OfType<JsonObject>().FirstOrDefault(p => (int)p["id"] == ledPointId && (int)p["region"] == region);
                    if (row == null)
                        return "显示点位不存在";
                    LedPoints(led).Remove(row);
                    return null;
                }));

            // 去掉分区里某设备的全部点位
            app.MapDelete("/api/v1/leds/{id:int}/regions/{region:int}/devices/{deviceId:int}", (int id, int region, int deviceId, FarmState state) =>
                Change(state, state.Table("leds"), id.ToString(CultureInfo.InvariantCulture), "LED屏不存在", led =>
                {
                    var rows = LedPoints(led).OfType<JsonObject>().Where(p => (int)p["region"] == region
                        && (int?)state.Find(state.Points, p["pointId"].ToString())?["deviceId"] == deviceId).ToList();
                    if (rows.Count == 0)
                        return "该分区没有此设备的点位";
                    foreach (var row in rows)
                        LedPoints(led).Remove(row);
                    return null;
                }));
        }

        private static string Set(JsonObject row, string name, JsonNode value)
        {
            row[name] = value;
            return null;
        }

        private static string AddLedPoint(FarmState state, JsonObject led, int region, string name, string pointId)
        {
            if (region < 1 || region > (int)led["regionCount"])
                return "分区不存在";
            var point = pointId == null ? null : state.Find(state.Points, pointId);
            if (point == null)
                return "点位不存在";
            var points = LedPoints(led);
            if (points.OfType<JsonObject>().Any(p => (int)p["region"] == region && p["pointId"].ToString() == pointId))
                return "该点位已在分区中";
            points.Add(new JsonObject
            {
                ["id"] = (int)state.NextId(), ["region"] = region, ["name"] = string.IsNullOrWhiteSpace(name) ? (string)point["name"] : name.Trim(),
                ["pointId"] = (long)point["id"]
            });
            return null;
        }

        /// <summary>PUT api/v1/leds/{id}/{path}：表单字段 field（null 为无参数），change 返回拒绝原因或 null。</summary>
        private static void MapLedField(WebApplication app, string path, string field, Func<JsonObject, string, string> change)
        {
            app.MapPut("/api/v1/leds/{id:int}/" + path, async (int id, HttpContext context, FarmState state) =>
            {
                string value = null;
                if (field != null)
                {
                    var body = await ReadInput(context.Request);
                    value = body == null ? null : Str(body, field);
                    if (value == null)
                        return Results.BadRequest();
                }
                return Change(state, state.Table("leds"), id.ToString(CultureInfo.InvariantCulture), "LED屏不存在", led => change(led, value));
            });
        }
    }
}
