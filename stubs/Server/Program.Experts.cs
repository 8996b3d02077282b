// Stand-in for the AgriIot cloud: the expert system (/api/edms/v1): crops, experts, questions, orders, videos, plants,
// their growth periods and farm tasks, and the disaster library.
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
        private static JsonObject ExpertOf(JsonObject e)
        {
            var row = (JsonObject)e.DeepClone();
            row.Remove("cropIds");
            row["strSex"] = (int)e["sex"] == 0 ? "男" : "女";
            return row;
        }

        private static void MapExperts(WebApplication app)
        {
            app.MapGet("/api/edms/v1/crops", (string key, FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("crops")).Where(c => Contains(c, key, "name"))));
            });

            app.MapGet("/api/edms/v1/experts/page", (int? pageIndex, int? pageSize, string key, FarmState state) =>
            {
                lock (state.Lock)
                    return Page(Rows(state.Table("experts")).Where(e => Contains(e, key, "name", "title", "unit", "major")).Select(ExpertOf), pageIndex ?? 1, pageSize ?? 10);
            });

            app.MapGet("/api/edms/v1/experts/{id}", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var e = state.Find(state.Table("experts"), id);
                    return e == null ? Fail("专家不存在") : Ok(ExpertOf(e));
                }
            });

            // 我的提问：当前用户在某作物下的问题，新的在前
            app.MapGet("/api/edms/v1/questions/page", (int? pageIndex, int? pageSize, string cropId, HttpContext context, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var account = (string)CurrentUser(context)["account"];
                    var rows = Rows(state.Table("questions")).Where(q => (string)q["user"] == account && (string.IsNullOrEmpty(cropId) || (string)q["cropId"] == cropId))
                        .OrderByDescending(q => (string)q["askTime"], StringComparer.Ordinal)
                        .Select(q => Pick(q, "id", "expert", "asking", "photo", "askTime", "answer", "answerTime", "status"));
                    return Page(rows, pageIndex ?? 1, pageSize ?? 10);
                }
            });

            app.MapPost("/api/edms/v1/questions", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var asking = Str(body, "Asking");
                if (string.IsNullOrWhiteSpace(asking))
                    return Fail("请输入问题");
                lock (state.Lock)
                {
                    if (state.Find(state.Table("crops"), Str(body, "CropId") ?? "") == null)
                        return Fail("作物不存在");
                    var expert = state.Find(state.Table("experts"), Str(body, "ExpertId") ?? "");
                    if (expert == null)
                        return Fail("专家不存在");
                    state.Table("questions").Add(new JsonObject
                    {
                        ["id"] = "q" + state.NextId().ToString(CultureInfo.InvariantCulture), ["cropId"] = Str(body, "CropId"), ["expertId"] = (string)expert["id"],
                        ["expert"] = (string)expert["name"], ["asking"] = asking.Trim(), ["photo"] = Str(body, "Photo") ?? "", ["askTime"] = Now(), ["answer"] = "",
                        ["answerTime"] = "", ["status"] = 0, ["user"] = (string)CurrentUser(context)["account"]
                    });
                    return Ok();
                }
            });

            app.MapDelete("/api/edms/v1/questions/{id}", (string id, FarmState state) => Remove(state, state.Table("questions"), id, "问题不存在"));

            // 预约专家：时间段有效
            app.MapPost("/api/edms/v1/orders", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var start = ParseTime(Str(body, "StartTime"));
                var end = ParseTime(Str(body, "EndTime"));
                if (start == null || end == null || end < start)
                    return Fail("预约时间无效");
                if (string.IsNullOrWhiteSpace(Str(body, "Content")))
                    return Fail("请输入预约内容");
                lock (state.Lock)
                {
                    if (state.Find(state.Table("experts"), Str(body, "ExpertId") ?? "") == null)
                        return Fail("专家不存在");
                    var order = new JsonObject
                    {
                        ["id"] = "o" + state.NextId().ToString(CultureInfo.InvariantCulture), ["createTime"] = Now(), ["user"] = (string)CurrentUser(context)["account"]
                    };
                    foreach (var name in new[] { "cropId", "expertId", "content", "startTime", "endTime" })
                        order[name] = Str(body, name);
                    state.Table("orders").Add(order);
                    return Ok();
                }
            });

            app.MapGet("/api/edms/v1/videos/published/page", (int? pageIndex, int? pageSize, string cropId, string keyword, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("expertVideos")).Where(v => (bool?)v["published"] != false && (string.IsNullOrEmpty(cropId) || (string)v["cropId"] == cropId)
                        && Contains(v, keyword, "title", "subTitle", "expert"))
                        .OrderByDescending(v => (string)v["createTime"], StringComparer.Ordinal)
                        .Select(v =>
                        {
                            var row = Pick(v, "id", "title", "subTitle", "expert", "expertId", "url", "createTime");
                            row["createdTime"] = (string)v["createTime"];
                            return row;
                        });
                    return Page(rows, pageIndex ?? 1, pageSize ?? 10);
                }
            });

            app.MapGet("/api/edms/v1/plants", (string keyword, FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("plants")).Where(p => Contains(p, keyword, "name", "variety", "model")).Select(p =>
                    {
                        var row = (JsonObject)p.DeepClone();
                        row.Remove("landId");
                        return row;
                    })));
            });

            // 当前生育期：指标带上点位的当前值，低于下限为 1，高于上限为 2
            app.MapGet("/api/edms/v1/plants/{id}/current-period", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    if (state.Find(state.Table("plants"), id) == null)
                        return Fail("种植不存在");
                    var period = Rows(state.Table("periods")).FirstOrDefault(p => (string)p["plantId"] == id);
                    if (period == null)
                        return Fail("暂无生育期");
                    var row = Pick(period, "id", "name", "range", "cropImage");
                    row["features"] = new JsonArray((period["features"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(f =>
                    {
                        var feature = (JsonObject)f.DeepClone();
                        var point = state.Find(state.Points, f["pointId"].ToString());
                        var value = Dbl(point?["value"]);
                        feature["value"] = Str(point?["value"]) ?? "";
                        feature["updateTime"] = Str(point?["updateTime"]) ?? "";
                        feature["status"] = value < (double)f["low"] ? 1 : value > (double)f["high"] ? 2 : 0;
                        return (JsonNode)feature;
                    }).ToArray());
                    return Ok(row);
                }
            });

            app.MapGet("/api/edms/v1/periods/{id}/farm-tasks", (string id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var period = state.Find(state.Table("periods"), id);
                    return period == null ? Fail("生育期不存在") : Ok(Array((period["farmTasks"] as JsonArray ?? new JsonArray())));
                }
            });

            app.MapGet("/api/edms/v1/disasters/page", (int? pageIndex, int? pageSize, string cropId, int? category, string keyword, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("disasters")).Where(d => (string.IsNullOrEmpty(cropId) || (string)d["cropId"] == cropId)
                        && (category is null or < 0 || (int)d["category"] == category) && Contains(d, keyword, "name", "feature", "content"))
                        .Select(d =>
                        {
                            var row = (JsonObject)d.DeepClone();
                            row.Remove("cropId");
                            return row;
                        });
                    return Page(rows, pageIndex ?? 1, pageSize ?? 10);
                }
            });
        }
    }
}
