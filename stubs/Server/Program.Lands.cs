// Stand-in for the AgriIot cloud: lands (fields), their points, and land transfer.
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
        private static readonly string[] LandInputFields = { "name", "liabler", "crop", "variety", "amount", "plantTime", "predictYield", "area", "soilType",
            "waterType", "lowHumi", "highHumi", "highTemp", "lowTemp", "lowEc", "highEc", "region", "category", "groupPath", "orderNo" };

        private static string GroupName(FarmState state, JsonObject row) =>
            (string)Rows(state.Groups).FirstOrDefault(g => (string)g["groupPath"] == (string)row["groupPath"])?["name"] ?? "";

        /// <summary>地块的点位：田块上设备的点位，加上地块里登记的点位。</summary>
        private static IEnumerable<JsonObject> LandPoints(FarmState state, JsonObject land)
        {
            var listed = (land["points"] as JsonArray ?? new JsonArray()).Select(n => n.ToString()).ToHashSet();
            var devices = Rows(state.Devices).Where(d => d["landId"]?.ToString() == land["id"].ToString()).Select(d => d["id"].ToString()).ToHashSet();
            return Rows(state.Points).Where(p => listed.Contains(p["id"].ToString()) || devices.Contains(p["deviceId"].ToString()));
        }

        // 提交的地块：名称必填，面积不能为负；点位只记 id
        private static string ApplyLand(FarmState state, JsonObject land, JsonObject body)
        {
            var name = Str(body, "Name");
            if (string.IsNullOrWhiteSpace(name))
                return "请输入地块名称";
            if ((Dbl(body, "Area") ?? 0) < 0)
                return "面积无效";
            foreach (var field in LandInputFields)
            {
                var value = Field(body, field);
                if (value != null)
                    land[field] = value.DeepClone();
            }
            land["name"] = name.Trim();
            if (Field(body, "Points") is JsonArray points)
                land["points"] = new JsonArray(points.OfType<JsonObject>().Select(p => (JsonNode)(long)Dbl(Field(p, "Id"))).ToArray());
            return null;
        }

        private static void MapLands(WebApplication app)
        {
            app.MapGet("/api/v1/lands", (string groupPath, int? status, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Lands).Where(l => InGroup(l, groupPath) && (status is null or < 0 || (int)l["status"] == status))
                        .OrderBy(l => (int)l["orderNo"])
                        .Select(l => Pick(l, "id", "name", "crop", "area", "soilType", "waterType", "status", "groupPath", "highHumi", "createTime"));
                    return Ok(Array(rows));
                }
            });

            app.MapGet("/api/v1/lands/map-lands", (string groupPath, int? status, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Lands).Where(l => InGroup(l, groupPath) && (status is null or < 0 || (int)l["status"] == status))
                        .OrderBy(l => (int)l["orderNo"])
                        .Select(l =>
                        {
                            var row = Pick(l, "id", "name", "region", "status", "groupPath", "soilType", "crop", "area", "altitude");
                            row["groupName"] = GroupName(state, l);
                            return row;
                        });
                    return Ok(Array(rows));
                }
            });

            app.MapGet("/api/v1/lands/point-identities", (FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Points).Select(p => Identity(state, p))));
            });

            app.MapGet("/api/v1/lands/{id}", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var land = state.Find(state.Lands, id);
                    if (land == null)
                        return Fail("地块不存在");
                    var row = Pick(land, "name", "liabler", "crop", "area", "variety", "amount", "plantTime", "predictYield", "soilType", "waterType",
                        "lowHumi", "highHumi", "highTemp", "lowTemp", "lowEc", "highEc", "region", "groupPath", "orderNo");
                    row["points"] = Array(LandPoints(state, land).Select(p => Identity(state, p)));
                    return Ok(row);
                }
            });

            app.MapGet("/api/v1/lands/{id}/device-points", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var land = state.Find(state.Lands, id);
                    return land == null ? Fail("地块不存在") : Ok(Array(LandPoints(state, land).Select(p => DevicePoint(state, p))));
                }
            });

            app.MapPost("/api/v1/lands", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var land = new JsonObject
                    {
                        ["id"] = state.NextId().ToString(CultureInfo.InvariantCulture), ["status"] = 0, ["altitude"] = 0, ["description"] = "", ["color"] = "#23AC38",
                        ["createTime"] = Now(), ["orderNo"] = state.Lands.Count + 1, ["points"] = new JsonArray(), ["vipId"] = 0, ["vipName"] = "", ["vipPhone"] = ""
                    };
                    var refused = ApplyLand(state, land, body);
                    if (refused != null)
                        return Fail(refused);
                    if (Rows(state.Lands).Any(l => (string)l["name"] == (string)land["name"]))
                        return Fail("地块名称已存在");
                    state.Lands.Add(land);
                    return Ok();
                }
            });

            app.MapPut("/api/v1/lands/{id}", async (string id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                return Change(state, state.Lands, id, "地块不存在", land => ApplyLand(state, land, body));
            });

            app.MapDelete("/api/v1/lands/{id}", (string id, FarmState state) => Remove(state, state.Lands, id, "地块不存在"));

            MapLandField(app, "name", "name", v => string.IsNullOrWhiteSpace(v) ? "请输入地块名称" : null);
            MapLandField(app, "crop", "crop", v => null);
            MapLandField(app, "area", "area", v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d >= 0 ? null : "面积无效");
            MapLandField(app, "altitude", "altitude", v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _) ? null : "海拔无效");
            MapLandField(app, "soil-type", "soilType", v => null);
            MapLandField(app, "description", "description", v => null);

            // 土地流转
            app.MapGet("/api/v1/land-convers", (string where, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Lands).Where(Where(where)).Select(l =>
                    {
                        var row = Pick(l, "id", "name", "crop", "region", "area", "color", "soilType", "waterType", "lowHumi", "highHumi", "orderNo", "status",
                            "variety", "amount", "plantTime", "predictYield", "liabler", "lowTemp", "highTemp", "vipId", "vipName", "vipPhone");
                        row["strStatus"] = (int)l["status"] == 1 ? "灌溉中" : "正常";
                        row["companyId"] = 1;
                        row["createdTime"] = l["createTime"]?.DeepClone();
                        foreach (var name in new[] { "lowEc", "lowEC" })
                            row[name] = l["lowEc"]?.DeepClone();
                        foreach (var name in new[] { "highEc", "highEC" })
                            row[name] = l["highEc"]?.DeepClone();
                        return row;
                    });
                    return Ok(Array(rows));
                }
            });
        }

        /// <summary>PUT api/v1/lands/{id}/{path}：表单字段 field 写入地块的同名字段；check 返回拒绝原因或 null。</summary>
        private static void MapLandField(WebApplication app, string path, string field, Func<string, string> check)
        {
            app.MapPut("/api/v1/lands/{id}/" + path, async (string id, HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                var value = body == null ? null : Str(body, field);
                if (value == null)
                    return Results.BadRequest();
                return Change(state, state.Lands, id, "地块不存在", land =>
                {
                    var refused = check(value);
                    if (refused != null)
                        return refused;
                    land[field] = field is "area" or "altitude"
                        ? JsonValue.Create(double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture))
                        : JsonValue.Create(value.Trim());
                    return null;
                });
            });
        }
    }
}
