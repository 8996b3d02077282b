// Stand-in for the AgriIot cloud: points, their values and history.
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
        /// <summary>
        /// 点位的历史值：从当前值推算的整点记录（模拟量围绕当前值按日变化，开关量白天开、夜里关），不晚于现在。
        /// 跨度超过 31 天时每 6 小时一条。
        /// </summary>
        private static IEnumerable<(DateTime Time, double Value)> History(JsonObject point, DateTime start, DateTime end)
        {
            var now = DateTime.Now;
            if (end > now)
                end = now;
            double.TryParse(Str(point["value"]), NumberStyles.Float, CultureInfo.InvariantCulture, out var current);
            bool digital = (int?)point["signalType"] == 0;
            long seed = (long)point["id"];
            var step = (end - start).TotalDays > 31 ? TimeSpan.FromHours(6) : TimeSpan.FromHours(1);
            for (var t = new DateTime(start.Year, start.Month, start.Day, start.Hour, 0, 0); t <= end; t += step)
            {
                if (t < start)
                    continue;
                double value;
                if (digital)
                    value = t.Hour >= 6 && t.Hour < 18 && (t.Day + seed) % 2 == 0 ? 1 : 0;
                else
                    value = Math.Round(current * (1 + 0.15 * Math.Sin((t.Hour - 8 + seed % 5) / 24.0 * 2 * Math.PI)), 2);
                yield return (t, value);
            }
        }

        private static (DateTime Start, DateTime End) Span(string startDate, string endDate)
        {
            var start = ParseTime(startDate) ?? DateTime.Today;
            var end = ParseTime(endDate) ?? DateTime.Now;
            if (endDate != null && endDate.Trim().Length <= 10)
                end = end.AddDays(1).AddTicks(-1);
            return (start, end);
        }

        private static void MapPoints(WebApplication app)
        {
            app.MapGet("/api/v1/points", (string keyword, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Points).Select(p => DevicePoint(state, p)).Where(p => Contains(p, keyword, "name", "deviceName", "deviceCode"));
                    return Ok(Array(rows));
                }
            });

            // 可控制的点位（可写的开关量）
            app.MapGet("/api/v1/points/control-identities", (string keyword, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Points).Where(p => (int)p["signalType"] == 0 && (int)p["rwMode"] == 1)
                        .Select(p => Identity(state, p)).Where(p => Contains(p, keyword, "name", "deviceName", "deviceCode"));
                    return Ok(Array(rows));
                }
            });

            app.MapGet("/api/v1/points/{id:long}/value", (long id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var p = state.Find(state.Points, id.ToString(CultureInfo.InvariantCulture));
                    return p == null ? Fail("点位不存在") : Ok(JsonValue.Create(Str(p["value"])));
                }
            });

            app.MapGet("/api/v1/points/{id:long}/history", (long id, string startDate, string endDate, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var p = state.Find(state.Points, id.ToString(CultureInfo.InvariantCulture));
                    if (p == null)
                        return Fail("点位不存在");
                    var (start, end) = Span(startDate, endDate);
                    if (end < start)
                        return Fail("开始时间不能晚于结束时间");
                    int n = 0;
                    var rows = History(p, start, end).Select(h => (JsonNode)new JsonObject
                    {
                        ["id"] = ++n, ["value"] = h.Value.ToString(CultureInfo.InvariantCulture), ["quality"] = 0,
                        ["time"] = h.Time.ToString(FarmState.TimeFormat, CultureInfo.InvariantCulture)
                    });
                    return Page(rows, 1, 0);
                }
            });

            // 最多六个点位的历史，按时间对齐成行 Value1..Value6
            app.MapPost("/api/v1/points/data6", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadBody(context.Request);
                if (body == null || Field(body, "Ids") is not JsonArray ids)
                    return Results.BadRequest();
                if (ids.Count == 0 || ids.Count > 6)
                    return Fail("请选择1到6个点位");
                lock (state.Lock)
                {
                    var (start, end) = Span(Str(body, "StartTime"), Str(body, "EndTime"));
                    var series = new List<Dictionary<DateTime, double>>();
                    foreach (var idNode in ids)
                    {
                        var p = state.Find(state.Points, Str(idNode));
                        if (p == null)
                            return Fail("点位不存在");
                        series.Add(History(p, start, end).ToDictionary(h => h.Time, h => h.Value));
                    }
                    var rows = series[0].Keys.OrderBy(t => t).Select(t =>
                    {
                        var row = new JsonObject();
                        for (int i = 0; i < 6; i++)
                            row["value" + (i + 1)] = i < series.Count && series[i].TryGetValue(t, out var v) ? v : 0;
                        row["time"] = t.ToString(FarmState.TimeFormat, CultureInfo.InvariantCulture);
                        return (JsonNode)row;
                    });
                    return Ok(new JsonArray(rows.ToArray()));
                }
            });
        }

    }
}
