// Stand-in for the AgriIot cloud: the farm's state, kept in memory and seeded from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;

namespace AgriIot.Server
{
    /// <summary>What a point report changed: the point's push message and, when a limit was crossed, the new alarm.</summary>
    public sealed class PointReport
    {
        public string Method { get; init; }
        public JsonObject Message { get; init; }
        public JsonObject Alarm { get; init; }
        public JsonObject Status { get; init; }
    }

    public sealed class FarmState
    {
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly object m_lock = new object();
        private readonly Dictionary<string, JsonObject> m_tokens = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, JsonArray> m_tables = new Dictionary<string, JsonArray>(StringComparer.OrdinalIgnoreCase);
        private int m_alarmSeq;
        private long m_seq = 10000;

        public JsonArray Users { get; }
        public JsonArray Groups { get; }
        public JsonArray Lands { get; }
        public JsonArray Devices { get; }
        public JsonArray Points { get; }
        public JsonArray Alarms { get; }
        public JsonArray Modules { get; }
        public JsonObject Weather { get; }

        public object Lock => m_lock;

        public FarmState(JsonObject seed)
        {
            foreach (var pair in seed)
            {
                if (pair.Value is JsonArray rows)
                    m_tables[pair.Key] = rows;
            }
            Users = Array(seed, "users");
            Groups = Array(seed, "groups");
            Lands = Array(seed, "lands");
            Devices = Array(seed, "devices");
            Points = Array(seed, "points");
            Alarms = Array(seed, "alarms");
            Modules = Array(seed, "modules");
            Weather = seed["weather"] as JsonObject ?? new JsonObject();
            m_alarmSeq = Alarms.Count;
        }

        public static FarmState Load(string path)
        {
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            // 种子里的日期可写成 {d}、{d-3}、{d+1}：按今天推算，数据总是“最近”的
            var text = Regex.Replace(File.ReadAllText(path), @"\{d([+-]\d+)?\}", m =>
                DateTime.Today.AddDays(m.Groups[1].Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 0)
                    .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            return new FarmState(JsonNode.Parse(text, null, options).AsObject());
        }

        /// <summary>The seed's list of that name (created empty when the seed has none).</summary>
        public JsonArray Table(string name)
        {
            lock (m_lock)
            {
                if (!m_tables.TryGetValue(name, out var rows))
                    m_tables[name] = rows = new JsonArray();
                return rows;
            }
        }

        /// <summary>A new id, larger than every id in the seed.</summary>
        public long NextId() => System.Threading.Interlocked.Increment(ref m_seq);

        private static JsonArray Array(JsonObject seed, string name) => seed[name] as JsonArray ?? new JsonArray();

        /// <summary>Checks the account and returns a new token, or null.</summary>
        public string Login(string account, string password)
        {
            lock (m_lock)
            {
                var user = Users.OfType<JsonObject>().FirstOrDefault(u =>
                    (string)u["account"] == account && (string)u["password"] == password);
                if (user == null)
                    return null;
                var token = Guid.NewGuid().ToString("N");
                m_tokens[token] = user;
                return token;
            }
        }

        public JsonObject UserOfToken(string token)
        {
            if (string.IsNullOrEmpty(token))
                return null;
            lock (m_lock)
                return m_tokens.TryGetValue(token, out var user) ? user : null;
        }

        public JsonObject Find(JsonArray items, string id)
        {
            return items.OfType<JsonObject>().FirstOrDefault(i => i["id"]?.ToString() == id);
        }

        /// <summary>Alarms not yet handled: 2 = unhandled, 3 = acknowledged.</summary>
        public JsonArray RealTimeAlarms()
        {
            lock (m_lock)
            {
                var rows = Alarms.OfType<JsonObject>()
                    .Where(a => (int)a["status"] == 0 || (int)a["status"] == 1)
                    .OrderByDescending(a => (string)a["alarmTime"], StringComparer.Ordinal)
                    .Select(a => a.DeepClone());
                return new JsonArray(rows.ToArray());
            }
        }

        /// <summary>Sets a point's value (a report from the field or a command from the app).</summary>
        /// <returns>null when there is no such point or the value is not a number.</returns>
        public PointReport Report(long pointId, string value, DateTime now)
        {
            lock (m_lock)
            {
                var point = Find(Points, pointId.ToString(CultureInfo.InvariantCulture));
                if (point == null || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                    return null;
                bool digital = (int?)point["signalType"] == 0;
                if (digital && number != 0 && number != 1)
                    return null;
                double.TryParse((string)point["value"], NumberStyles.Float, CultureInfo.InvariantCulture, out var old);
                var text = digital ? ((int)number).ToString(CultureInfo.InvariantCulture) : value.Trim();
                point["value"] = text;
                var time = now.ToString(TimeFormat, CultureInfo.InvariantCulture);
                point["updateTime"] = time;
                var owner = Find(Devices, point["deviceId"].ToString());
                if (owner != null)
                    owner["lastTime"] = time;

                var message = new JsonObject
                {
                    ["deviceId"] = (int)point["deviceId"],
                    ["pointId"] = (int)point["id"],
                    ["time"] = time
                };
                if (digital)
                    message["value"] = (int)number;
                else
                    message["value"] = text;

                return new PointReport
                {
                    Method = digital ? "OnDigital" : "OnAnalog",
                    Message = message,
                    Alarm = CheckLimits(point, old, number, now),
                    Status = digital ? LandStatus(point) : null
                };
            }
        }

        // 开关量变化后田块的灌溉状态：田块上任一开关打开即为 1
        private JsonObject LandStatus(JsonObject point)
        {
            var device = Find(Devices, point["deviceId"].ToString());
            var landId = device?["landId"];
            if (landId == null)
                return null;
            var deviceIds = Devices.OfType<JsonObject>()
                .Where(d => d["landId"]?.ToString() == landId.ToString())
                .Select(d => d["id"].ToString()).ToHashSet();
            bool open = Points.OfType<JsonObject>().Any(p => (int?)p["signalType"] == 0 && (int?)p["rwMode"] == 1
                && deviceIds.Contains(p["deviceId"].ToString()) && (string)p["value"] == "1");
            var land = Find(Lands, landId.ToString());
            if (land != null)
                land["status"] = open ? 1 : 0;
            return new JsonObject { ["source"] = "land", ["id"] = landId.ToString(), ["value"] = open ? 1 : 0 };
        }

        // 越限报警：只在数值从限内越到限外时产生一条未处理报警
        private JsonObject CheckLimits(JsonObject point, double old, double value, DateTime now)
        {
            double? high = (double?)point["alarmHigh"];
            double? low = (double?)point["alarmLow"];
            string kind = null;
            double limit = 0;
            if (high.HasValue && value > high.Value && !(old > high.Value))
            {
                kind = "上限";
                limit = high.Value;
            }
            else if (low.HasValue && value < low.Value && !(old < low.Value))
            {
                kind = "下限";
                limit = low.Value;
            }
            if (kind == null)
                return null;

            var device = Find(Devices, point["deviceId"].ToString());
            string unit = (string)point["unit"] ?? "";
            string pointName = (string)point["name"];
            string number = value.ToString(CultureInfo.InvariantCulture);
            var alarm = new JsonObject
            {
                ["id"] = $"a-{++m_alarmSeq:D4}",
                ["alarmTime"] = now.ToString(TimeFormat, CultureInfo.InvariantCulture),
                ["category"] = 2,
                ["type"] = 3,
                ["level"] = 3,
                ["name"] = $"{pointName}超{kind}",
                ["source"] = $"{point["deviceId"]}:{point["id"]}",
                ["content"] = $"{(string)device?["name"]}{pointName}{number}{unit}，{(kind == "上限" ? "超过" : "低于")}{kind}{limit.ToString(CultureInfo.InvariantCulture)}{unit}",
                ["status"] = 0,
                ["acker"] = "",
                ["ackTime"] = null
            };
            Alarms.Add(alarm);
            return (JsonObject)alarm.DeepClone();
        }
    }
}
