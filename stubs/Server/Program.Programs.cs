// Stand-in for the AgriIot cloud: linkages, alarm triggers and timing programs.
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
        /// <summary>LinkPoint 列表：每个点位要存在，名称取自点位和设备。</summary>
        private static JsonArray LinkPoints(FarmState state, JsonArray input, out string refused)
        {
            refused = null;
            var result = new JsonArray();
            foreach (var item in (input ?? new JsonArray()).OfType<JsonObject>())
            {
                var point = state.Find(state.Points, Str(item, "PointId") ?? "");
                if (point == null)
                {
                    refused = "联动点位不存在";
                    return null;
                }
                var device = state.Find(state.Devices, point["deviceId"].ToString());
                result.Add(new JsonObject
                {
                    ["id"] = state.NextId(), ["deviceName"] = (string)device?["name"], ["pointName"] = (string)point["name"], ["pointId"] = (long)point["id"]
                });
            }
            return result;
        }

        private static JsonObject TimingBrif(JsonObject p) => Pick(p, "id", "name", "startDate", "endDate", "mode", "status", "createTime");

        // 定时程序：名称必填，日期有效，至少一个时段和一个点位
        private static string ApplyTiming(FarmState state, JsonObject program, JsonObject body)
        {
            var name = Str(body, "Name");
            if (string.IsNullOrWhiteSpace(name))
                return "请输入程序名称";
            var start = ParseTime(Str(body, "StartDate"));
            var end = ParseTime(Str(body, "EndDate"));
            if (start == null || end == null || end < start)
                return "起止日期无效";
            var spans = Field(body, "Spans") as JsonArray;
            var points = Field(body, "Points") as JsonArray;
            if (spans == null || spans.Count == 0)
                return "请添加开启时段";
            if (points == null || points.Count == 0)
                return "请选择控制点位";
            var pointRows = new JsonArray();
            foreach (var p in points.OfType<JsonObject>())
            {
                var point = state.Find(state.Points, Str(p, "Id") ?? "");
                if (point == null)
                    return "控制点位不存在";
                pointRows.Add(Identity(state, point));
            }
            program["name"] = name.Trim();
            program["startDate"] = Str(body, "StartDate");
            program["endDate"] = Str(body, "EndDate");
            program["mode"] = Int(body, "Mode") ?? 0;
            program["spans"] = new JsonArray(spans.OfType<JsonObject>().Select(s => (JsonNode)new JsonObject
            {
                ["openTime"] = Str(s, "OpenTime"), ["openSpan"] = Str(s, "OpenSpan")
            }).ToArray());
            program["points"] = pointRows;
            return null;
        }

        private static void MapPrograms(WebApplication app)
        {
            #region 联动
            app.MapGet("/api/link/v1/linkages/page", (int? pageIndex, int? pageSize, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("linkages")).Select(l => Pick(l, "id", "name", "deviceName", "pointName", "condition", "param1", "param2", "alarmMode", "isEnabled"));
                    return Page(rows, pageIndex ?? 1, pageSize ?? 10);
                }
            });

            app.MapGet("/api/link/v1/linkages/{id:int}", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var link = state.Find(state.Table("linkages"), id.ToString(CultureInfo.InvariantCulture));
                    return link == null ? Fail("联动不存在") : Ok(link.DeepClone());
                }
            });

            app.MapPost("/api/link/v1/linkages", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var name = Str(body, "Name");
                if (string.IsNullOrWhiteSpace(name))
                    return Fail("请输入联动名称");
                lock (state.Lock)
                {
                    var point = state.Find(state.Points, Str(body, "PointId") ?? "");
                    if (point == null)
                        return Fail("触发点位不存在");
                    var links = LinkPoints(state, Field(body, "linkPoints") as JsonArray, out var refused);
                    if (refused != null)
                        return Fail(refused);
                    var device = state.Find(state.Devices, point["deviceId"].ToString());
                    state.Table("linkages").Add(new JsonObject
                    {
                        ["id"] = (int)state.NextId(), ["name"] = name.Trim(), ["deviceName"] = (string)device?["name"], ["pointName"] = (string)point["name"],
                        ["pointId"] = (long)point["id"], ["condition"] = Int(body, "Condition") ?? 0, ["param1"] = Dbl(body, "Param1") ?? 0, ["param2"] = Dbl(body, "Param2") ?? 0,
                        ["alarmMode"] = Int(body, "AlarmMode") ?? 0, ["isEnabled"] = Bool(body, "IsEnabled") ?? true, ["createTime"] = Now(), ["linkPoints"] = links
                    });
                    return Ok();
                }
            });

            app.MapPost("/api/link/v1/linkages/{id:int}/link-points", async (int id, HttpContext context, FarmState state) =>
            {
                var body = await ReadArray(context.Request);
                if (body == null)
                    return Results.BadRequest();
                return Change(state, state.Table("linkages"), id.ToString(CultureInfo.InvariantCulture), "联动不存在", link =>
                {
                    var links = LinkPoints(state, body, out var refused);
                    if (refused != null)
                        return refused;
                    var list = link["linkPoints"] as JsonArray ?? (JsonArray)(link["linkPoints"] = new JsonArray());
                    foreach (var p in links.ToList())
                    {
                        if (list.OfType<JsonObject>().Any(x => (long)x["pointId"] == (long)p["pointId"]))
                            continue;
                        links.Remove(p);
                        list.Add(p);
                    }
                    return null;
                });
            });

            app.MapDelete("/api/link/v1/linkages/link-points/{id:long}", (long id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    foreach (var link in Rows(state.Table("linkages")))
                    {
                        var list = link["linkPoints"] as JsonArray;
                        var p = list?.OfType<JsonObject>().FirstOrDefault(x => (long)x["id"] == id);
                        if (p != null)
                        {
                            list.Remove(p);
                            return Ok();
                        }
                    }
                    return Fail("联动点位不存在");
                }
            });

            app.MapDelete("/api/link/v1/linkages/{id:int}", (int id, FarmState state) => Remove(state, state.Table("linkages"), id.ToString(CultureInfo.InvariantCulture), "联动不存在"));

            MapLinkField(app, "alarm-mode", "alarmMode", (l, v) => int.TryParse(v, out var m) && m >= 0 ? Set(l, "alarmMode", m) : "报警方式无效");
            MapLinkField(app, "enabled", "isEnabled", (l, v) => bool.TryParse(v, out var b) ? Set(l, "isEnabled", b) : "参数无效");
            MapLinkField(app, "param1", "param1", (l, v) => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? Set(l, "param1", d) : "参数无效");
            MapLinkField(app, "param2", "param2", (l, v) => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? Set(l, "param2", d) : "参数无效");
            #endregion

            #region 报警触发器
            app.MapGet("/api/v1/triggers/page", (int? pageIndex, int? pageSize, string key, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("triggers")).Where(t => Contains(t, key, "name", "pointName", "source")).Select(t =>
                        Pick(t, "id", "name", "pointName", "source", "condition", "paramA", "paramB", "content", "status", "level", "pushMode", "createTime"));
                    return Page(rows, pageIndex ?? 1, pageSize ?? 10);
                }
            });

            app.MapGet("/api/v1/triggers/{id}", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var t = state.Find(state.Table("triggers"), id);
                    if (t == null)
                        return Fail("触发器不存在");
                    var row = Pick(t, "name", "source", "pointId", "condition", "paramA", "paramB", "content", "status", "level", "pushMode");
                    var ids = (t["liaisons"] as JsonArray ?? new JsonArray()).Select(n => n.ToString()).ToHashSet();
                    row["liaisons"] = Array(Rows(state.Table("liaisons")).Where(l => ids.Contains(l["id"].ToString())));
                    return Ok(row);
                }
            });

            // 新建触发器：ResultString 的 Result 为新 id
            app.MapPost("/api/v1/triggers", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var name = Str(body, "Name");
                if (string.IsNullOrWhiteSpace(name))
                    return Fail("请输入触发器名称");
                lock (state.Lock)
                {
                    var point = state.Find(state.Points, Str(body, "PointId") ?? "");
                    if (point == null)
                        return Fail("点位不存在");
                    var device = state.Find(state.Devices, point["deviceId"].ToString());
                    var id = "tr" + state.NextId().ToString(CultureInfo.InvariantCulture);
                    var liaisons = (Field(body, "liaisons") as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(l => (JsonNode)(Int(l, "Id") ?? 0));
                    state.Table("triggers").Add(new JsonObject
                    {
                        ["id"] = id, ["name"] = name.Trim(), ["pointName"] = (string)point["name"], ["source"] = Str(body, "Source") ?? (string)device?["name"],
                        ["pointId"] = (long)point["id"], ["condition"] = Int(body, "Condition") ?? 0, ["paramA"] = Dbl(body, "ParamA") ?? 0, ["paramB"] = Dbl(body, "ParamB") ?? 0,
                        ["content"] = Str(body, "Content") ?? "", ["status"] = Int(body, "Status") ?? 1, ["level"] = Int(body, "Level") ?? 1, ["pushMode"] = Int(body, "PushMode") ?? 0,
                        ["createTime"] = Now(), ["liaisons"] = new JsonArray(liaisons.ToArray())
                    });
                    return Ok(JsonValue.Create(id));
                }
            });

            app.MapPut("/api/v1/triggers/{id}/enable", async (string id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                var enabled = body == null ? null : Bool(body, "Enabled");
                if (enabled == null)
                    return Results.BadRequest();
                return Change(state, state.Table("triggers"), id, "触发器不存在", t => Set(t, "status", enabled.Value ? 1 : 0));
            });

            app.MapDelete("/api/v1/triggers/{id}", (string id, FarmState state) => Remove(state, state.Table("triggers"), id, "触发器不存在"));
            #endregion

            #region 定时程序
            app.MapGet("/api/timing/v1/timing-programs/page", (int? pageIndex, int? pageSize, FarmState state) =>
            {
                lock (state.Lock)
                    return Page(Rows(state.Table("timingPrograms")).Select(TimingBrif), pageIndex ?? 1, pageSize ?? 10);
            });

            app.MapGet("/api/timing/v1/timing-programs/{id}/view", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var p = state.Find(state.Table("timingPrograms"), id);
                    return p == null ? Fail("定时程序不存在") : Ok(Pick(p, "spans", "points"));
                }
            });

            app.MapGet("/api/timing/v1/timing-programs/{id}", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var p = state.Find(state.Table("timingPrograms"), id);
                    return p == null ? Fail("定时程序不存在") : Ok(Pick(p, "name", "startDate", "endDate", "mode", "spans", "points"));
                }
            });

            app.MapPut("/api/timing/v1/timing-programs/{id}/enable", async (string id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                var enabled = body == null ? null : Bool(body, "Enabled");
                if (enabled == null)
                    return Results.BadRequest();
                return Change(state, state.Table("timingPrograms"), id, "定时程序不存在", p => Set(p, "status", enabled.Value ? 1 : 0));
            });

            app.MapPut("/api/timing/v1/timing-programs/{id}", async (string id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                return Change(state, state.Table("timingPrograms"), id, "定时程序不存在", p => ApplyTiming(state, p, body));
            });

            app.MapPost("/api/timing/v1/timing-programs", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var program = new JsonObject { ["id"] = "t" + state.NextId().ToString(CultureInfo.InvariantCulture), ["status"] = 0, ["createTime"] = Now() };
                    var refused = ApplyTiming(state, program, body);
                    if (refused != null)
                        return Fail(refused);
                    state.Table("timingPrograms").Add(program);
                    return Ok();
                }
            });

            app.MapDelete("/api/timing/v1/timing-programs/{id}", (string id, FarmState state) => Remove(state, state.Table("timingPrograms"), id, "定时程序不存在"));
            #endregion
        }

        private static void MapLinkField(WebApplication app, string path, string field, Func<JsonObject, string, string> change)
        {
            app.MapPut("/api/link/v1/linkages/{id:int}/" + path, async (int id, HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                var value = body == null ? null : Str(body, field);
                if (value == null)
                    return Results.BadRequest();
                return Change(state, state.Table("linkages"), id.ToString(CultureInfo.InvariantCulture), "联动不存在", l => change(l, value));
            });
        }
    }
}
