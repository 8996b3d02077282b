/*
 * Checks the PLC cabinet pages, the water-fertilizer machines and a land row of the home page.
 * Value reads a point's current value from Cloud.State. Switch taps are polled until the point
 * changes, and auto mode is set by reporting the cabinet's or machine's mode point. Finally blocks
 * report the changed points back to "0" or to their earlier readings.
 */
using Xunit;

namespace AgriIot.Tests
{
    /// <summary>The device pages of the PLC cabinets (type 19), the water-fertilizer machines (type 28) and the home page's land rows.</summary>
    public class DevicePagesDTests : PhoneTest
    {
        static string Value(string pointId) => (string)Cloud.State.Find(Cloud.State.Points, pointId)["value"];

        [Fact]
        public void EachCabinetModelOpensItsPageAndTheGreenhouseRefusesCurtainsInAutoMode()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            phone.Run("tap plc_type");
            // 运行状态 (PLC point 1017) at 1 shows on
            Assert.Contains("[0] 1 | on", phone.Run("pick lvwDevices 0"));
            phone.Run("back");
            // Rows 2 to 4 of the cabinet list each open a differently named page, shown after "=="
            // in the screen text, and back returns to the list each time.
            foreach (var (row, page) in new[] { (2, "SXWenShiDaPeng2Page"), (3, "ChuShuiGuanPage"), (4, "HBTelnelorGongshuiPage") })
            {
                Assert.Contains("== " + page, phone.Run($"pick lvwDevices {row}"));
                phone.Run("back");
            }
            var screen = phone.Run("pick lvwDevices 1");
            Assert.Contains("[3] 室内温度 | 26.3℃", screen);
            try
            {
                phone.Run("tap sw_zz_1");
                // Polls point 4517 until it reads 1, with up to 20 "wait 100" commands, before the
                // refusal that depends on it is checked.
                for (int i = 0; i < 20 && Value("4517") != "1"; i++)
                    phone.Run("wait 100");
                Assert.Equal("1", Value("4517"));
                // With 4517 at 1, sw_fz_1 is refused with a toast asking to stop first.
                Assert.Contains("TOAST 请先操作至停，再控制", phone.Run("tap sw_fz_1"));

                // 手自动 (4503) on: the cabinet runs by itself
                AlarmPushTests.Report(4503, "1");
                WaitFor(phone, "Label \"手自动\"\nLabel\nSwitch \"on\"", "");
                // Once the 手自动 switch shows on, sw_zz_2 is refused and point 4519 stays "0".
                Assert.Contains("TOAST 当前系统状态，不支持手机端远程操作", phone.Run("tap sw_zz_2"));
                Assert.Equal("0", Value("4519"));
            }
            finally
            {
                AlarmPushTests.Report(4517, "0");
                AlarmPushTests.Report(4503, "0");
            }
        }

        [Fact]
        public void TheHomeModuleOpensTheOneNetAndMqttMachines()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick sub_userModule 1");
            Assert.Contains("[3] 土壤EC | 0.85mS/cm", phone.Run("pick lvwDevices 1"));
            try
            {
                // grid_auto sets point 4583, which is polled like 4517 above, and the 手自动 switch
                // then shows on.
                phone.Run("tap grid_auto");
                for (int i = 0; i < 20 && Value("4583") != "1"; i++)
                    phone.Run("wait 100");
                Assert.Equal("1", Value("4583"));
                WaitFor(phone, "Label \"手自动\"\nLabel\nSwitch \"on\"", "");
                phone.Run("back");

                phone.Run("pick lvwDevices 2");
                AlarmPushTests.Report(4610, "1.95");
                Assert.Contains("[0] EC值 | 1.95mS/cm", WaitFor(phone, "1.95mS/cm", phone.Run("show")));
            }
            finally
            {
                AlarmPushTests.Report(4583, "0");
                AlarmPushTests.Report(4610, "1.72");
            }
        }

        [Fact]
        public void TheMachineShowsItsSoilRowAndFertilizerChannels()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            phone.Run("tap dranoro_type");
            phone.Run("pick lvwDevices 0");
            phone.Run("tap 设备管理");
            Assert.Contains("土壤电导率 | 0.62mS/cm | 土壤PH | 6.8", phone.Run("pick type_lands 1"));
            phone.Run("back");
            phone.Run("tap 水肥机设置");
            var screen = phone.Run("tap 水肥机配置");
            // [x] and [ ] mark the checked and unchecked channels of the configuration.
            Assert.Contains("[x] | 肥料桶2母液阀", screen);
            Assert.Contains("[ ] | 肥料桶3液位", screen);
        }

        [Fact]
        public void ALandRowRefusesTheSwitchOfAnOfflineDevice()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick land_regions 0");
            var screen = phone.Run("pick sub_regions 2");
            // Row finds the offline 主泵 row of the region's lvw_devices list. Its toggle is refused
            // and point 4641 stays "0".
            var row = Row(screen, "lvw_devices", "主泵(果园老式水肥机)");
            Assert.Contains("ALERT : 设备离线，禁止操作", phone.Run("toggle lvw_devices " + row));
            phone.Run("answer 确定");
            Assert.Equal("0", Value("4641"));
        }
    }
}
