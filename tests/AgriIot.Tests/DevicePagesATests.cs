/*
 * Walks the phone through the 设备 tab's control (kzl_type) and collection (cjl_type) type pages
 * and, from tab 3, the 设备类型 list and the control-device search. Seeded readings are checked first,
 * and then values sent with AlarmPushTests.Report must appear on the open page. Each switch or
 * edit is checked both on screen and in the point value kept in Cloud.State. An offline device
 * must answer with an alert and leave its point at "0".
 */
using System.Text.RegularExpressions;
using Xunit;

namespace AgriIot.Tests
{
    /// <summary>The device type pages of the 设备 tab and the device page that the lists open by default.</summary>
    public class DevicePagesATests : PhoneTest
    {
        [Fact]
        public void ReadingsShowLiveOnTheTypePagesOfOneTwoAndThreePoints()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            var tab = phone.Run("tab 1");

            // Row gives the index of the named type in the kzl_type listing, so the pick does not
            // depend on the order of the types.
            var screen = phone.Run("pick kzl_type " + Row(tab, "kzl_type", "一型水肥机"));
            Assert.Contains("一号大棚一型水肥机 | FJ1-0001 | 灌溉流量 | 2.6m³/h", screen);
            // Point 3001 shows as 管道压力, with the MPa unit added to the reported 0.35.
            AlarmPushTests.Report(3001, "0.35");
            Assert.Contains("管道压力 | 0.35MPa", WaitFor(phone, "0.35MPa"));
            phone.Run("back");

            screen = phone.Run("pick cjl_type " + Row(tab, "cjl_type", "质量流量计"));
            Assert.Contains("锅炉房质量流量计 | 12.5kg/h | 质量流量", screen);
            AlarmPushTests.Report(3012, "14.2");
            Assert.Contains("锅炉房质量流量计 | 14.2kg/h", WaitFor(phone, "14.2kg/h"));
            phone.Run("back");

            screen = phone.Run("pick cjl_type " + Row(tab, "cjl_type", "三路采集设备"));
            Assert.Contains("空气温度 | 24.6℃ | 空气湿度 | 70%RH | 光照强度 | 15000Lux", screen);
            AlarmPushTests.Report(3020, "16800");
            Assert.Contains("光照强度 | 16800Lux", WaitFor(phone, "16800Lux"));
        }

        [Fact]
        public void ATwoWayPumpIsSwitchedOnAndAnOfflineOneRefuses()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            var tab = phone.Run("tab 1");
            var screen = phone.Run("pick kzl_type " + Row(tab, "kzl_type", "双路压力水泵控制器"));
            Assert.Contains("[0] 泵房双路水泵 | SB-0001 | off | 1号水泵", screen);

            screen = phone.Run("toggle lvwPoints 0");
            Assert.Contains("[0] 泵房双路水泵 | SB-0001 | on | 1号水泵", WaitFor(phone, "SB-0001 | on"));
            Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "3021")["value"]);

            // Row 1 is an offline device: the alert 设备离线，禁止操作 (device offline, operation
            // forbidden) and point 3024 left at "0" show that nothing was switched.
            screen = phone.Run("toggle lvwPoints 1 1");
            Assert.Contains("ALERT : 设备离线，禁止操作", screen);
            phone.Run("answer 确定");
            Assert.Equal("0", (string)Cloud.State.Find(Cloud.State.Points, "3024")["value"]);
        }

        [Fact]
        public void ADevicePageSwitchesAPointAndSetsAValue()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 3");
            var types = phone.Run("tap 设备类型");
            var screen = phone.Run("pick lvwDevices " + Row(types, "lvwDevices", "一路控制型设备"));
            Assert.Contains("设备(1/2)", screen);
            screen = phone.Run("pick lvwDevices " + Row(screen, "lvwDevices", "一号大棚卷帘机"));
            Assert.Contains("[0] 卷帘开关 | 0 | off", screen);

            phone.Run("toggle lvwPoints 0");
            Assert.Contains("[0] 卷帘开关 | 1 | on", WaitFor(phone, "卷帘开关 | 1 | on"));
            Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "3006")["value"]);
            AlarmPushTests.Report(3007, "1.6");
            Assert.Contains("[1] 运行电流 | 1.6", WaitFor(phone, "运行电流 | 1.6"));

            phone.Run("tap 30");
            phone.Run("type Entry_Number 4x");
            // "4x" is refused with a toast asking for a valid number; the second try with 45 saves
            // and reaches point 3008.
            Assert.Contains("TOAST 请输入有效数字", phone.Run("tap 确定"));
            phone.Run("tap 30");
            phone.Run("type Entry_Number 45");
            screen = phone.Run("tap 确定");
            Assert.Contains("TOAST 修改成功", screen);
            Assert.Contains("[2] 卷放时长 | 45", screen);
            Assert.Equal("45", (string)Cloud.State.Find(Cloud.State.Points, "3008")["value"]);

            // the offline one, found by the search of the control devices
            phone.Run("back");
            phone.Run("back");
            phone.Run("back");
            phone.Run("tab 1");
            phone.Run("tap 更多>");
            phone.Run("tap 搜索设备");
            // The full name leaves the offline 二号大棚卷帘机 as row 0 of the results.
            phone.Run("type entContent 二号大棚卷帘机");
            phone.Run("pick lvwDevices 0");
            screen = phone.Run("toggle lvwPoints 0");
            Assert.Contains("ALERT : 设备离线，禁止操作", screen);
            phone.Run("answer 确定");
            Assert.Equal("0", (string)Cloud.State.Find(Cloud.State.Points, "3010")["value"]);
        }
    }
}
