using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AgriIot.Tests
{
    /// <summary>The jobs reached from the tabs, as a user does them on the phone.</summary>
    public class JobTests : PhoneTest
    {
        [Fact]
        public void AnAlarmIsAcknowledgedThenHandled()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            var screen = phone.Run("tab 2");
            // the oldest open alarm (a-0001, yesterday's) is the last row
            int rows = int.Parse(Regex.Match(screen, @"ListView msg_listview \((\d+) rows\)").Groups[1].Value);
            phone.Run($"pick msg_listview {rows - 1}");

            screen = phone.Run("tap 确认");
            Assert.Contains("TOAST 此报警已确认！", screen);
            Assert.Equal(1, (int)Cloud.State.Find(Cloud.State.Alarms, "a-0001")["status"]);

            phone.Run("tap btn_handle");
            phone.Run("type edtValue 已开窗通风");
            screen = phone.Run("tap btnSave");
            Assert.Contains("报警状态：已处理", screen);
            var alarm = Cloud.State.Find(Cloud.State.Alarms, "a-0001");
            Assert.Equal(3, (int)alarm["status"]);
            Assert.Equal("已开窗通风", (string)alarm["handleContent"]);
        }

        [Fact]
        public void AValveIsSwitchedOnFromTheDeviceTab()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            var screen = phone.Run("pick kzl_type 0");
            Assert.Contains("二号大棚电动阀 | VA-0001 | off", screen);

            screen = phone.Run("toggle lvwPoints 0");
            for (int i = 0; i < 20 && !screen.Contains("VA-0001 | on"); i++)
                screen = phone.Run("wait 100");
            Assert.Contains("二号大棚电动阀 | VA-0001 | on", screen);
            Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "1006")["value"]);
        }
    }
}
