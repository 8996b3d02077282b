// Stand-in for the AgriIot cloud: the SignalR hub that pushes point values, statuses and alarms to the app.
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace AgriIot.Server
{
    public sealed class MessageHub : Hub
    {
        public const string Path = "/hubs/message";
        public const int Ok = 0;
        public const int InvalidValue = 1;

        private readonly FarmState m_state;
        private readonly IHubContext<MessageHub> m_hub;

        public MessageHub(FarmState state, IHubContext<MessageHub> hub)
        {
            m_state = state;
            m_hub = hub;
        }

        /// <summary>The app sets a point's value (a switch, a valve): 0 when done. The field's report of the new value follows the answer, as a device's does.</summary>
        public Task<int> SetValue(long id, string value)
        {
            var report = m_state.Report(id, value, DateTime.Now);
            if (report == null)
                return Task.FromResult(InvalidValue);
            _ = Task.Run(async () =>
            {
                await Task.Delay(100);
                await Push(m_hub, report);
            });
            return Task.FromResult(Ok);
        }

        /// <summary>Sends the point's new value, the land status it changed and the alarm it raised, to every connected app (as JSON strings).</summary>
        public static async Task Push(IHubContext<MessageHub> hub, PointReport report)
        {
            await hub.Clients.All.SendAsync(report.Method, report.Message.ToJsonString(Program.JsonOptions));
            if (report.Status != null)
                await hub.Clients.All.SendAsync("OnStatus", report.Status.ToJsonString(Program.JsonOptions));
            if (report.Alarm != null)
                await hub.Clients.All.SendAsync("OnAlarm", report.Alarm.ToJsonString(Program.JsonOptions));
        }
    }
}
