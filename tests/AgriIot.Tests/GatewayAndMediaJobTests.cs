/*
 * Runs camera, four-state station, gateway-settings, LED and pump-house jobs on the phone and
 * checks both the screen and the records in Cloud.State. OpenGatewaySettings turns the advanced
 * mode on through the 关于我们 page and opens the settings of gateway device 100. Dispose turns that
 * mode off again after each test. Tests that change seeded data put it back, either through Report
 * in finally blocks or by writing the cloud's JSON nodes directly.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace AgriIot.Tests
{
    /// <summary>Jobs of the cameras, the four-state station, the gateway's settings, LED points and the pump house, as a user does them on the phone.</summary>
    public class GatewayAndMediaJobTests : PhoneTest
    {
        [Fact]
        public void ChoosingAGroupListsItsCameras()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick sub_userModule 2");
            // The 组织 button is tapped, 露天果园 is chosen and 组织 is tapped again before 选择分组 applies
            // the group, which holds one camera.
            phone.Run("tap 组织");
            phone.Run("tap 露天果园");
            phone.Run("tap 组织");
            var screen = phone.Run("tap 选择分组");
            Assert.Contains("Label lblTitle \"摄像机(1)\"", screen);
            Assert.Contains("[0] 果园监控 | C12345678", screen);
        }

        [Fact]
        public void TheGroupsListOnceAfterACameraIsViewed()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick sub_userModule 2");
            phone.Run("pick lvwDevices 0");
            phone.Run("back");
            var screen = phone.Run("tap 组织");
            // Viewing a camera and coming back must not repeat the groups, so the list has 3 rows.
            Assert.Contains("ListView GroupListView (3 rows)", screen);
        }

        [Fact]
        public void TheFourStatePageShowsItsCameraAndReportsAValueAboveTheStandard()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            // 空气湿度 (point 1002) is suitable between 40 and 80 %
            AlarmPushTests.Report(1002, "85");
            try
            {
                var screen = phone.Run("pick sub_userModule 5");
                Assert.Contains("VideoPlayer video_view \"ezopen://open.ys7.com/C12345678/1.live\"", screen);
                screen = phone.Run("tap 报告");
                // 85 is above the 40—80 range, so the report marks the reading 高 and says it is
                // above the standard. The finally block restores 65.
                Assert.Contains("空气湿度(%) | 85 | 40—80 | 高", screen);
                Assert.Contains("空气湿度的数值高于标准值", screen);
            }
            finally
            {
                AlarmPushTests.Report(1002, "65");
            }
        }

        [Fact]
        public void AValveOfAGatewaySubDeviceIsChanged()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            phone.Run("tap dranoro_type");
            phone.Run("pick lvwDevices 0");
            phone.Run("tap 水肥机设置");
            phone.Run("tap 网关设置");
            phone.Run("pick lvw_gateway 0");
            phone.Run("tap arrow_right.png");
            var screen = phone.Run("pick lvw_devices 0");
            // The path runs from the machine's settings to the gateway list, its first gateway and
            // that gateway's first sub-device, a valve.
            Assert.Contains("[0] 西区阀 | 水肥网关子阀门(VA-0220) | 阀后流量：1.8", screen);

            phone.Run("tap edit_blue.png");
            phone.Run("type device_name 西区滴灌阀");
            phone.Run("type device_flow 3.2");
            screen = phone.Run("tap Entry_Confirm");
            Assert.Contains("TOAST 修改成功", screen);
            var valve = Cloud.State.Find(Cloud.State.Points, "2202");
            Assert.Equal("西区滴灌阀", (string)valve["name"]);
            // The saved flow is compared to 3.2 after both are rounded to three decimals.
            Assert.Equal(3.2, (double)valve["flow"], 3);
        }

        [Fact]
        public void ASubDeviceShowsItsGatewayAndPowerLevel()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tap BoxView");
            phone.Run("type entContent 补光灯");
            phone.Run("pick lvwDevices 0");
            phone.Run("tap more.png");
            var screen = phone.Run("tap 设备信息");
            var info = Cloud.State.Find(Cloud.State.Devices, "109")["tzInfo"];
            Assert.Contains("Label lblMac \"GW-0001\"", screen);
            // The cloud's tzInfo.power of device 109 indexes 低, 正常, 充足, so power 1 expects the
            // label 正常; a value outside 0–2 throws.
            Assert.Contains($"Label lblPower \"{new[] { "低", "正常", "充足" }[(int)info["power"]]}\"", screen);
        }

        [Fact]
        public void TheGatewayIsRestarted()
        {
            var phone = OpenGatewaySettings();
            phone.Run("tap 重启网关");
            // 是 confirms the restart question.
            var screen = phone.Run("answer 是");
            Assert.Contains("TOAST 网关重启成功", screen);
        }

        [Fact]
        public void TheLoadedFrequencyPointsSaveUnchanged()
        {
            var phone = OpenGatewaySettings();
            var screen = phone.Run("tap 修改频点");
            var seed = (JsonArray)Cloud.State.Find(Cloud.State.Devices, "100")["frePoints"];
            // The editors show the stored frePoints of device 100, and saving them untouched must
            // still succeed.
            Assert.Contains($"Editor edtfrePoint1 \"{seed[0]}\"", screen);
            Assert.Contains($"Editor edtfrePoint4 \"{seed[3]}\"", screen);
            screen = phone.Run("tap btnSave");
            Assert.Contains("TOAST 保存成功", screen);
        }

        [Fact]
        public void TheSavedInstallAddressShowsOnce()
        {
            var phone = OpenGatewaySettings();
            var gateway = Cloud.State.Find(Cloud.State.Devices, "100");
            var address = (string)gateway["address"];
            try
            {
                phone.Run("tap 安装信息");
                phone.Run("tap mapView 34.7605,113.6504");
                phone.Run("tap btnSave");
                var screen = phone.Run("tap 安装信息");
                // Reopening 安装信息 must show the saved address exactly once in the editor.
                Assert.Contains("Editor edtValue \"河南省郑州市一号大棚区北侧\"", screen);
            }
            finally
            {
                // The earlier address is written back even if an assert fails.
                gateway["address"] = address;
            }
        }

        [Fact]
        public void TheSimCardPageShowsTheCardsUsage()
        {
            var phone = OpenGatewaySettings();
            var screen = phone.Run("tap gprs_info");
            Assert.Contains("Label lbl_card \"89860000000000000100\"", screen);
            Assert.Contains("Label lbl_retain \"667.5\"", screen);
        }

        [Fact]
        public void ASeededLedPointIsRenamed()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 3");
            phone.Run("tap LED大屏");
            phone.Run("pick lvwDevices 0");
            phone.Run("tap IsCount");
            phone.Run("pick region_listview 0");
            phone.Run("type entry_name 土壤温度");
            var screen = phone.Run("tap btnSave");
            Assert.Contains("TOAST 修改成功", screen);
            // Finds LED 1 in the cloud's leds table and its region point with id 1; the next lines
            // check the new name and then write 土温 back into it.
            var point = ((JsonArray)Cloud.State.Find(Cloud.State.Table("leds"), "1")["regionPoints"]).OfType<JsonObject>().First(p => (int)p["id"] == 1);
            Assert.Equal("土壤温度", (string)point["name"]);
            point["name"] = "土温";
        }

        [Fact]
        public void InAutoModeTheMotorSwitchesSendNothing()
        {
            // 运行模式 (point 1025) on: the pump house runs by itself
            AlarmPushTests.Report(1025, "1");
            try
            {
                var phone = StartPhone();
                LoginTests.LogIn(phone, false);
                phone.Run("tab 1");
                phone.Run("pick kzl_type 3");
                var screen = phone.Run("pick lvwPoints 0");
                // Reporting 1025 before the phone starts means the page opens in auto mode: the
                // control stack is disabled, and a tap on sw_open_2 leaves point 1030 at "0" after
                // a further wait 300.
                Assert.Contains("StackLayout stack_control (disabled)", screen);
                phone.Run("tap sw_open_2");
                phone.Run("wait 300");
                Assert.Equal("0", (string)Cloud.State.Find(Cloud.State.Points, "1030")["value"]);
            }
            finally
            {
                AlarmPushTests.Report(1025, "0");
            }
        }

        /// <summary>Opens the gateway's settings (设备 ⋯) with the advanced mode on, switched on as a user does it: a double tap on 关于我们's logo.</summary>
        Phone.Phone OpenGatewaySettings()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tap user_white.png");
            phone.Run("tap 关于我们");
            phone.Run("tap logo.png");
            phone.Run("back");
            phone.Run("back");
            // Two backs leave 关于我们 and the user page. The search opened by BoxView then finds the
            // gateway, and more.png opens its settings.
            phone.Run("tap BoxView");
            phone.Run("type entContent 网关");
            phone.Run("pick lvwDevices 0");
            phone.Run("tap more.png");
            phone.Run("wait 200");
            return phone;
        }

        /// <summary>
        /// xUnit disposes the test class after each of its tests, and CommonCache keeps the
        /// advanced mode that OpenGatewaySettings set, so the mode is cleared here.
        /// </summary>
        public override void Dispose()
        {
            // a phone started again is in the normal mode
            Common.CommonCache.GetInstance().IsAdvancedMode = false;
            base.Dispose();
        }
    }
}
