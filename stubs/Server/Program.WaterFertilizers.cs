// Stand-in for the AgriIot cloud: the water-fertilizer machines (DRANORO, MQTT): their devices, points, formulas, gateways,
// lands, triggers, common and rounding programs, records, logs and alarms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AgriIot.Server
{
    public static partial class Program
    {
        private const string WfBase = "/api/mqtt/v1/water-fertilizers/{deviceId:int}";
        private const int PlcTypeId = 19;

        private static JsonObject Machine(FarmState state, int deviceId) =>
            Rows(state.Table("waterFertilizers")).FirstOrDefault(w => (int)w["deviceId"] == deviceId);

        private static JsonArray Part(JsonObject machine, string name) => machine[name] as JsonArray ?? (JsonArray)(machine[name] = new JsonArray());

        /// <summary>水肥机及同一分组里 PLC 的点位，按 control（可写开关量）/ sensor（模拟量）筛选。</summary>
        private static IEnumerable<JsonObject> MachinePoints(FarmState state, int deviceId, bool? control, bool plc)
        {
            var machine = state.Find(state.Devices, deviceId.ToString(CultureInfo.InvariantCulture));
            var ids = new HashSet<string> { deviceId.ToString(CultureInfo.InvariantCulture) };
            if (plc && machine != null)
            {
                foreach (var d in Rows(state.Devices).Where(d => (int)d["typeId"] == PlcTypeId && (string)d["groupPath"] == (string)machine["groupPath"]))
                    ids.Add(d["id"].ToString());
            }
            return Rows(state.Points).Where(p => ids.Contains(p["deviceId"].ToString())
                && (control == null || (control.Value ? (int)p["signalType"] == 0 && (int)p["rwMode"] == 1 : (int)p["signalType"] == 1)));
        }

        /// <summary>子设备（deviceId 为 null 时所有设备）的阀门：可写的开关量点位。</summary>
        private static IEnumerable<JsonObject> SubDeviceValves(FarmState state, int? deviceId) =>
            Rows(state.Points).Where(p => (deviceId == null || (int)p["deviceId"] == deviceId) && (int)p["signalType"] == 0 && (int)p["rwMode"] == 1);

        /// <summary>GET：找到水肥机后由 read 给出结果（lock 内）。</summary>
        private static void MapWfGet(WebApplication app, string path, Func<FarmState, JsonObject, HttpRequest, IResult> read)
        {
            app.MapGet(WfBase + path, (int deviceId, HttpContext context, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var machine = Machine(state, deviceId);
                    return machine == null ? Fail("水肥机不存在") : read(state, machine, context.Request);
                }
            });
        }

        /// <summary>POST/PUT/DELETE：列表 part 中的一项；body 为 JSON（DELETE 无），change 返回拒绝原因或 null。</summary>
        private static void MapWfWrite(WebApplication app, string method, string path, Func<FarmState, JsonObject, JsonObject, RouteValues, string> change)
        {
            app.MapMethods(WfBase + path, new[] { method }, async (int deviceId, HttpContext context, FarmState state) =>
            {
                JsonObject body = new JsonObject();
                if (method != "DELETE")
                {
                    body = await ReadBody(context.Request);
                    if (body == null)
                        return Results.BadRequest();
                }
                lock (state.Lock)
                {
                    var machine = Machine(state, deviceId);
                    if (machine == null)
                        return Fail("水肥机不存在");
                    var refused = change(state, machine, body, new RouteValues(context.Request.RouteValues));
                    return refused == null ? Ok() : Fail(refused);
                }
            });
        }

        private sealed class RouteValues
        {
            private readonly Microsoft.AspNetCore.Routing.RouteValueDictionary m_values;
            public RouteValues(Microsoft.AspNetCore.Routing.RouteValueDictionary values) { m_values = values; }
            public string this[string name] => m_values.TryGetValue(name, out var v) ? v?.ToString() : null;
        }

        private static JsonObject Item(JsonArray list, string id) => list.OfType<JsonObject>().FirstOrDefault(i => i["id"]?.ToString() == id);

        /// <summary>用 body 的字段（模型里的）覆盖 item，名称必填。</summary>
        private static string Apply(JsonObject item, JsonObject body, string nameMissing, params string[] fields)
        {
            var name = Str(body, "Name");
            if (string.IsNullOrWhiteSpace(name))
                return nameMissing;
            foreach (var field in fields)
            {
                var value = Field(body, field);
                if (value != null)
                    item[field] = value.DeepClone();
            }
            item["name"] = name.Trim();
            return null;
        }

        private static readonly string[] FormulaFields = { "ecValue", "phValue", "stirTime", "bucket" };
        private static readonly string[] WfLandFields = { "crop", "area", "soilType", "orderNo", "lowHumi", "highHumi", "status", "points" };
        private static readonly string[] WfTriggerFields = { "deviceCode", "deviceName", "pointName", "pointRegister", "cdtn", "paramA", "paramB", "alarmLevel", "status" };
        private static readonly string[] CommonProgramFields = { "triggerMode", "timingMode", "openTimes", "triggerPoints", "startValue", "stopValue", "maxV", "factor",
            "rainStop", "formulaId", "status", "valvePoints" };
        private static readonly string[] RoundProgramFields = { "triggerMode", "startDate", "startTime", "triggerPoints", "startValue", "stopValue", "maxV", "cycleCount",
            "cycleInterval", "factor", "rainStop", "formulaId", "status" };
        private static readonly string[] GatewayFields = { "mac", "linkMode", "serialPort", "offlineLimit", "category" };

        private static void MapWaterFertilizers(WebApplication app)
        {
            #region 水肥机与其设备、点位
            app.MapGet("/api/mqtt/v1/water-fertilizers", (string groupPath, string keyword, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Devices).Where(d => Machine(state, (int)d["id"]) != null && InGroup(d, groupPath) && Contains(d, keyword, "name", "comCode"))
                        .Select(d => Pick(d, "id", "name", "comCode", "typeId", "deviceType", "model", "status", "lastTime", "protocol", "image", "createTime", "templetId"));
                    return Ok(Array(rows));
                }
            });

            MapWfGet(app, "/device-types", (state, m, r) =>
            {
                var ids = Part(m, "typeIds").Select(n => n.ToString()).ToHashSet();
                return Ok(Array(Rows(state.Table("deviceTypes")).Where(t => ids.Contains(t["id"].ToString()))));
            });

            // 某类型的设备（与水肥机同一分组）及其点位
            app.MapGet(WfBase + "/device-types/{typeId:int}/devices", (int deviceId, int typeId, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var machine = state.Find(state.Devices, deviceId.ToString(CultureInfo.InvariantCulture));
                    if (machine == null || Machine(state, deviceId) == null)
                        return Fail("水肥机不存在");
                    var rows = Rows(state.Devices).Where(d => (int)d["typeId"] == typeId && (string)d["groupPath"] == (string)machine["groupPath"]).Select(d =>
                    {
                        var row = Pick(d, "id", "name", "comCode", "status", "lastTime", "power", "signal", "pComCode");
                        row["points"] = Array(PointsOf(state, d).Select(IotPoint));
                        return row;
                    });
                    return Ok(Array(rows));
                }
            });

            // 网关下的设备（PComCode 为网关 MAC）
            app.MapGet(WfBase + "/gateways/{mac}/devices", (int deviceId, string mac, int? pageIndex, int? pageSize, string key, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var machine = Machine(state, deviceId);
                    if (machine == null)
                        return Fail("水肥机不存在");
                    if (!Part(machine, "gateways").OfType<JsonObject>().Any(g => (string)g["mac"] == mac))
                        return Fail("网关不存在");
                    var rows = Rows(state.Devices).Where(d => (string)d["pComCode"] == mac && Contains(d, key, "name", "comCode"))
                        .Select(d => Pick(d, "id", "name", "comCode", "typeId", "deviceType", "groupPath", "pComCode", "protocol"));
                    return Page(rows, pageIndex ?? 1, pageSize ?? 10);
                }
            });

            MapWfWrite(app, "POST", "/devices", (state, m, body, route) =>
            {
                var name = Str(body, "Name");
                var mac = Str(body, "Mac");
                var gateway = Str(body, "Gateway");
                if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(mac))
                    return "请输入设备名称和地址";
                if (!Part(m, "gateways").OfType<JsonObject>().Any(g => (string)g["mac"] == gateway))
                    return "网关不存在";
                if (Rows(state.Devices).Any(d => (string)d["comCode"] == mac.Trim()))
                    return "设备已存在";
                var type = state.Find(state.Table("deviceTypes"), Str(body, "TypeId") ?? "");
                if (type == null)
                    return "设备类型不存在";
                var machine = state.Find(state.Devices, m["deviceId"].ToString());
                int id = (int)state.NextId();
                state.Devices.Add(new JsonObject
                {
                    ["id"] = id, ["name"] = name.Trim(), ["comCode"] = mac.Trim(), ["model"] = (string)type["name"], ["deviceType"] = (string)type["name"],
                    ["typeId"] = (int)type["id"], ["status"] = 1, ["cycle"] = 300, ["lastTime"] = "", ["protocol"] = "mqtt", ["image"] = (string)type["image"],
                    ["power"] = 0, ["signal"] = 0, ["isNetwork"] = true, ["orderNo"] = id, ["pComCode"] = gateway, ["cameraId"] = 0,
                    ["templetId"] = Int(body, "TempletId") ?? (int)type["templetId"], ["linkUrl"] = "", ["createTime"] = Now(),
                    ["groupPath"] = (string)machine?["groupPath"] ?? "", ["landId"] = null, ["lng"] = 0.0, ["lat"] = 0.0, ["address"] = ""
                });
                return null;
            });

            MapWfGet(app, "/control-identities", (state, m, r) => Ok(Array(MachinePoints(state, (int)m["deviceId"], true, false).Select(p => Identity(state, p)))));
            MapWfGet(app, "/sensor-identities", (state, m, r) => Ok(Array(MachinePoints(state, (int)m["deviceId"], false, false).Select(p => Identity(state, p)))));
            MapWfGet(app, "/point-identities", (state, m, r) => Ok(Array(MachinePoints(state, (int)m["deviceId"], null, false).Select(p => Identity(state, p)))));
            MapWfGet(app, "/control-identities/contains-plc", (state, m, r) => Ok(Array(MachinePoints(state, (int)m["deviceId"], true, true).Select(p => Identity(state, p)))));
            MapWfGet(app, "/sensor-identities/contains-plc", (state, m, r) => Ok(Array(MachinePoints(state, (int)m["deviceId"], false, true).Select(p => Identity(state, p)))));

            MapWfGet(app, "/host-devices", (state, m, r) => Ok(JsonValue.Create((long)m["hostDevice"])));

            // 阀门点位（带流量）：水肥机的阀门，或网关子设备的可写开关点位
            app.MapGet("/api/mqtt/v1/valves/{deviceId:int}/valve-points", (int deviceId, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var machine = Machine(state, deviceId);
                    var device = state.Find(state.Devices, deviceId.ToString(CultureInfo.InvariantCulture));
                    if (machine == null && device == null)
                        return Fail("设备不存在");
                    var valves = machine != null ? Part(machine, "valvePoints").OfType<JsonObject>() : SubDeviceValves(state, deviceId);
                    var rows = valves.Select(v =>
                    {
                        var row = Pick(v, "id", "name", "register", "flow");
                        row["deviceCode"] = (string)device?["comCode"];
                        row["deviceName"] = (string)device?["name"];
                        row["deviceType"] = (string)device?["deviceType"];
                        return row;
                    });
                    return Ok(Array(rows));
                }
            });

            // 修改阀门的名称、流量（id 为阀门点位）
            app.MapPut("/api/mqtt/v1/valve-points/{id:long}", async (long id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var valve = Rows(state.Table("waterFertilizers")).SelectMany(m => Part(m, "valvePoints").OfType<JsonObject>()).FirstOrDefault(v => (long)v["id"] == id)
                        ?? SubDeviceValves(state, null).FirstOrDefault(p => (long)p["id"] == id);
                    if (valve == null)
                        return Fail("阀门不存在");
                    var flow = Dbl(body, "Flow");
                    if (flow == null || flow < 0)
                        return Fail("流量无效");
                    var refused = Apply(valve, body, "请输入阀门名称");
                    if (refused != null)
                        return Fail(refused);
                    valve["flow"] = flow;
                    return Ok();
                }
            });
            #endregion

            #region 系统配置、同步
            MapWfGet(app, "/system-config", (state, m, r) => Ok(m["systemConfig"]?.DeepClone() ?? new JsonObject()));

            // 参数在查询串里
            app.MapPut(WfBase + "/system-config", (int deviceId, string name, string logoUri, int? ifpDelay, int? ifpAdvance, FarmState state) =>
            {
                if (string.IsNullOrWhiteSpace(name) || ifpDelay is null or < 0 || ifpAdvance is null or < 0)
                    return Fail("参数无效");
                lock (state.Lock)
                {
                    var machine = Machine(state, deviceId);
                    if (machine == null)
                        return Fail("水肥机不存在");
                    machine["systemConfig"] = new JsonObject { ["name"] = name.Trim(), ["logoUri"] = logoUri ?? "", ["ifpDelay"] = ifpDelay, ["ifpAdvance"] = ifpAdvance };
                    return Ok();
                }
            });

            // 同步到设备：ResultType 的 Result 为同步的条数
            foreach (var (path, parts) in new[]
            {
                ("/sync-down", new[] { "formulas", "lands", "triggers", "commonPrograms", "roundingPrograms" }),
                ("/sync-down/hardware", new[] { "gateways", "valvePoints" }),
                ("/sync-down/software", new[] { "formulas", "commonPrograms", "roundingPrograms" })
            })
            {
                app.MapPost(WfBase + path, (int deviceId, FarmState state) =>
                {
                    lock (state.Lock)
                    {
                        var machine = Machine(state, deviceId);
                        if (machine == null)
                            return Fail("水肥机不存在");
                        var device = state.Find(state.Devices, deviceId.ToString(CultureInfo.InvariantCulture));
                        if (((int)device["status"] & 1) == 1)
                            return Fail("设备不在线");
                        int count = parts.Sum(p => Part(machine, p).Count);
                        Part(machine, "logs").Add(new JsonObject { ["time"] = Now(), ["content"] = $"同步下发{count}项" });
                        return Ok(JsonValue.Create(count));
                    }
                });
            }
            #endregion

            #region 配方
            MapWfGet(app, "/formulas", (state, m, r) => Ok(Array(Part(m, "formulas"))));
            MapWfWrite(app, "POST", "/formulas", (state, m, body, route) =>
            {
                var formula = new JsonObject { ["id"] = "f" + state.NextId().ToString(CultureInfo.InvariantCulture) };
                var refused = CheckFormula(body) ?? Apply(formula, body, "请输入配方名称", FormulaFields);
                if (refused != null)
                    return refused;
                Part(m, "formulas").Add(formula);
                return null;
            });
            MapWfWrite(app, "PUT", "/formulas/{fId}", (state, m, body, route) =>
            {
                var formula = Item(Part(m, "formulas"), route["fId"]);
                return formula == null ? "配方不存在" : CheckFormula(body) ?? Apply(formula, body, "请输入配方名称", FormulaFields);
            });
            MapWfWrite(app, "DELETE", "/formulas/{fId}", (state, m, body, route) => RemoveItem(Part(m, "formulas"), route["fId"], "配方不存在"));
            #endregion

            #region 网关
            MapWfGet(app, "/gateways", (state, m, r) => Ok(Array(Part(m, "gateways"))));
            MapWfWrite(app, "POST", "/gateways", (state, m, body, route) =>
            {
                var mac = Str(body, "Mac");
                if (string.IsNullOrWhiteSpace(mac))
                    return "请输入网关MAC";
                if (Part(m, "gateways").OfType<JsonObject>().Any(g => (string)g["mac"] == mac.Trim()))
                    return "网关已存在";
                var gateway = new JsonObject { ["id"] = "g" + state.NextId().ToString(CultureInfo.InvariantCulture) };
                var refused = Apply(gateway, body, "请输入网关名称", GatewayFields);
                if (refused != null)
                    return refused;
                gateway["mac"] = mac.Trim();
                Part(m, "gateways").Add(gateway);
                // 已关联的网关不再算未关联
                var unlinked = Part(m, "unlinkedGateways").OfType<JsonObject>().FirstOrDefault(g => (string)g["mac"] == mac.Trim());
                if (unlinked != null)
                    Part(m, "unlinkedGateways").Remove(unlinked);
                return null;
            });
            MapWfWrite(app, "DELETE", "/gateways/{gId}", (state, m, body, route) => RemoveItem(Part(m, "gateways"), route["gId"], "网关不存在"));

            app.MapGet("/api/mqtt/v1/gateways/unlinked-screen", (FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("waterFertilizers")).SelectMany(m => Part(m, "unlinkedGateways"))));
            });
            #endregion

            #region 地块
            MapWfGet(app, "/lands", (state, m, r) => Ok(Array(Part(m, "lands"))));
            MapWfWrite(app, "POST", "/lands", (state, m, body, route) =>
            {
                var land = new JsonObject { ["id"] = "l" + state.NextId().ToString(CultureInfo.InvariantCulture), ["status"] = 0, ["points"] = new JsonArray() };
                var refused = Apply(land, body, "请输入地块名称", WfLandFields);
                if (refused != null)
                    return refused;
                Part(m, "lands").Add(land);
                return null;
            });
            MapWfWrite(app, "PUT", "/lands/{landId}", (state, m, body, route) =>
            {
                var land = Item(Part(m, "lands"), route["landId"]);
                return land == null ? "地块不存在" : Apply(land, body, "请输入地块名称", WfLandFields);
            });
            MapWfWrite(app, "DELETE", "/lands/{landId}", (state, m, body, route) => RemoveItem(Part(m, "lands"), route["landId"], "地块不存在"));

            // 地块上的点位按设备分组
            app.MapGet(WfBase + "/lands/{landId}/point-devices", (int deviceId, string landId, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var machine = Machine(state, deviceId);
                    if (machine == null)
                        return Fail("水肥机不存在");
                    var land = Item(Part(machine, "lands"), landId);
                    if (land == null)
                        return Fail("地块不存在");
                    var rows = (land["points"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().GroupBy(p => Str(p, "DeviceCode")).Select(g =>
                    {
                        var device = Rows(state.Devices).FirstOrDefault(d => (string)d["comCode"] == g.Key);
                        return new JsonObject
                        {
                            ["name"] = (string)device?["name"] ?? Str(g.First(), "DeviceName"), ["comCode"] = g.Key, ["deviceType"] = (string)device?["deviceType"] ?? "",
                            ["points"] = new JsonArray(g.Select(p => (JsonNode)new JsonObject { ["name"] = Str(p, "Name"), ["identifier"] = Str(p, "Register") }).ToArray())
                        };
                    });
                    return Ok(Array(rows));
                }
            });
            #endregion

            #region 触发器
            MapWfGet(app, "/triggers", (state, m, r) => Ok(Array(Part(m, "triggers"))));
            MapWfWrite(app, "POST", "/triggers", (state, m, body, route) =>
            {
                var trigger = new JsonObject { ["id"] = "wt" + state.NextId().ToString(CultureInfo.InvariantCulture), ["status"] = 1 };
                var refused = Apply(trigger, body, "请输入触发器名称", WfTriggerFields);
                if (refused != null)
                    return refused;
                Part(m, "triggers").Add(trigger);
                return null;
            });
            MapWfWrite(app, "PUT", "/triggers/{tId}", (state, m, body, route) =>
            {
                var trigger = Item(Part(m, "triggers"), route["tId"]);
                return trigger == null ? "触发器不存在" : Apply(trigger, body, "请输入触发器名称", WfTriggerFields);
            });
            MapWfWrite(app, "DELETE", "/triggers/{tId}", (state, m, body, route) => RemoveItem(Part(m, "triggers"), route["tId"], "触发器不存在"));
            #endregion

            #region 普通程序、轮灌程序
            MapWfGet(app, "/common-programs", (state, m, r) => Ok(Array(Part(m, "commonPrograms"))));
            MapWfWrite(app, "POST", "/common-programs", (state, m, body, route) =>
            {
                var program = new JsonObject { ["id"] = "cp" + state.NextId().ToString(CultureInfo.InvariantCulture), ["status"] = 0 };
                var refused = CheckFormulaId(m, body) ?? Apply(program, body, "请输入程序名称", CommonProgramFields);
                if (refused != null)
                    return refused;
                Part(m, "commonPrograms").Add(program);
                return null;
            });
            MapWfWrite(app, "PUT", "/common-programs/{pId}", (state, m, body, route) =>
            {
                var program = Item(Part(m, "commonPrograms"), route["pId"]);
                return program == null ? "程序不存在" : CheckFormulaId(m, body) ?? Apply(program, body, "请输入程序名称", CommonProgramFields);
            });
            MapWfWrite(app, "DELETE", "/common-programs/{pId}", (state, m, body, route) => RemoveItem(Part(m, "commonPrograms"), route["pId"], "程序不存在"));

            MapWfGet(app, "/rounding-programs", (state, m, r) => Ok(Array(Part(m, "roundingPrograms").OfType<JsonObject>().Select(p =>
            {
                var row = (JsonObject)p.DeepClone();
                row.Remove("groups");
                return row;
            }))));
            MapWfWrite(app, "POST", "/rounding-programs", (state, m, body, route) =>
            {
                var program = new JsonObject { ["id"] = "rp" + state.NextId().ToString(CultureInfo.InvariantCulture), ["status"] = 0, ["groups"] = new JsonArray() };
                var refused = CheckFormulaId(m, body) ?? Apply(program, body, "请输入程序名称", RoundProgramFields);
                if (refused != null)
                    return refused;
                Part(m, "roundingPrograms").Add(program);
                return null;
            });
            MapWfWrite(app, "PUT", "/rounding-programs/{pId}", (state, m, body, route) =>
            {
                var program = Item(Part(m, "roundingPrograms"), route["pId"]);
                return program == null ? "程序不存在" : CheckFormulaId(m, body) ?? Apply(program, body, "请输入程序名称", RoundProgramFields);
            });
            MapWfWrite(app, "DELETE", "/rounding-programs/{pId}", (state, m, body, route) => RemoveItem(Part(m, "roundingPrograms"), route["pId"], "程序不存在"));

            // 轮灌程序的分组
            app.MapGet(WfBase + "/rounding-programs/{pId}/groups", (int deviceId, string pId, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var machine = Machine(state, deviceId);
                    var program = machine == null ? null : Item(Part(machine, "roundingPrograms"), pId);
                    return program == null ? Fail("程序不存在") : Ok(Array(Part(program, "groups")));
                }
            });
            MapWfWrite(app, "POST", "/rounding-programs/{pId}/groups", (state, m, body, route) =>
            {
                var program = Item(Part(m, "roundingPrograms"), route["pId"]);
                if (program == null)
                    return "程序不存在";
                var group = new JsonObject { ["id"] = state.NextId() };
                var refused = CheckOpenSpan(body) ?? Apply(group, body, "请输入分组名称", "openSpan", "valvePoints");
                if (refused != null)
                    return refused;
                Part(program, "groups").Add(group);
                return null;
            });
            MapWfWrite(app, "PUT", "/rounding-programs/{pId}/groups/{groupId}", (state, m, body, route) =>
            {
                var program = Item(Part(m, "roundingPrograms"), route["pId"]);
                var group = program == null ? null : Item(Part(program, "groups"), route["groupId"]);
                return group == null ? "分组不存在" : CheckOpenSpan(body) ?? Apply(group, body, "请输入分组名称", "openSpan", "valvePoints");
            });
            MapWfWrite(app, "DELETE", "/rounding-programs/{pId}/groups/{groupId}", (state, m, body, route) =>
            {
                var program = Item(Part(m, "roundingPrograms"), route["pId"]);
                return program == null ? "程序不存在" : RemoveItem(Part(program, "groups"), route["groupId"], "分组不存在");
            });

            // 启停命令：ProgramType 1 轮灌程序、0 普通程序；Command 1 启用、0 关闭
            MapWfWrite(app, "PUT", "/program-commands", (state, m, body, route) =>
            {
                int type = Int(body, "ProgramType") ?? -1;
                int command = Int(body, "Command") ?? -1;
                if ((type != 0 && type != 1) || (command != 0 && command != 1))
                    return "命令无效";
                var program = Item(Part(m, type == 1 ? "roundingPrograms" : "commonPrograms"), Str(body, "Id"));
                if (program == null)
                    return "程序不存在";
                program["status"] = command;
                Part(m, "logs").Add(new JsonObject { ["time"] = Now(), ["content"] = $"{(type == 1 ? "轮灌" : "普通")}程序“{(string)program["name"]}”{(command == 1 ? "启用" : "关闭")}" });
                return null;
            });
            #endregion

            #region 记录、日志、报警
            MapWfGet(app, "/logs", (state, m, r) => Ok(Array(Part(m, "logs").OfType<JsonObject>()
                .Where(l => InRange((string)l["time"], r.Query["startDate"], r.Query["endDate"])).OrderByDescending(l => (string)l["time"], StringComparer.Ordinal))));

            MapWfGet(app, "/alarms", (state, m, r) => Ok(Array(Part(m, "alarms").OfType<JsonObject>()
                .Where(a => InRange((string)a["time"], r.Query["startDate"], r.Query["endDate"])).OrderByDescending(a => (string)a["time"], StringComparer.Ordinal))));

            MapWfGet(app, "/program-records", (state, m, r) => Ok(Array(Part(m, "programRecords").OfType<JsonObject>()
                .Where(p => InRange((string)p["startTime"], r.Query["startDate"], r.Query["endDate"]))
                .Select(p => Pick(p, "id", "name", "startTime", "endTime", "span", "flow", "irrigateMode", "stopReason", "designFlow", "humidity", "useFormula")))));

            MapWfGet(app, "/valve-statistics", (state, m, r) => Ok(Array(Part(m, "programRecords").OfType<JsonObject>()
                .Where(p => InRange((string)p["startTime"], r.Query["startDate"], r.Query["endDate"]))
                .SelectMany(p => (p["valveStatistics"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()))));

            app.MapGet(WfBase + "/program-records/{recordId}", (int deviceId, string recordId, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var machine = Machine(state, deviceId);
                    var record = machine == null ? null : Item(Part(machine, "programRecords"), recordId);
                    return record == null ? Fail("记录不存在")
                        : Ok(Pick(record, "name", "startTime", "endTime", "span", "flow", "irrigateMode", "stopReason", "designFlow", "humidity", "valveStatistics"));
                }
            });

            app.MapGet("/api/mqtt/v1/program-records/{id}/detail", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var record = ProgramRecord(state, id);
                    if (record == null)
                        return Fail("记录不存在");
                    var row = Pick(record, "name", "startTime", "endTime", "span", "irrigateMode", "stopReason", "designFlow", "flow", "humidity", "useFormula");
                    row["valveRecords"] = record["valveStatistics"]?.DeepClone();
                    return Ok(row);
                }
            });

            app.MapGet("/api/mqtt/v1/program-records/{id}/fertilizer-plot", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var record = ProgramRecord(state, id);
                    return record == null ? Fail("记录不存在") : Ok(Pick(record, "ecData", "phData", "ecSet", "phSet"));
                }
            });
            #endregion
        }

        private static JsonObject ProgramRecord(FarmState state, string id) =>
            Rows(state.Table("waterFertilizers")).Select(m => Item(Part(m, "programRecords"), id)).FirstOrDefault(r => r != null);

        private static string RemoveItem(JsonArray list, string id, string missing)
        {
            var item = Item(list, id);
            if (item == null)
                return missing;
            list.Remove(item);
            return null;
        }

        private static string CheckFormula(JsonObject body)
        {
            var ec = Dbl(body, "EcValue");
            var ph = Dbl(body, "PhValue");
            if (ec == null || ec < 0 || ec > 10)
                return "EC值应在0到10之间";
            if (ph == null || ph < 0 || ph > 14)
                return "PH值应在0到14之间";
            return null;
        }

        private static string CheckFormulaId(JsonObject machine, JsonObject body)
        {
            var id = Str(body, "FormulaId");
            return string.IsNullOrEmpty(id) || Item(Part(machine, "formulas"), id) != null ? null : "配方不存在";
        }

        private static string CheckOpenSpan(JsonObject body) => (Int(body, "OpenSpan") ?? 0) < 1 ? "开阀时长无效" : null;
    }
}
