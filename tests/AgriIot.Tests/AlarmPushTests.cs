/*
 * Pushes simulated readings into the cloud through its sim/report endpoint and checks that the
 * logged-in phone shows them as alarms. Each test counts the cloud's real-time alarms first and
 * expects that count plus one per alarm on the third tab's 报警 title. The first test also checks
 * the Analog message sent from LoginPage, and Report is shared with the other test classes to
 * drive live values.
 */
using System.Net.Http;
using System.Text;
using AgriIot.DataLogic;
using AgriIot.Pages;
using Xamarin.Forms;
using Xunit;

namespace AgriIot.Tests
{
    public class AlarmPushTests : PhoneTest
    {
        [Fact]
        public void ReportOverTheLimitRaisesTheBadgeAndPushesTheValue()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            int before = Cloud.State.RealTimeAlarms().Count;
            MessagePushModelAnalog pushed = null;
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) => pushed = model);

            // 空气温度 (point 1001) alarms above 35 ℃; bring it back inside first so that the report crosses the limit
            Report(1001, "22.5");
            Report(1001, "38.2");

            string screen = "";
            // Polls with up to 20 "wait 200" commands and stops once the title shows the raised
            // count; screen starts empty, so at least one command always runs.
            for (int i = 0; i < 20 && !screen.Contains($"报警 ({before + 1})"); i++)
                screen = phone.Run("wait 200");
            // Unsubscribed before the asserts, so a failing assert cannot leave the handler
            // registered.
            MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
            Assert.True(screen.Contains($"[2] 报警 ({before + 1})"), screen);
            Assert.NotNull(pushed);
            Assert.Equal(1001, pushed.PointId);
            Assert.Equal("38.2", pushed.Value);
        }

        [Fact]
        public void AnAlarmAfterReturningToTheTabsRaisesTheBadgeByOne()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            int before = Cloud.State.RealTimeAlarms().Count;
            Report(1001, "22.5");
            Report(1001, "38.2");
            WaitFor(phone, $"报警 ({before + 1})");

            // the tabs disappear and appear again
            phone.Run("tab 3");
            phone.Run("tap 定时程序");
            phone.Run("back");
            Report(1001, "22.5");
            Report(1001, "38.2");
            var screen = WaitFor(phone, $"报警 ({before + 2})");
            // The extra wait shows the count stays at before + 2, so the tabs shown again add the
            // second alarm only once.
            screen = phone.Run("wait 300");
            Assert.True(screen.Contains($"[2] 报警 ({before + 2})"), screen);
        }

        internal static void Report(long pointId, string value)
        {
            // The value goes into the JSON unquoted, so it must be a number literal: "38.2" gives
            // {"pointId":1001,"value":38.2}, and the doubled braces are literal ones.
            var body = new StringContent($"{{\"pointId\":{pointId},\"value\":{value}}}", Encoding.UTF8, "application/json");
            Cloud.Http.PostAsync("sim/report", body).GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }
    }
}
