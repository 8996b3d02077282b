// Stand-in for the AgriIot cloud: rounding (irrigation rotation) plans of the TZ gateways, their groups and valve points.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AgriIot.Server
{
    public static partial class Program
    {
        // 轮灌计划状态：0 未下发 1 等待执行 2 正在执行 3 程序暂停 4 程序结束
        private const int RoundRunning = 2;

        private static JsonObject RoundBrif(JsonObject plan)
        {
            var row = Pick(plan, "id", "name", "startDate", "startTime", "maxV", "cycleCount", "cycleInterval", "gatewayId", "status", "roundIndex", "groupIndex", "actTime", "createTime");
            row["id"] = Str(plan["id"]);
            return row;
        }

        private static JsonArray RoundGroupsOf(JsonObject plan) => plan["groups"] as JsonArray ?? (JsonArray)(plan["groups"] = new JsonArray());

        private static JsonArray RoundPointsOf(JsonObject group) => group["points"] as JsonArray ?? (JsonArray)(group["points"] = new JsonArray());

        /// <summary>RoundingTS：计划带分组和分组里的阀门点位。</summary>
        private static JsonObject RoundingTS(FarmState state, JsonObject plan)
        {
            var groups = RoundGroupsOf(plan).OfType<JsonObject>().Select(g => (JsonNode)new JsonObject
            {
                ["id"] = (long)g["id"], ["name"] = (string)g["name"], ["openSpan"] = Str(g["openSpan"]),
                ["points"] = new JsonArray(RoundPointsOf(g).OfType<JsonObject>().Select(p => (JsonNode)new JsonObject
                {
                    ["id"] = (long)p["id"], ["pointId"] = (long?)RoundPoint(state, p)?["id"] ?? 0
                }).ToArray())
            });
            return new JsonObject
            {
                ["id"] = (long)plan["id"], ["name"] = (string)plan["name"], ["startDate"] = (string)plan["startDate"], ["startTime"] = (string)plan["startTime"],
                ["maxVCount"] = (int)plan["maxV"], ["cycleTimes"] = (int)plan["cycleCount"], ["interval"] = (int)plan["cycleInterval"], ["status"] = (int)plan["status"],
                ["roundIndex"] = (int)plan["roundIndex"], ["groupIndex"] = (int)plan["groupIndex"], ["actTime"] = (string)plan["actTime"],
                ["groups"] = new JsonArray(groups.ToArray())
            };
        }

        /// <summary>分组里的阀门：设备 + 地址对应的点位。</summary>
        private static JsonObject RoundPoint(FarmState state, JsonObject member) =>
            Rows(state.Points).FirstOrDefault(p => p["deviceId"].ToString() == member["deviceId"].ToString() && (int)p["address"] == (int)member["address"]);

        private static (JsonObject Plan, JsonObject Group) FindRoundGroup(FarmState state, string id)
        {
            foreach (var plan in Rows(state.Table("roundPlans")))
            {
                var group = RoundGroupsOf(plan).OfType<JsonObject>().FirstOrDefault(g => g["id"].ToString() == id);
                if (group != null)
                    return (plan, group);
            }
            return (null, null);
        }

        private static void MapRounds(WebApplication app)
        {
            app.MapGet("/api/v1/rounding-programs/page", (int? pageIndex, int? pageSize, FarmState state) =>
            {
                lock (state.Lock)
                    return Page(Rows(state.Table("roundPlans")).Select(RoundBrif), pageIndex ?? 1, pageSize ?? 10);
            });

            app.MapGet("/api/v1/round-plans/{id:int}", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var plan = state.Find(state.Table("roundPlans"), id.ToString(CultureInfo.InvariantCulture));
                    return plan == null ? Fail("轮灌计划不存在") : Ok(RoundBrif(plan));
                }
            });

            app.MapPost("/api/v1/round-plans", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var name = Str(body, "name");
                if (string.IsNullOrWhiteSpace(name))
                    return Fail("请输入计划名称");
                if (ParseTime(Str(body, "startDate")) == null)
                    return Fail("开始日期无效");
                if ((Int(body, "maxVCount") ?? 0) < 1)
                    return Fail("最大开阀数至少为1");
                lock (state.Lock)
                {
                    var gateway = state.Find(state.Devices, Str(body, "deviceId") ?? "");
                    if (gateway == null)
                        return Fail("网关不存在");
                    int id = (int)state.NextId();
                    state.Table("roundPlans").Add(new JsonObject
                    {
                        ["id"] = id, ["name"] = name.Trim(), ["startDate"] = Str(body, "startDate"), ["startTime"] = Str(body, "startTime") ?? "00:00",
                        ["maxV"] = Int(body, "maxVCount"), ["cycleCount"] = Int(body, "cycleTimes") ?? 1, ["cycleInterval"] = Int(body, "interval") ?? 0,
                        ["gatewayId"] = (int)gateway["id"], ["status"] = 0, ["roundIndex"] = 0, ["groupIndex"] = 0, ["actTime"] = "", ["createTime"] = Now(),
                        ["isEnabled"] = Bool(body, "isEnabled") ?? true, ["groups"] = new JsonArray()
                    });
                    return Ok(JsonValue.Create(id));
                }
            });

            app.MapDelete("/api/v1/round-plans/{id:int}", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var plan = state.Find(state.Table("roundPlans"), id.ToString(CultureInfo.InvariantCulture));
                    if (plan == null)
                        return Fail("轮灌计划不存在");
                    if ((int)plan["status"] == RoundRunning)
                        return Fail("计划正在执行，请先停止");
                    state.Table("roundPlans").Remove(plan);
                    return Ok();
                }
            });

            MapRoundPlanField(app, "interval", "interval", (plan, v) => int.TryParse(v, out var n) && n >= 0 ? Set(plan, "cycleInterval", n) : "间隔无效");
            MapRoundPlanField(app, "start-time", "startTime", (plan, v) => TimeSpan.TryParse(v, CultureInfo.InvariantCulture, out _) ? Set(plan, "startTime", v.Trim()) : "开始时间无效");
            MapRoundPlanField(app, "start-date", "startDate", (plan, v) => ParseTime(v) != null ? Set(plan, "startDate", v.Trim()) : "开始日期无效");
            MapRoundPlanField(app, "max-v-count", "maxVCount", (plan, v) => int.TryParse(v, out var n) && n >= 1 ? Set(plan, "maxV", n) : "最大开阀数至少为1");
            MapRoundPlanField(app, "cycle-times", "cycleTimes", (plan, v) => int.TryParse(v, out var n) && n >= 1 ? Set(plan, "cycleCount", n) : "循环次数至少为1");

            // 下发 → 等待执行；启动 → 正在执行；停止 → 程序暂停；复位 → 未下发
            MapRoundPlanCommand(app, "send", plan =>
            {
                if (RoundGroupsOf(plan).Count == 0)
                    return "计划没有分组";
                plan["status"] = 1;
                return null;
            });
            MapRoundPlanCommand(app, "start", plan =>
            {
                int status = (int)plan["status"];
                if (status != 1 && status != 3)
                    return status == RoundRunning ? "计划正在执行" : "请先下发计划";
                plan["status"] = RoundRunning;
                plan["actTime"] = Now();
                plan["roundIndex"] = Math.Max(1, (int)plan["roundIndex"]);
                plan["groupIndex"] = Math.Max(1, (int)plan["groupIndex"]);
                return null;
            });
            MapRoundPlanCommand(app, "stop", plan =>
            {
                if ((int)plan["status"] != RoundRunning)
                    return "计划未在执行";
                plan["status"] = 3;
                return null;
            });
            MapRoundPlanCommand(app, "reset", plan =>
            {
                plan["status"] = 0;
                plan["roundIndex"] = 0;
                plan["groupIndex"] = 0;
                plan["actTime"] = "";
                return null;
            });

            app.MapGet("/api/v1/round-plans/{id:int}/groups", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var plan = state.Find(state.Table("roundPlans"), id.ToString(CultureInfo.InvariantCulture));
                    if (plan == null)
                        return Fail("轮灌计划不存在");
                    return Ok(Array(RoundGroupsOf(plan).OfType<JsonObject>().Select(g => Pick(g, "id", "name", "openSpan", "isEnabled"))));
                }
            });

            app.MapPost("/api/v1/round-plans/{id:int}/groups", async (int id, HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                if (body == null)
                    return Results.BadRequest();
                return ChangeRoundPlan(state, id, plan =>
                {
                    var name = Str(body, "name");
                    if (string.IsNullOrWhiteSpace(name))
                        return "请输入分组名称";
                    if (!int.TryParse(Str(body, "openSpan"), out var span) || span < 1)
                        return "开阀时长无效";
                    RoundGroupsOf(plan).Add(new JsonObject
                    {
                        ["id"] = state.NextId(), ["name"] = name.Trim(), ["openSpan"] = span.ToString(CultureInfo.InvariantCulture), ["isEnabled"] = true, ["points"] = new JsonArray()
                    });
                    return null;
                });
            });

            MapRoundGroupField(app, "name", "name", (group, v) => string.IsNullOrWhiteSpace(v) ? "请输入分组名称" : Set(group, "name", v.Trim()));
            MapRoundGroupField(app, "start-date", "openSpan", (group, v) => int.TryParse(v, out var n) && n >= 1 ? Set(group, "openSpan", n.ToString(CultureInfo.InvariantCulture)) : "开阀时长无效");

            app.MapDelete("/api/v1/round-groups/{id:long}", (long id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var (plan, group) = FindRoundGroup(state, id.ToString(CultureInfo.InvariantCulture));
                    if (group == null)
                        return Fail("分组不存在");
                    if ((int)plan["status"] == RoundRunning)
                        return Fail("计划正在执行，请先停止");
                    RoundGroupsOf(plan).Remove(group);
                    return Ok();
                }
            });

            app.MapGet("/api/v1/round-groups/{id:long}/points", (long id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var (_, group) = FindRoundGroup(state, id.ToString(CultureInfo.InvariantCulture));
                    if (group == null)
                        return Fail("分组不存在");
                    var rows = RoundPointsOf(group).OfType<JsonObject>().Select((m, i) =>
                    {
                        var device = state.Find(state.Devices, m["deviceId"].ToString());
                        var point = RoundPoint(state, m);
                        return new JsonObject
                        {
                            ["id"] = (long)m["id"], ["deviceName"] = (string)device?["name"], ["comCode"] = (string)device?["comCode"], ["typeid"] = (int?)device?["typeId"] ?? 0,
                            ["deviceid"] = (int)m["deviceId"], ["address"] = (int)m["address"], ["deviceType"] = (string)device?["deviceType"], ["orderNo"] = i + 1,
                            ["pointId"] = (long?)point?["id"] ?? 0, ["status"] = (int?)device?["status"] ?? 1, ["value"] = Str(point?["value"]) ?? "",
                            ["updateTime"] = Str(point?["updateTime"]) ?? ""
                        };
                    });
                    return Ok(Array(rows));
                }
            });

            // 加入阀门：[{DeviceId, Address}]，地址要对应设备上的一个点位
            app.MapPost("/api/v1/round-groups/{id:long}/points", async (long id, HttpContext context, FarmState state) =>
            {
                var body = await ReadArray(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var (plan, group) = FindRoundGroup(state, id.ToString(CultureInfo.InvariantCulture));
                    if (group == null)
                        return Fail("分组不存在");
                    if ((int)plan["status"] == RoundRunning)
                        return Fail("计划正在执行，请先停止");
                    var added = new List<JsonObject>();
                    foreach (var item in body.OfType<JsonObject>())
                    {
                        var member = new JsonObject { ["id"] = 0, ["deviceId"] = (int)(Dbl(item, "DeviceId") ?? 0), ["address"] = Int(item, "Address") ?? 0 };
                        if (RoundPoint(state, member) == null)
                            return Fail("阀门点位不存在");
                        if (RoundPointsOf(group).OfType<JsonObject>().Any(p => (int)p["deviceId"] == (int)member["deviceId"] && (int)p["address"] == (int)member["address"]))
                            continue;
                        member["id"] = state.NextId();
                        added.Add(member);
                    }
                    foreach (var member in added)
                        RoundPointsOf(group).Add(member);
                    return Ok();
                }
            });

            app.MapDelete("/api/v1/round-group-points/{id:long}", (long id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    foreach (var plan in Rows(state.Table("roundPlans")))
                    {
                        foreach (var group in RoundGroupsOf(plan).OfType<JsonObject>())
                        {
                            var member = RoundPointsOf(group).OfType<JsonObject>().FirstOrDefault(p => (long)p["id"] == id);
                            if (member == null)
                                continue;
                            if ((int)plan["status"] == RoundRunning)
                                return Fail("计划正在执行，请先停止");
                            RoundPointsOf(group).Remove(member);
                            return Ok();
                        }
                    }
                    return Fail("阀门不存在");
                }
            });
        }

        private static IResult ChangeRoundPlan(FarmState state, int id, Func<JsonObject, string> change) =>
            Change(state, state.Table("roundPlans"), id.ToString(CultureInfo.InvariantCulture), "轮灌计划不存在", plan =>
                (int)plan["status"] == RoundRunning ? "计划正在执行，请先停止" : change(plan));

        private static void MapRoundPlanField(WebApplication app, string path, string field, Func<JsonObject, string, string> change)
        {
            app.MapPut("/api/v1/round-plans/{id:int}/" + path, async (int id, HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                var value = body == null ? null : Str(body, field);
                if (value == null)
                    return Results.BadRequest();
                return ChangeRoundPlan(state, id, plan => change(plan, value));
            });
        }

        private static void MapRoundPlanCommand(WebApplication app, string command, Func<JsonObject, string> change)
        {
            app.MapPut("/api/v1/round-plans/{id:int}/" + command, (int id, FarmState state) =>
                Change(state, state.Table("roundPlans"), id.ToString(CultureInfo.InvariantCulture), "轮灌计划不存在", change));
        }

        private static void MapRoundGroupField(WebApplication app, string path, string field, Func<JsonObject, string, string> change)
        {
            app.MapPut("/api/v1/round-groups/{id:long}/" + path, async (long id, HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                var value = body == null ? null : Str(body, field);
                if (value == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var (plan, group) = FindRoundGroup(state, id.ToString(CultureInfo.InvariantCulture));
                    if (group == null)
                        return Fail("分组不存在");
                    if ((int)plan["status"] == RoundRunning)
                        return Fail("计划正在执行，请先停止");
                    var refused = change(group, value);
                    return refused == null ? Ok() : Fail(refused);
                }
            });
        }
    }
}
