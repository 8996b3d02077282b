/*
 * Opens gateways, the toilet, the weather station, switch testers, insect lamps and pest monitors
 * with the same taps a user makes, and checks their seeded and live values. Values a test changes
 * are reported back with AlarmPushTests.Report in finally blocks, so the cloud's points return to
 * their earlier readings even when an assert fails. Offline devices must refuse with an alert.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace AgriIot.Tests
{
    /// <summary>The pages of gateways, weather stations, toilets, switch testers, insect lamps and pest monitors, opened from the device tab as a user does it.</summary>
    public class DevicePagesCTests : PhoneTest
    {
        [Fact]
        public void ASubGatewayOpensFromItsGatewayAndListsItsDevice()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tap BoxView");
            phone.Run("type entContent 网关");
            var screen = phone.Run("pick lvwDevices 0");
            // The regular expression takes the row index n from the listing's "[n] 连栋温室子网关" line,
            // and that row is picked.
            screen = phone.Run($"pick lvw_devices {Regex.Match(screen, @"\[(\d+)\] 连栋温室子网关").Groups[1].Value}");
            Assert.Contains("Label lblTitle \"连栋温室子网关\"", screen);
            screen = phone.Run("pick lvw_devices 0");
            Assert.Contains("[0] 空气温度 | 21.8", screen);
        }

        [Fact]
        public void TheToiletAndTheWeatherStationShowTheirPoints()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "cjl_type", "洁厕宝");
            // Carriage returns are removed so that the expected lines, joined by a bare newline,
            // match whichever line endings the screen text uses.
            var screen = WaitFor(phone, "0.8ppm", phone.Run("pick lvwPoints 0")).Replace("\r", "");
            // Three lines in a row: the ENH3 label, its image and the 0.8ppm reading.
            Assert.Contains("Label \"ENH3\"\nImage \"anqi.png\"\nLabel \"0.8ppm\"", screen);

            phone.Run("back");
            phone.Run("back");
            // Two backs return to the type rows, where wg_type opens the weather stations.
            phone.Run("tap wg_type");
            screen = phone.Run("pick lvwDevices 0");
            Assert.Contains("[4] 风速 | 2.4m/s", screen);
        }

        [Fact]
        public void ASwitchTesterValveIsSwitchedOn()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "kzl_type", "定量灌溉控制器");
            var screen = phone.Run("pick lvwPoints 0");
            Assert.Contains("[2] 1路阀门 | off", screen);
            try
            {
                screen = WaitFor(phone, "1路阀门 | on", phone.Run("toggle lvwPoints 2"));
                Assert.Contains("1路阀门 | on", screen);
                Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "4022")["value"]);
            }
            finally
            {
                // Point 4022 is reported back to 0 even if an assert fails, so the valve ends off
                // as it started.
                AlarmPushTests.Report(4022, "0");
            }
        }

        [Fact]
        public void AnInsectLampIsSwitchedOnItsTimeSetAndAnOfflineOneRefuses()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "kzl_type", "杀虫灯");
            var screen = phone.Run("pick lvwPoints 0");
            Assert.Contains("[0] 开灯 | ", screen);
            try
            {
                screen = WaitFor(phone, "| on", phone.Run("toggle lvwPoints 0"));
                // The middle field of the lamp row varies, so the pattern accepts any text between
                // the name and on.
                Assert.Matches(@"\[0\] 开灯 \| .* \| on", screen);
                Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "4030")["value"]);

                // The 120分钟 field holds point 4031. 90 is saved, and the finally block restores
                // 120 and the lamp's 0.
                phone.Run("tap 120分钟");
                phone.Run("type Entry_Number 90");
                screen = phone.Run("tap 确定");
                Assert.Contains("TOAST 修改成功", screen);
                Assert.Equal("90", (string)Cloud.State.Find(Cloud.State.Points, "4031")["value"]);
            }
            finally
            {
                AlarmPushTests.Report(4030, "0");
                AlarmPushTests.Report(4031, "120");
            }

            phone.Run("back");
            phone.Run("pick lvwPoints 1");
            // Row 1 is an offline lamp: the alert appears with its single 确定 button and point 4040
            // stays "0".
            screen = phone.Run("toggle lvwPoints 0");
            Assert.Contains("ALERT : 设备离线，禁止操作 [确定]", screen);
            phone.Run("answer 确定");
            Assert.Equal("0", (string)Cloud.State.Find(Cloud.State.Points, "4040")["value"]);
        }

        [Fact]
        public void AnInsectLampShowsTheLiveValueOfALaterPoint()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "kzl_type", "杀虫灯");
            phone.Run("pick lvwPoints 0");
            // Point 4036 is shown with the 只 count unit, and 35 is restored afterwards.
            AlarmPushTests.Report(4036, "48");
            try
            {
                Assert.Contains("48只", WaitFor(phone, "48只"));
            }
            finally
            {
                AlarmPushTests.Report(4036, "35");
            }
        }

        [Fact]
        public void PestMonitorsShowTheirImagesAndLiveValues()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "cjl_type", "虫情测报仪");
            var screen = phone.Run("pick lvwPoints 0");
            Assert.Contains("Label lbl_total \"16\"", screen);
            AlarmPushTests.Report(4052, "26.1");
            try
            {
                Assert.Contains("温度 | 26.1℃", WaitFor(phone, "26.1℃"));
            }
            finally
            {
                AlarmPushTests.Report(4052, "24.5");
            }
            screen = phone.Run("tap 查看更多>");
            Assert.Contains("[0] 虫情类型 | 3 | 虫情数量 | 16", screen);

            phone.Run("back");
            phone.Run("back");
            phone.Run("pick lvwPoints 1");
            screen = phone.Run("tap 查看更多>");
            // The second monitor's 查看更多> page lists a single row.
            Assert.Contains("CollectionView collo_view1 (1 rows)", screen);
        }
    }
}
