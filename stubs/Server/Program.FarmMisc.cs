// Stand-in for the AgriIot cloud: data statistics (/api/asts/v1), farm machines and pump houses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace AgriIot.Server
{
    public static partial class Program
    {
        /// <summary>公式 "x*K"（x 为开关打开的小时数）的系数，其它写法按 1。</summary>
        private static double Factor(string formula)
        {
            var m = Regex.Match(formula ?? "", @"^\s*x\s*\*\s*([\d.]+)\s*$", RegexOptions.IgnoreCase);
            return m.Success ? double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 1;
        }

        /// <summary>统计项在 [start, end] 内开关打开的各段：(开始, 结束, 小时数)。</summary>
        private static List<(DateTime Start, DateTime End, double Hours)> Runs(FarmState state, JsonObject sts, DateTime start, DateTime end)
        {
            var runs = new List<(DateTime, DateTime, double)>();
            var point = state.Find(state.Points, sts["switchId"].ToString());
            if (point == null)
                return runs;
            DateTime? open = null;
            DateTime last = start;
            foreach (var (time, value) in History(point, start, end))
            {
                if (value == 1 && open == null)
                    open = time;
                else if (value != 1 && open != null)
                {
                    runs.Add((open.Value, time, (time - open.Value).TotalHours));
                    open = null;
                }
                last = time;
            }
            if (open != null && last > open)
                runs.Add((open.Value, last, (last - open.Value).TotalHours));
            return runs;
        }

        private static JsonObject DayValue(FarmState state, JsonObject sts, DateTime day)
        {
            var runs = Runs(state, sts, day, day.AddDays(1).AddTicks(-1));
            double hours = runs.Sum(r => r.Hours);
            return new JsonObject
            {
                ["day"] = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), ["span"] = hours.ToString("0.#", CultureInfo.InvariantCulture) + "小时",
                ["times"] = runs.Count, ["value"] = Math.Round(hours * Factor((string)sts["formula"]), 2), ["unit"] = (string)sts["unit"]
            };
        }

        private static void MapFarmMisc(WebApplication app)
        {
            #region 数据统计
            app.MapGet("/api/asts/v1/statistics", (FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("statistics")).Select(s =>
                    {
                        var row = (JsonObject)s.DeepClone();
                        row["todayValue"] = (double)DayValue(state, s, DateTime.Today)["value"];
                        return row;
                    });
                    return Ok(Array(rows));
                }
            });

            app.MapPost("/api/asts/v1/statistics", async (HttpContext context, FarmState state) =>
            {
                var body = await ReadInput(context.Request);
                if (body == null)
                    return Results.BadRequest();
                var name = Str(body, "name");
                if (string.IsNullOrWhiteSpace(name))
                    return Fail("请输入统计名称");
                lock (state.Lock)
                {
                    if (state.Find(state.Points, Str(body, "switchId") ?? "") == null)
                        return Fail("开关点位不存在");
                    var sts = new JsonObject { ["id"] = "s" + state.NextId().ToString(CultureInfo.InvariantCulture), ["name"] = name.Trim() };
                    foreach (var field in new[] { "deviceId", "pointId", "stsType", "switchId", "status" })
                        sts[field] = Int(body, field) ?? 0;
                    foreach (var field in new[] { "deviceName", "pointName", "switchName", "formula", "unit" })
                        sts[field] = Str(body, field) ?? "";
                    state.Table("statistics").Add(sts);
                    return Ok();
                }
            });

            app.MapGet("/api/asts/v1/statistics/{id}/day", (string id, string day, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var sts = state.Find(state.Table("statistics"), id);
                    if (sts == null)
                        return Fail("统计项不存在");
                    var date = ParseTime(day)?.Date ?? DateTime.Today;
                    double factor = Factor((string)sts["formula"]);
                    var rows = Runs(state, sts, date, date.AddDays(1).AddTicks(-1)).Select(r => (JsonNode)new JsonObject
                    {
                        ["startTime"] = r.Start.ToString(FarmState.TimeFormat, CultureInfo.InvariantCulture), ["endTime"] = r.End.ToString(FarmState.TimeFormat, CultureInfo.InvariantCulture),
                        ["span"] = r.Hours.ToString("0.#", CultureInfo.InvariantCulture) + "小时", ["value"] = Math.Round(r.Hours * factor, 2), ["unit"] = (string)sts["unit"]
                    });
                    return Ok(new JsonArray(rows.ToArray()));
                }
            });

            app.MapGet("/api/asts/v1/statistics/{id}/date-span", (string id, string startDay, string endDay, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var sts = state.Find(state.Table("statistics"), id);
                    if (sts == null)
                        return Fail("统计项不存在");
                    var start = ParseTime(startDay)?.Date;
                    var end = ParseTime(endDay)?.Date;
                    if (start == null || end == null || end < start || (end.Value - start.Value).TotalDays > 366)
                        return Fail("日期范围无效");
                    var rows = new JsonArray();
                    for (var d = start.Value; d <= end.Value && d <= DateTime.Today; d = d.AddDays(1))
                        rows.Add(DayValue(state, sts, d));
                    return Ok(rows);
                }
            });

            app.MapGet("/api/asts/v1/statistics/{id}/month", (string id, int year, int month, FarmState state) =>
            {
                if (month < 1 || month > 12 || year < 2000 || year > 2100)
                    return Fail("月份无效");
                lock (state.Lock)
                {
                    var sts = state.Find(state.Table("statistics"), id);
                    if (sts == null)
                        return Fail("统计项不存在");
                    var rows = new JsonArray();
                    var first = new DateTime(year, month, 1);
                    for (var d = first; d.Month == month && d <= DateTime.Today; d = d.AddDays(1))
                        rows.Add(DayValue(state, sts, d));
                    return Ok(rows);
                }
            });
            #endregion

            #region 农机
            app.MapGet("/api/v1/machines/map-machines", (FarmState state) =>
            {
                lock (state.Lock)
                    return Ok(Array(Rows(state.Table("machines")).Select(m => Pick(m, "id", "name", "plateNumber", "lat", "lng", "status"))));
            });

            app.MapGet("/api/v1/machines/{id:int}", (int id, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var m = state.Find(state.Table("machines"), id.ToString(CultureInfo.InvariantCulture));
                    return m == null ? Fail("农机不存在")
                        : Ok(Pick(m, "name", "plateNumber", "machieMode", "machineType", "simNumber", "toolWidth", "jobDepth", "driverId", "terminalModel", "groupName", "lat", "lng"));
                }
            });

            // 作业轨迹：在时间段内（不晚于现在）每 10 分钟一点，沿轨迹往返
            app.MapGet("/api/v1/machines/{plateNumber}/history", (string plateNumber, string startTime, string endTime, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var m = Rows(state.Table("machines")).FirstOrDefault(x => (string)x["plateNumber"] == plateNumber);
                    if (m == null)
                        return Fail("农机不存在");
                    var start = ParseTime(startTime);
                    var end = ParseTime(endTime);
                    if (start == null || end == null || end < start)
                        return Fail("时间无效");
                    if (end > DateTime.Now)
                        end = DateTime.Now;
                    var track = (m["track"] as JsonArray ?? new JsonArray()).OfType<JsonArray>().Select(p => ((double)p[0], (double)p[1])).ToList();
                    var rows = new JsonArray();
                    if (track.Count > 0)
                    {
                        int i = 0;
                        for (var t = start.Value; t <= end.Value && rows.Count < 2000; t = t.AddMinutes(10), i++)
                        {
                            int cycle = Math.Max(1, 2 * (track.Count - 1));
                            int k = i % cycle;
                            var (lng, lat) = track[k < track.Count ? k : cycle - k];
                            rows.Add(new JsonObject
                            {
                                ["time"] = t.ToString(FarmState.TimeFormat, CultureInfo.InvariantCulture), ["lng"] = lng.ToString(CultureInfo.InvariantCulture),
                                ["lat"] = lat.ToString(CultureInfo.InvariantCulture), ["depth"] = ((double)m["jobDepth"]).ToString(CultureInfo.InvariantCulture)
                            });
                        }
                    }
                    return Ok(rows);
                }
            });
            #endregion

            #region 泵房
            app.MapGet("/api/v1/pump-houses", (FarmState state) =>
            {
                lock (state.Lock)
                {
                    var rows = Rows(state.Table("pumpHouses")).Select(p =>
                    {
                        var row = Pick(p, "id", "name", "area", "protocol", "groupPath");
                        var device = state.Find(state.Devices, p["deviceId"].ToString());
                        // 状态：设备离线为故障(1)，有开关打开为工作(4)
                        int status = device == null || ((int)device["status"] & 1) == 1 ? 1
                            : PointsOf(state, device).Any(x => (int)x["signalType"] == 0 && (int)x["rwMode"] == 1 && Str(x["value"]) == "1") ? 4 : 0;
                        row["status"] = status;
                        return row;
                    });
                    return Ok(Array(rows));
                }
            });

            app.MapGet("/api/v1/pump-houses/{deviceId:int}/water-fertilizer-points", (int deviceId, FarmState state) =>
            {
                lock (state.Lock)
                {
                    var house = Rows(state.Table("pumpHouses")).FirstOrDefault(p => (int)p["deviceId"] == deviceId || (int)p["id"] == deviceId);
                    var device = house == null ? null : state.Find(state.Devices, house["deviceId"].ToString());
                    return device == null ? Fail("泵房不存在") : Ok(Array(PointsOf(state, device).Select(IotPoint)));
                }
            });
            #endregion
        }
    }
}
