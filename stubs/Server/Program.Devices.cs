// Stand-in for the AgriIot cloud: device groups, device types, devices and gateways.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace AgriIot.Server
{
    public static partial class Program
    {
        #region shapes
        /// <summary>分组及其下级（DeviceGroup.Children）。</summary>
        private static JsonObject GroupTree(FarmState state, JsonObject group)
        {
            var node = Pick(group, "id", "name", "orderNo", "parentId", "groupPath", "createTime", "area");
            var children = Rows(state.Groups).Where(g => (int)g["parentId"] == (int)group["id"])
                .OrderBy(g => (int)g["orderNo"]).Select(g => (JsonNode)GroupTree(state, g));
            node["children"] = new JsonArray(children.ToArray());
            return node;
        }

        private static JsonObject TypeOf(FarmState state, JsonObject device) => state.Find(state.Table("deviceTypes"), device["typeId"].ToString());

        private static JsonObject DeviceBrif(JsonObject d)
        {
            var row = Pick(d, "id", "name", "comCode", "deviceType", "typeId", "status", "image", "groupPath", "cameraId", "power", "signal", "pComCode");
            row["time"] = d["lastTime"]?.DeepClone();
            return row;
        }

        private static JsonObject IotDevice(JsonObject d) => Pick(d, "id", "name", "comCode", "model", "deviceType", "typeId", "status", "cycle", "lastTime",
            "protocol", "image", "power", "signal", "isNetwork", "orderNo", "pComCode", "cameraId", "templetId", "linkUrl", "createTime", "groupPath");

        private static JsonObject IotPoint(JsonObject p) => Pick(p, "id", "name", "signalType", "dataType", "rwMode", "store", "value", "unit", "updateTime");

        /// <summary>IotDevicePoint：点位带上设备信息。</summary>
        private static JsonObject DevicePoint(FarmState state, JsonObject p)
        {
            var d = state.Find(state.Devices, p["deviceId"].ToString());
            var row = IotPoint(p);
            row.Remove("store");
            row["deviceId"] = (int)p["deviceId"];
            row["deviceCode"] = d?["comCode"]?.DeepClone();
            row["deviceName"] = d?["name"]?.DeepClone();
            row["deviceType"] = d?["deviceType"]?.DeepClone();
            row["deviceTypeId"] = d?["typeId"]?.DeepClone();
            row["deviceStatus"] = d?["status"]?.DeepClone();
            row["devicePower"] = d?["power"]?.DeepClone();
            row["deviceSignal"] = d?["signal"]?.DeepClone();
            return row;
        }

        /// <summary>PointIdentity：点位的标识（寄存器、所属设备）。</summary>
        private static JsonObject Identity(FarmState state, JsonObject p)
        {
            var d = state.Find(state.Devices, p["deviceId"].ToString());
            return new JsonObject
            {
                ["id"] = (long)p["id"],
                ["name"] = (string)p["name"],
                ["register"] = Str(p["register"]),
                ["deviceCode"] = d?["comCode"]?.DeepClone(),
                ["deviceName"] = d?["name"]?.DeepClone()
            };
        }

        private static IEnumerable<JsonObject> PointsOf(FarmState state, JsonObject device) =>
            Rows(state.Points).Where(p => p["deviceId"].ToString() == device["id"].ToString());

        /// <summary>关键字：写成表达式（如 "1=1"、"TypeId > 0"）时按表达式筛选，否则在名称、编码里查找。</summary>
        private static Func<JsonObject, bool> Keyword(string keyword, params string[] names)
        {
            if (!string.IsNullOrWhiteSpace(keyword) && Regex.IsMatch(keyword, @"^\s*[\w.]+\s*(!=|==|>=|<=|=|>|<|\blike\b)", RegexOptions.IgnoreCase))
                return Where(keyword);
            return row => Contains(row, keyword, names);
        }
        #endregion

        private static void MapDevices(WebApplication app)
        {
            #region 分组
            app.MapGet("/api/v1/device-groups", (FarmState state) =>
            {
                lock (state.Lock)
                {
                    var roots = Rows(state.Groups).Where(g => (int)g["parentId"] == 0).OrderBy(g => (int)g["orderNo"]);
                    return Ok(new JsonArray(roots.Select(g => (JsonNode)GroupTree(state, g)).ToArray()));
                }
            });
            #endregion

            #region 设备类型
            app.MapGet("/api/v1/device-types", (FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("deviceTypes")).Where(t => (int)t["id"] != 0)));
            });

            // 设备类型分组：气象站、控制类、采集类、PLC，各带该分组路径下的设备数
            app.MapGet("/api/v1/device-types/groups", (string groupPath, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var devices = Rows(state.Devices).Where(d => InGroup(d, groupPath)).ToList();
                    var result = new JsonArray();
                    foreach (var g in Rows(state.Table("typeGroups")))
                    {
                        int gid = (int)g["id"];
                        var children = new JsonArray();
                        int total = 0;
                        foreach (var t in Rows(state.Table("deviceTypes")).Where(t => (int)t["typeGroup"] == gid))
                        {
                            int count = devices.Count(d => (int)d["typeId"] == (int)t["id"]);
                            total += count;
                            children.Add(new JsonObject
                            {
                                ["id"] = (int)t["id"], ["deviceTypeId"] = (int)t["id"], ["deviceCount"] = count, ["name"] = (string)t["name"],
                                ["parentId"] = gid, ["image"] = (string)t["image"], ["children"] = new JsonArray()
                            });
                        }
                        result.Add(new JsonObject
                        {
                            ["id"] = gid, ["deviceTypeId"] = (int)g["deviceTypeId"], ["deviceCount"] = total, ["name"] = (string)g["name"],
                            ["parentId"] = 0, ["children"] = children
                        });
                    }
                    return Ok(result);
                }
            });

            app.MapGet("/api/v1/device-types/{typeId:int}/devices", (int typeId, FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Devices).Where(d => (int)d["typeId"] == typeId).Select(IotDevice)));
            });

            app.MapGet("/api/v1/device-types/{typeId:int}/devices-ex", (int typeId, string groupPath, string keyword, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Devices).Where(d => (int)d["typeId"] == typeId && InGroup(d, groupPath) && Contains(d, keyword, "name", "comCode"));
                    return Ok(Array(rows.Select(IotDevice)));
                }
            });

            app.MapGet("/api/v1/device-types/{typeId:int}/device-points", (int typeId, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var ids = Rows(state.Devices).Where(d => (int)d["typeId"] == typeId).Select(d => d["id"].ToString()).ToHashSet();
                    return Ok(Array(Rows(state.Points).Where(p => ids.Contains(p["deviceId"].ToString())).Select(p => DevicePoint(state, p))));
                }
            });

            app.MapGet("/api/v1/device-types/{typeId:int}/templets", (int typeId, string protocol, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("templets")).Where(t => (int)t["typeId"] == typeId
                        && (string.IsNullOrEmpty(protocol) || string.Equals((string)t["protocol"], protocol, StringComparison.OrdinalIgnoreCase)));
                    return Ok(Array(rows.Select(t => Pick(t, "id", "name", "pointCount"))));
                }
            });

            app.MapGet("/api/v1/protocols", (FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("protocols"))));
            });

            // 某类型分组（2 控制类、3 采集类……）下的设备
            app.MapGet("/api/v1/device-type-groups/{group:int}/devices", (int group, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Devices).Where(d => (int?)TypeOf(state, d)?["typeGroup"] == group);
                    return Ok(Array(rows.Select(DeviceBrif)));
                }
            });
            #endregion

            #region 设备
            app.MapGet("/api/v1/devices", (string keyword, FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Devices).Where(Keyword(keyword, "name", "comCode", "deviceType")).Select(DeviceBrif)));
            });

            app.MapGet("/api/v1/devices/page", (int? pageIndex, int? pageSize, string keyword, FarmState state) =>
            {
                lock (state.Lock)
                    return Page(Rows(state.Devices).Where(Keyword(keyword, "name", "comCode", "deviceType")).Select(IotDevice), pageIndex ?? 1, pageSize ?? 10);
            });

            app.MapGet("/api/v1/devices/map-devices", (string groupPath, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Devices).Where(d => InGroup(d, groupPath)).Select(d =>
                    {
                        var row = Pick(d, "id", "name", "comCode", "lng", "lat", "typeId", "deviceType", "status");
                        row["cameraId"] = Str(d["cameraId"]);
                        return row;
                    });
                    return Ok(Array(rows));
                }
            });

            app.MapGet("/api/v1/devices/{id:int}", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    return d == null ? Fail("设备不存在") : Ok(IotDevice(d));
                }
            });

            app.MapGet("/api/v1/devices/{id:int}/points", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    return d == null ? Fail("设备不存在") : Ok(Array(PointsOf(state, d).Select(IotPoint)));
                }
            });

            // 网关下的子设备（PComCode 为网关编码）
            app.MapGet("/api/v1/devices/{id:int}/children/page", (int id, int? pageIndex, int? pageSize, string where, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    if (d == null)
                        return Fail("设备不存在");
                    var rows = Rows(state.Devices).Where(c => (string)c["pComCode"] == (string)d["comCode"]).Where(Where(where));
                    return Page(rows.Select(IotDevice), pageIndex ?? 1, pageSize ?? 10);
                }
            });

            app.MapGet("/api/v1/devices/{id:int}/device-type-groups/{group:int}/devices", (int id, int group, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    if (d == null)
                        return Fail("设备不存在");
                    var rows = Rows(state.Devices).Where(c => (string)c["pComCode"] == (string)d["comCode"] && (int?)TypeOf(state, c)?["typeGroup"] == group);
                    return Ok(Array(rows.Select(DeviceBrif)));
                }
            });

            app.MapGet("/api/v1/devices/{id:int}/status-records/page", (int id, int? pageIndex, int? pageSize, string startTime, string endTime, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("statusRecords")).Where(r => (int)r["deviceId"] == id && InRange((string)r["createTime"], startTime, endTime))
                        .OrderByDescending(r => (string)r["createTime"], StringComparer.Ordinal)
                        .Select(r => Pick(r, "name", "content", "color", "deviceId", "createTime", "status"));
                    return Page(rows, pageIndex ?? 1, pageSize ?? 10);
                }
            });

            app.MapGet("/api/v1/devices/{id:int}/location", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    return d == null ? Fail("设备不存在") : Ok(Pick(d, "lng", "lat", "address"));
                }
            });

            app.MapPut("/api/v1/devices/{id:int}/location", async (int id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null || Dbl(body, "Lng") == null || Dbl(body, "Lat") == null)
                    return Results.BadRequest();
                return Change(state, state.Devices, id.ToString(CultureInfo.InvariantCulture), "设备不存在", d =>
                {
                    d["lng"] = Dbl(body, "Lng");
                    d["lat"] = Dbl(body, "Lat");
                    d["address"] = Str(body, "Address") ?? "";
                    return null;
                });
            });

            // 扫码添加设备：编码不能重复
            app.MapPost("/api/v1/devices/scan", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var comCode = Str(body, "comCode");
                int typeId = Int(body, "typeId") ?? -1;
                if (string.IsNullOrWhiteSpace(comCode))
                    return Fail("请输入设备编码");
                lock (state.Lock)
                {
                    if (Rows(state.Devices).Any(d => string.Equals((string)d["comCode"], comCode.Trim(), StringComparison.OrdinalIgnoreCase)))
                        return Fail("设备已存在");
                    var type = state.Find(state.Table("deviceTypes"), typeId.ToString(CultureInfo.InvariantCulture));
                    if (type == null)
                        return Fail("设备类型不存在");
                    var parent = state.Find(state.Devices, Str(body, "parentId") ?? "");
                    int id = (int)state.NextId();
                    var device = new JsonObject
                    {
                        ["id"] = id, ["name"] = (string)type["name"] + comCode.Trim(), ["comCode"] = comCode.Trim(), ["model"] = (string)type["name"],
                        ["deviceType"] = (string)type["name"], ["typeId"] = typeId, ["status"] = 1, ["cycle"] = 300, ["lastTime"] = "",
                        ["protocol"] = Str(body, "protocol") ?? "", ["image"] = (string)type["image"], ["power"] = 0, ["signal"] = 0, ["isNetwork"] = true,
                        ["orderNo"] = id, ["pComCode"] = (string)parent?["comCode"] ?? "", ["cameraId"] = 0, ["templetId"] = (int)type["templetId"],
                        ["linkUrl"] = "", ["createTime"] = Now(), ["groupPath"] = Str(body, "groupPath") ?? "", ["landId"] = null,
                        ["lng"] = 0.0, ["lat"] = 0.0, ["address"] = ""
                    };
                    state.Devices.Add(device);
                    return Ok(DeviceBrif(device));
                }
            });

            app.MapPut("/api/v1/devices/{id:int}", async (int id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                return Change(state, state.Devices, id.ToString(CultureInfo.InvariantCulture), "设备不存在", d =>
                {
                    var name = Str(body, "Name");
                    if (string.IsNullOrWhiteSpace(name))
                        return "请输入设备名称";
                    d["name"] = name.Trim();
                    var path = Str(body, "GroupPath");
                    if (!string.IsNullOrEmpty(path))
                        d["groupPath"] = path;
                    d["orderNo"] = Int(body, "OrderNo") ?? (int)d["orderNo"];
                    return null;
                });
            });

            MapDeviceField(app, "name", "Value", (d, body) =>
            {
                var name = Str(body, "Value");
                if (string.IsNullOrWhiteSpace(name))
                    return "请输入设备名称";
                d["name"] = name.Trim();
                return null;
            });
            MapDeviceField(app, "cycle", "Value", (d, body) =>
            {
                var cycle = Int(body, "Value");
                if (cycle == null || cycle < 1)
                    return "采集周期无效";
                d["cycle"] = cycle;
                return null;
            });
            MapDeviceField(app, "model", "model", (d, body) =>
            {
                d["model"] = Str(body, "model") ?? "";
                return null;
            });
            MapDeviceField(app, "network", "Value", (d, body) =>
            {
                var enabled = Bool(body, "Value");
                if (enabled == null)
                    return "参数无效";
                d["isNetwork"] = enabled;
                return null;
            });
            // 自动任务：设备收下任务后，按 autoTask.points（模式、参数1、参数2 的点位）上报新值，推送给 app
            app.MapPut("/api/v1/devices/{id:int}/auto-task", async (int id, HttpContext context, FarmState state, IHubContext<MessageHub> hub) =>
            {
                var body = await ReadInput(context.Request);
                if (body == null || Field(body, "Status") == null)
                    return Results.BadRequest();
                var values = new[] { Int(body, "Status") ?? 0, Dbl(body, "Param1") ?? 0, Dbl(body, "Param2") ?? 0 };
                JsonArray points = null;
                var result = Change(state, state.Devices, id.ToString(CultureInfo.InvariantCulture), "设备不存在", d =>
                {
                    points = d["autoTask"]?["points"] as JsonArray;
                    d["autoTask"] = new JsonObject
                    {
                        ["status"] = Int(body, "Status"), ["param1"] = Dbl(body, "Param1") ?? 0, ["param2"] = Dbl(body, "Param2") ?? 0, ["param3"] = Dbl(body, "Param3") ?? 0,
                        ["points"] = points?.DeepClone()
                    };
                    return null;
                });
                for (int i = 0; points != null && i < points.Count && i < values.Length; i++)
                {
                    var report = state.Report((long)points[i], values[i].ToString(CultureInfo.InvariantCulture), DateTime.Now);
                    if (report != null)
                        await MessageHub.Push(hub, report);
                }
                return result;
            });

            // 删除设备及其点位
            app.MapDelete("/api/v1/devices/{id:int}", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    if (d == null)
                        return Fail("设备不存在");
                    foreach (var p in PointsOf(state, d).ToList())
                        state.Points.Remove(p);
                    state.Devices.Remove(d);
                    return Ok();
                }
            });

            app.MapGet("/api/v1/devices/tz-gateways/{id:int}/roundings", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("roundPlans")).Where(r => (int)r["gatewayId"] == id).Select(r => RoundingTS(state, r));
                    return Ok(Array(rows));
                }
            });
            #endregion

            #region 网关
            app.MapGet("/api/v1/gateways/{id:int}/net-card", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    return d == null ? Fail("设备不存在") : Ok(JsonValue.Create((string)d["simCard"]?["iccid"]));
                }
            });

            // 物联网卡流量（卡商接口的形状）：{agencyCode, iccid, sign}，按 iccid 给出设备的卡
            app.MapPost("/facade/singleGprsInfoQueryIccid", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                var iccid = body == null ? null : Str(body, "iccid");
                lock (state.Lock)
                {
                    var card = Rows(state.Devices).Select(d => d["simCard"] as JsonObject).FirstOrDefault(c => c != null && iccid != null && (string)c["iccid"] == iccid);
                    if (card == null)
                        return Json(new JsonObject { ["requestCode"] = "1", ["requestMsg"] = "物联网卡不存在" });
                    var map = (JsonObject)card.DeepClone();
                    map["remainGprs"] = Math.Max(0, (double)card["totalGprs"] - (double)card["useGprs"]);
                    return Json(new JsonObject { ["requestCode"] = "0", ["requestMsg"] = "查询成功", ["resultMap"] = map });
                }
            });

            // 重启成功的应答不带 msg（BasicInfoPage 在 Msg 为 null 时提示成功）
            app.MapPut("/api/v1/gateways/{id:int}/restart", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    if (d == null)
                        return Fail("设备不存在");
                    if (((int)d["status"] & 1) == 1)
                        return Fail("设备不在线");
                    d["lastTime"] = Now();
                    return Json(new JsonObject { ["status"] = 0 });
                }
            });

            // TZ 子设备：所在网关、信号、电量
            app.MapGet("/api/v1/gateways/devices/{id:int}/device-info", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    if (d == null)
                        return Fail("设备不存在");
                    // 设备上报的频点、通道、电量、版本、温度（未上报过的设备只有在线状态、网关和信号）
                    var row = (JsonObject)d["tzInfo"]?.DeepClone() ?? new JsonObject();
                    row["isOnline"] = ((int)d["status"] & 1) == 0;
                    row["gatewayMac"] = (string)d["pComCode"];
                    row["signal"] = (int)d["signal"];
                    return Ok(row);
                }
            });

            app.MapGet("/api/v1/gateways/{id:int}/gateway-info", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    if (d == null)
                        return Fail("设备不存在");
                    if (d["frePoints"] is not JsonArray fre)
                        return Fail("设备不是网关");
                    return Ok(new JsonObject
                    {
                        ["isOnline"] = ((int)d["status"] & 1) == 0, ["frePoint1"] = (int)fre[0], ["frePoint2"] = (int)fre[1], ["frePoint3"] = (int)fre[2], ["frePoint4"] = (int)fre[3],
                        ["version"] = (string)d["version"], ["netCard"] = (string)d["simCard"]?["iccid"]
                    });
                }
            });

            app.MapPut("/api/v1/gateways/{id:int}/frepoints", async (int id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var d = state.Find(state.Devices, id.ToString(CultureInfo.InvariantCulture));
                    if (d == null)
                        return Fail("设备不存在");
                    var fre = new int[4];
                    for (int i = 0; i < 4; i++)
                    {
                        fre[i] = Int(body, "frePoint" + (i + 1)) ?? -1;
                        if (fre[i] < 0)
                            return Fail("频点无效");
                    }
                    d["frePoints"] = new JsonArray(fre.Select(f => (JsonNode)f).ToArray());
                    return Ok(new JsonArray(new JsonObject { ["frePoint1"] = fre[0], ["frePoint2"] = fre[1], ["frePoint3"] = fre[2], ["frePoint4"] = fre[3] }));
                }
            });
            #endregion
        }

        /// <summary>PUT api/v1/devices/{id}/{field}：JSON 或表单，change 返回拒绝原因或 null。</summary>
        private static void MapDeviceField(WebApplication app, string field, string required, Func<JsonObject, JsonObject, string> change)
        {
            app.MapPut("/api/v1/devices/{id:int}/" + field, async (int id, HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                if (body == null || Field(body, required) == null)
                    return Results.BadRequest();
                return Change(state, state.Devices, id.ToString(CultureInfo.InvariantCulture), "设备不存在", d => change(d, body));
            });
        }
    }
}
