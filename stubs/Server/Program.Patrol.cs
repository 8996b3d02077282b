// Stand-in for the AgriIot cloud: farm patrol tasks, their results and the crops' grow cycles.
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
        // 巡查任务状态：0 未开始 1 进行中 2 已完成
        private static readonly string[] PatrolResultFields = { "imagePath", "describe", "landId", "landName", "plantHeight", "plantWidth", "leafNum", "emeRate",
            "user", "patrolTaskId", "groupPath", "growId", "growName", "status" };

        private static string ApplyPatrolResult(FarmState state, JsonObject result, JsonObject body)
        {
            var task = state.Find(state.Table("patrolTasks"), Str(body, "PatrolTaskId") ?? "");
            if (task == null)
                return "巡查任务不存在";
            var land = state.Find(state.Lands, Str(body, "LandId") ?? "");
            if (land == null)
                return "地块不存在";
            foreach (var field in PatrolResultFields)
            {
                var value = Field(body, field);
                if (value != null)
                    result[field] = value.DeepClone();
            }
            result["landName"] = (string)land["name"];
            if (string.IsNullOrEmpty(Str(result["groupPath"])))
                result["groupPath"] = (string)land["groupPath"];
            return null;
        }

        private static void MapPatrol(WebApplication app)
        {
            app.MapGet("/api/farm/v1/patrol-tasks", (string where, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("patrolTasks")).Where(Where(where, (row, name) => Field(row, name.Substring(name.LastIndexOf('.') + 1))))
                        .OrderByDescending(t => (string)t["startTime"], StringComparer.Ordinal);
                    return Ok(Array(rows));
                }
            });

            app.MapPut("/api/farm/v1/patrol-tasks/{id:long}/status", async (long id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                var status = body == null ? null : Int(body, "Value");
                if (status == null)
                    return Results.BadRequest();
                return Change(state, state.Table("patrolTasks"), id.ToString(CultureInfo.InvariantCulture), "巡查任务不存在", task =>
                {
                    if (status < 0 || status > 2)
                        return "状态无效";
                    if ((int)task["status"] == 2)
                        return "任务已完成";
                    task["status"] = status;
                    return null;
                });
            });

            foreach (var (path, field) in new[] { ("real-start-time", "realStartTime"), ("real-end-time", "realEndTime") })
            {
                app.MapPut("/api/farm/v1/patrol-tasks/{id:long}/" + path, async (long id, HttpContext context, FarmState state) =>
                {
                    var body = await ReadBody(context.Request);
                    var time = body == null ? null : Str(body, "Value");
                    if (time == null)
                        return Results.BadRequest();
                    return Change(state, state.Table("patrolTasks"), id.ToString(CultureInfo.InvariantCulture), "巡查任务不存在", task =>
                        ParseTime(time) == null ? "时间无效" : Set(task, field, time.Trim()));
                });
            }

            // 巡查结果：PatrolTaskId=5 / PatrolTask.Id=5 / PatrolTask.Status=2（关联任务的字段）
            app.MapGet("/api/farm/v1/patrol-results", (string where, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var filter = Where(where, (row, name) =>
                    {
                        var field = name.Substring(name.LastIndexOf('.') + 1);
                        if (string.Equals(field, "Id", StringComparison.OrdinalIgnoreCase))
                            return row["patrolTaskId"];
                        return Field(state.Find(state.Table("patrolTasks"), row["patrolTaskId"].ToString()) ?? new JsonObject(), field);
                    });
                    var rows = Rows(state.Table("patrolResults")).Where(filter).OrderByDescending(r => (string)r["createdTime"], StringComparer.Ordinal);
                    return Ok(Array(rows));
                }
            });

            app.MapPost("/api/farm/v1/patrol-results", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                lock (state.Lock)
                {
                    var result = new JsonObject { ["id"] = state.NextId(), ["companyId"] = 1, ["createdTime"] = Now(), ["status"] = 0 };
                    var refused = ApplyPatrolResult(state, result, body);
                    if (refused != null)
                        return Fail(refused);
                    state.Table("patrolResults").Add(result);
                    return Ok(result.DeepClone());
                }
            });

            app.MapPut("/api/farm/v1/patrol-results/{id:long}", async (long id, HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null)
                    return Results.BadRequest();
                return Change(state, state.Table("patrolResults"), id.ToString(CultureInfo.InvariantCulture), "巡查结果不存在", result => ApplyPatrolResult(state, result, body));
            });

            app.MapDelete("/api/farm/v1/patrol-results/{id:long}", (long id, FarmState state) =>
                Remove(state, state.Table("patrolResults"), id.ToString(CultureInfo.InvariantCulture), "巡查结果不存在"));

            app.MapGet("/api/farm/v1/grow-cycles", (string where, FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("growCycles")).Where(Where(where)).Select(g => Pick(g, "id", "name", "startTime"))));
            });
        }
    }
}
