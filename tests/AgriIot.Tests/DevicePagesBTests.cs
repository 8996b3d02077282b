/*
 * Opens devices from the type rows of the 设备 tab through OpenTypeRow and checks controllers, a
 * security device, the six-layer sensor and a humidity link. Live values arrive through
 * AlarmPushTests.Report, and switches must reach the point values in Cloud.State. Offline
 * controllers must refuse with an alert while their point stays "0".
 */
using System;
using System.Text.RegularExpressions;
using Xunit;

namespace AgriIot.Tests
{
    /// <summary>The device pages of the 设备 tab's type rows (controllers, sensors, auto tasks), reached from the start.</summary>
    public class DevicePagesBTests : PhoneTest
    {
        [Fact]
        public void ADoubleControllerIsSwitchedFromItsPointsPageAndAnOfflineOneIsRefused()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "kzl_type", "双路控制");
            var screen = phone.Run("pick lvwPoints 0");
            Assert.Contains("Label lblTitle \"温室双路控制器\"", screen);
            // The first 双路控制 device is offline, so switching its row 5 is refused and point 3508
            // keeps "0". The second device, picked after back, switches 2路补光 and sets point 1016.
            screen = phone.Run("toggle lvwPoints 5");
            Assert.Contains("ALERT : 设备离线，禁止操作", screen);
            Assert.Equal("0", (string)Cloud.State.Find(Cloud.State.Points, "3508")["value"]);

            phone.Run("answer 确定");
            phone.Run("back");
            phone.Run("pick lvwPoints 1");
            phone.Run("toggle lvwPoints 5");
            Assert.Contains("[5] 2路补光 | on", WaitFor(phone, "2路补光 | on"));
            Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "1016")["value"]);
        }

        [Fact]
        public void ASecurityDeviceIsArmedFromItsTypePage()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            var screen = OpenTypeRow(phone, "kzl_type", "智能安防设备");
            Assert.Contains("果园智能安防 | AF-0001 | 强 | on | 烟雾浓度 | 12ppm", screen);

            phone.Run("toggle lvwPoints 0");
            Assert.Contains("AF-0001 | 强 | off", WaitFor(phone, "AF-0001 | 强 | off"));
            Assert.Equal("0", (string)Cloud.State.Find(Cloud.State.Points, "3540")["value"]);
        }

        [Fact]
        public void SensorReadingsShowLiveAndTheSixLayersHistoryOpens()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "kzl_type", "强双向电磁阀控制器");
            // The reading updates on the type page itself, without the device being opened.
            AlarmPushTests.Report(3515, "75");
            Assert.Contains("1路开度 | 75%", WaitFor(phone, "1路开度 | 75%"));

            phone.Run("back");
            OpenTypeRow(phone, "cjl_type", "六合一传感器");
            var screen = phone.Run("pick lvwPoints 0");
            Assert.Contains("[0] 1层 | 62%RH/23.1℃", screen);
            AlarmPushTests.Report(3522, "55");
            // Point 3522 changes only the humidity half of the first layer's humidity/temperature
            // pair: 62%RH/23.1℃ becomes 55%RH/23.1℃.
            Assert.Contains("[0] 1层 | 55%RH/23.1℃", WaitFor(phone, "1层 | 55%RH"));

            phone.Run("pick lvwPoints 1");
            screen = phone.Run("tap 显示数据");
            Assert.Contains("Label \"6层湿度\"", screen);
            // The history's first row is today's midnight record, formatted yyyy-MM-dd from the
            // local date.
            Assert.Contains($"[0] {DateTime.Today:yyyy-MM-dd} 00:00:00 | ", screen);
        }

        [Fact]
        public void TheSecondReadingOfASixLayersRowShowsLive()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "cjl_type", "六合一传感器");
            phone.Run("pick lvwPoints 0");
            AlarmPushTests.Report(3525, "25.6");
            // Point 3525 feeds the second layer's temperature, so only 25.6℃ changes and its 60%RH
            // stays.
            Assert.Contains("[1] 2层 | 60%RH/25.6℃", WaitFor(phone, "2层 | 60%RH/25.6℃"));
        }

        [Fact]
        public void TheSixLayersHistoryShowsOnlyTheLastChosenDatesRows()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            OpenTypeRow(phone, "cjl_type", "六合一传感器");
            phone.Run("pick lvwPoints 0");
            phone.Run("pick lvwPoints 1");
            phone.Run($"choose dpStartDate {DateTime.Today.AddDays(-1):yyyy-MM-dd}");
            phone.Run($"choose dpStartDate {DateTime.Today:yyyy-MM-dd}");
            var screen = phone.Run("tap 显示数据");
            // Choosing yesterday and then today must leave only today's rows: exactly one midnight
            // timestamp, with none of the earlier choice's rows added. The pattern holds only
            // digits, dashes, colons and a space, so it matches literally.
            Assert.Single(Regex.Matches(screen, $"{DateTime.Today:yyyy-MM-dd} 00:00:00"));
        }

        [Fact]
        public void AHumidityLinkIsSetAndTheDeviceReportsItsNewLimits()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            var screen = OpenTypeRow(phone, "kzl_type", "六路控制+二路采集");
            Assert.Contains("[0] 一号大棚加湿控制器 | DP-0001 | off | 58%RH | ", screen);

            phone.Run("tap 上限");
            phone.Run("type entry_high 40");
            phone.Run("type entry_low 60");
            screen = phone.Run("tap 确定");
            // An upper limit of 40 under a lower one of 60 is refused with a toast. The second try
            // with 85 over 50 is accepted, shown as the link mode's limits, and sets device 361's
            // autoTask status to 1.
            Assert.Contains("TOAST 湿度上限值不大于下限值，请确认", screen);

            phone.Run("tap 上限");
            phone.Run("type entry_high 85");
            phone.Run("type entry_low 50");
            phone.Run("tap 确定");
            Assert.Contains("联动模式 | 上限 | 85%RH | 下限 | 50%RH", WaitFor(phone, "下限 | 50%RH"));
            Assert.Equal(1, (int)Cloud.State.Find(Cloud.State.Devices, "361")["autoTask"]["status"]);
        }
    }
}
