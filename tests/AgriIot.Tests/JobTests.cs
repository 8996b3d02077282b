/*
 * Each test drives the phone app through a scripted session: it starts a phone, logs in through
 * LoginTests.LogIn, sends text commands with phone.Run and reads the returned screen text. It then
 * checks that text and the JSON records held in Cloud.State, which are the cloud side of every
 * change the app makes. Changes pushed back from the cloud arrive asynchronously, so several tests
 * poll with "wait 100" up to 20 times, about two seconds, before asserting. Cloud.State is shared
 * between tests, so tests that switch a point or start a task put it back afterwards, and one
 * patrol test checks whether another has already started its task.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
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
            // Rows are indexed from zero, so with a header of "(5 rows)" this picks row 4, the
            // last one.
            phone.Run($"pick msg_listview {rows - 1}");

            screen = phone.Run("tap 确认");
            Assert.Contains("TOAST 此报警已确认！", screen);
            // Acknowledging sets the cloud status to 1; handling later moves the same record to 3.
            Assert.Equal(1, (int)Cloud.State.Find(Cloud.State.Alarms, "a-0001")["status"]);

            // The handle form opens from btn_handle, and the text typed into edtValue is saved as
            // the alarm's handleContent.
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
            // The on state reaches the screen only after the command round-trips, so the loop
            // stops as soon as it shows; if it never does, the assert below fails.
            for (int i = 0; i < 20 && !screen.Contains("VA-0001 | on"); i++)
                screen = phone.Run("wait 100");
            Assert.Contains("二号大棚电动阀 | VA-0001 | on", screen);
            // The cloud stores point values as strings, so the switched state is "1", not the
            // number 1.
            Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "1006")["value"]);
        }

        [Fact]
        public void AGatewaySubValveIsSwitchedFromTheMachinesDeviceManagement()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            phone.Run("tap dranoro_type");
            phone.Run("pick lvwDevices 0");
            var screen = phone.Run("tap 设备管理");
            // The sub-valve is row [1] in this list, which is why the toggle below uses index 1.
            Assert.Contains("[1] 水肥网关子阀门 | VA-0220 | 强 | ", screen);
            // The finally reports point 2202 back to "0" even when an assert fails, so the valve
            // starts off for any later test.
            try
            {
                phone.Run("toggle lvw_devices 1");
                // This polls the cloud record itself rather than the screen, because the cloud
                // value is what the test asserts.
                for (int i = 0; i < 20 && (string)Cloud.State.Find(Cloud.State.Points, "2202")["value"] != "1"; i++)
                    phone.Run("wait 100");
                Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "2202")["value"]);
            }
            finally
            {
                AlarmPushTests.Report(2202, "0");
            }
        }

        [Fact]
        public void AWaterFertilizerProgramIsStarted()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            phone.Run("tap dranoro_type");
            phone.Run("pick lvwDevices 0");
            var screen = phone.Run("tap 程序设置");
            // The program starts unchecked and not enabled; toggling row 0 should check it and
            // mark it as running.
            Assert.Contains("[0] 黄瓜滴灌 | [ ] | 未启用", screen);

            screen = phone.Run("toggle lvw_program 0");
            Assert.Contains("TOAST 修改成功", screen);
            Assert.Contains("[0] 黄瓜滴灌 | [x] | 执行", screen);
            // The machine opened at row 0 is expected to be the waterFertilizers record with
            // deviceId 104; the status of its first common program becomes 1.
            var machine = Cloud.State.Table("waterFertilizers").OfType<JsonObject>().First(m => (int)m["deviceId"] == 104);
            Assert.Equal(1, (int)((JsonArray)machine["commonPrograms"])[0]["status"]);
        }
    
        [Fact]
        public void ASoilReadingShowsLiveOnItsDevicePage()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            var screen = phone.Run("pick cjl_type 0");
            Assert.Contains("一号大棚土壤墒情", screen);

            // Report sets point 1004 to 33.5 as if a device had sent it, and the open page must
            // show the value without being reopened.
            AlarmPushTests.Report(1004, "33.5");
            for (int i = 0; i < 20 && !screen.Contains("土壤湿度 | 33.5%"); i++)
                screen = phone.Run("wait 100");
            // each row holds the four points of its own device
            Assert.Matches(@"\[0\] .* 一号大棚土壤墒情 .* 土壤湿度 \| 33.5% \| 土壤温度 \| 18.2℃ \| 土壤电导率 \| 0.48mS/cm \| 土壤PH \| 6.5\r?\n", screen);
        }

        [Fact]
        public void ATimerIsSwitchedOffFromTheSystemTab()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 3");
            var screen = phone.Run("tap 定时程序");
            Assert.Contains("[0] 早晨补水 | [x] | 启用", screen);

            // Toggling row 0 should uncheck timer t1 and change its label to closed.
            screen = phone.Run("toggle lvw_program 0");
            Assert.Contains("[0] 早晨补水 | [ ] | 关闭", screen);
            Assert.Equal(0, (int)Cloud.State.Find(Cloud.State.Table("timingPrograms"), "t1")["status"]);
        }

        [Fact]
        public void ATimeSpanBetweenTwoOthersIsAddedToATimer()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 3");
            phone.Run("tap 定时程序");
            phone.Run("pick lvw_program 0");
            phone.Run("tap edit_white.png");

            // 10:00 for 7 h ends before the 17:30 span
            phone.Run("tap add_green.png");
            // Each time field opens new_timepicker and is confirmed with 确定: time_point sets the
            // start at 10:00 and time_len sets the 07:00 duration.
            phone.Run("tap time_point");
            phone.Run("choose new_timepicker 10:00");
            phone.Run("tap 确定");
            phone.Run("tap time_len");
            phone.Run("choose new_timepicker 07:00");
            phone.Run("tap 确定");
            // The third 确定 closes the span dialog; the new row is [2], after the two spans that
            // were already listed.
            var screen = phone.Run("tap 确定");
            Assert.Contains("[2] 10:00 | 07:00", screen);

            // The spans are sent to the cloud only on btnSave, so the check of the spans array
            // comes after the save toast.
            screen = phone.Run("tap btnSave");
            Assert.Contains("TOAST 定时程序修改成功", screen);
            var spans = (JsonArray)Cloud.State.Find(Cloud.State.Table("timingPrograms"), "t1")["spans"];
            Assert.Contains(spans, s => (string)s["openTime"] == "10:00" && (string)s["openSpan"] == "07:00");
        }

        [Fact]
        public void TheUserSettingsAskAgainAfterAFailedFirstRequest()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            // User "1" is the record the settings page loads.
            var user = Cloud.State.Find(Cloud.State.Users, "1");
            // the first answer can't be read by the app
            lock (Cloud.State.Lock)
                user["nickName"] = new JsonObject();
            // A JsonObject where the app expects a string makes the first request fail, so the
            // page should show the network-error toast and no name.
            var screen = WaitFor(phone, "TOAST 网络异常", phone.Run("tap user_white.png"));
            // The name is restored under Cloud.State.Lock, the same lock used when it was broken,
            // so the next request reads a whole value.
            lock (Cloud.State.Lock)
                user["nickName"] = "示范农场";
            Assert.DoesNotContain("Label \"示范农场\"", screen);

            // Opening security settings and going back makes the page ask again, and this time the
            // answer carries the name.
            phone.Run("tap 安全设置");
            screen = phone.Run("back");
            Assert.Contains("Label \"示范农场\"", WaitFor(phone, "Label \"示范农场\"", screen));
        }

        [Fact]
        public void TappingALandOnTheMapShowsItsSummary()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            // Module 8 opens the map, which draws the lands as polygons.
            var screen = phone.Run("pick sub_userModule 8");
            Assert.Contains("Polygon", screen);

            // No summary popup may be shown before a polygon is tapped.
            Assert.DoesNotContain("land_pop_simple", screen);

            screen = phone.Run("tap main_mapView polygon 0");
            // Only the text from the popup grid onward is searched, so the labels found belong to
            // the popup; if the grid is missing, IndexOf gives -1 and Substring throws.
            var popup = screen.Substring(screen.IndexOf("Grid land_pop_simple"));
            Assert.Contains("Label \"1号番茄大棚\"", popup);
            Assert.Contains("Label \"番茄\"", popup);
        }
    
        [Fact]
        public void TheLandGroupsListOnceAfterAddingALandIsLeft()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick sub_userModule 8");
            // Opening the add-land page and leaving it must not make the groups list load twice,
            // so it should show exactly one row.
            phone.Run("tap add_green.png");
            phone.Run("back");
            var screen = phone.Run("tap 地块组");
            Assert.Contains("ListView GroupListView (1 rows)", screen);
        }

        [Fact]
        public void APatrolTaskIsStarted()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick sub_userModule 7");
            var screen = phone.Run("pick lvw_tasks 0");
            Assert.Contains("Label \"大棚日常巡查\"", screen);
            // Result submission stays disabled until the task is started.
            Assert.Contains("Button btn_end \"结果提交\" (disabled)", screen);

            screen = phone.Run("tap btn_start");
            // After starting, the button line must end right after its label, with no
            // "(disabled)"; carriage returns are removed so the match works with either line
            // ending.
            Assert.Contains("Button btn_end \"结果提交\"\n", screen.Replace("\r", ""));
            var task = Cloud.State.Find(Cloud.State.Table("patrolTasks"), "1");
            Assert.Equal(1, (int)task["status"]);
            Assert.False(string.IsNullOrEmpty((string)task["realStartTime"]));
        }

        [Fact]
        public void APatrolResultLeavesOutADeletedImage()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            // 大棚日常巡查 may be under way already (started by APatrolTaskIsStarted): then it is the working task
            var task = Cloud.State.Find(Cloud.State.Table("patrolTasks"), "1");
            // Status 1 means already started, and then the task is reached through grid_working
            // instead of the task list.
            bool underWay = (int)task["status"] == 1;
            phone.Run("pick sub_userModule 7");
            phone.Run(underWay ? "tap grid_working" : "pick lvw_tasks 0");
            if (!underWay)
                phone.Run("tap btn_start");
            phone.Run("tap btn_end");
            // Two images are added from the album.
            for (int i = 0; i < 2; i++)
            {
                phone.Run("tap image_add.png");
                phone.Run("answer 从相册选择");
            }
            // Picking image 0 and answering 是 deletes it, leaving one image.
            phone.Run("pick colle_images 0");
            phone.Run("answer 是");
            phone.Run("type entry_desc 长势良好");
            var screen = phone.Run("tap 提交信息");
            Assert.Contains("TOAST 任务反馈已提交", screen);
            var result = Cloud.State.Table("patrolResults").OfType<JsonObject>().Single(r => (string)r["describe"] == "长势良好");
            // imagePath is a comma-separated list, so exactly one part means the deleted image was
            // left out.
            Assert.Single(((string)result["imagePath"]).Split(','));
            // The task is reset only if this test started it, so one started by another test stays
            // under way.
            if (!underWay)
            {
                task["status"] = 0;
                task["realStartTime"] = "";
            }
        }
    
        [Fact]
        public void AnLedBoardIsSwitchedOff()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 3");
            phone.Run("tap LED大屏");
            var screen = phone.Run("pick lvwDevices 0");
            Assert.Contains("Label lblDeviceName \"大棚入口大屏\"", screen);
            Assert.Contains("Switch swOnwork \"on\"", screen);

            // Toggling sends the switch-off command; the toast, the switch text and LED record 1
            // must all show it.
            screen = phone.Run("toggle swOnwork");
            Assert.Contains("TOAST 关机成功", screen);
            Assert.Contains("Switch swOnwork \"off\"", screen);
            Assert.Equal(0, (int)Cloud.State.Find(Cloud.State.Table("leds"), "1")["status"]);
        }
    
        [Fact]
        public void AnAlarmTriggerIsDisabled()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 3");
            var screen = phone.Run("tap 预警设置");
            Assert.Contains("[0] 高温报警 | [x] | 启用", screen);

            // Turning off row 0 should uncheck the high-temperature trigger and set trigger tr1's
            // status to 0.
            screen = phone.Run("toggle lv_trigger 0");
            Assert.Contains("[0] 高温报警 | [ ]", screen);
            Assert.Equal(0, (int)Cloud.State.Find(Cloud.State.Table("triggers"), "tr1")["status"]);
        }
    
        [Fact]
        public void AnExpertIsBooked()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick sub_userModule 4");
            var screen = phone.Run("tap exp_order.png");
            Assert.Contains("Label lbl_expert \"张教授\"", screen);

            phone.Run("type editor_content 番茄叶片发黄，请上门指导");
            screen = phone.Run("tap btnSave");
            Assert.Contains("TOAST 已预约", screen);
            // The booking is found in the cloud orders by the exact text typed.
            Assert.Contains(Cloud.State.Table("orders").OfType<JsonObject>(), o => (string)o["content"] == "番茄叶片发黄，请上门指导");
        }
    
        [Fact]
        public void AnotherPlantShowsOnlyItsOwnDiseases()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick sub_userModule 4");
            var screen = phone.Run("tap 选择种植");
            // The plant list order may vary, so row 0 is picked when it is the apple orchard and
            // row 1 otherwise.
            screen = WaitFor(phone, "苹果黄蚜", phone.Run($"pick plant_listview {(screen.Contains("[0] 苹果园红富士") ? 0 : 1)}"));
            Assert.Contains("[0] 苹果黄蚜", screen);
            Assert.DoesNotContain("番茄晚疫病", screen);
        }
    
        [Fact]
        public void AQuestionToAnExpertIsSentWithItsLastPhoto()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("pick sub_userModule 4");
            phone.Run("tap exp_knowlage.png");
            phone.Run("tap 添加");
            // Two photos are added, but the question should carry only the last one.
            phone.Run("tap image_add.png");
            phone.Run("answer 从相册选择");
            phone.Run("tap image_add.png");
            phone.Run("answer 从相册选择");
            phone.Run("type entry_desc 果实有斑点");
            phone.Run("tap 提交");
            var question = Cloud.State.Table("questions").OfType<JsonObject>().Single(q => (string)q["asking"] == "果实有斑点");
            // The pattern allows one image URL with a 32-hex-digit name and nothing after it, so a
            // comma-joined list fails.
            Assert.Matches("^http://[^/]+/files/images/[0-9a-f]{32}\\.jpg$", (string)question["photo"]);
        }
    
        [Fact]
        public void AWaterTankValveIsSwitchedOnFromItsDeviceList()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            phone.Run("pick kzl_type 4");
            var screen = phone.Run("pick lvwPoints 0");
            Assert.Contains("[3] 水罐液位 | 2.35m", screen);

            // the valve's switch (under the busy indicator while the command runs) shows the state the cloud pushed
            var valveOn = new Regex("Label \"补水阀\"\n(ActivityIndicator .*\n)?Switch \"on\"");
            // Carriage returns are removed because the regex joins its lines with a bare \n.
            screen = phone.Run("tap sw_bushuifa").Replace("\r", "");
            for (int i = 0; i < 20 && !valveOn.IsMatch(screen); i++)
                screen = phone.Run("wait 100").Replace("\r", "");
            Assert.Matches(valveOn, screen);
            Assert.Equal("1", (string)Cloud.State.Find(Cloud.State.Points, "2013")["value"]);
        }

        [Fact]
        public void ADeviceTypeListsItsDevicesAndARowChartsItsHistory()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            var screen = phone.Run("pick cjl_type 2");
            Assert.Contains("[0] 一号大棚HOBO记录仪 | 温度 | 23.4℃", screen);
            Assert.Contains("[1] 二号大棚HOBO记录仪 | 温度 | 21.9℃", screen);

            screen = phone.Run("pick lvwPoints 0");
            // The history rows and the chart are read from the page's own controls, lvwData and
            // chartView, instead of from screen text.
            var rows = (List<AgriIot.DataLogic.PointValue>)((Xamarin.Forms.ListView)phone.CurrentPage.FindByName("lvwData")).ItemsSource;
            var chart = (Microcharts.Forms.ChartView)((AgriIot.Views.ChartView)phone.CurrentPage.FindByName("chartView")).Content;
            Assert.NotEmpty(rows);
            // Values are parsed with the invariant culture, so "23.4" reads as 23.4 whatever the
            // locale, and the chart entries must match the rows one for one and in order.
            Assert.Equal(rows.Select(r => float.Parse(r.Value, CultureInfo.InvariantCulture)), chart.Chart.Entries.Select(e => e.Value));
            // The screen text must also report one chart point per history row.
            Assert.Contains($"Series \"LineChart\" ({rows.Count} points)", screen);
        }
    }
}
