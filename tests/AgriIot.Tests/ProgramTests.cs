/*
 * Edits the programs of the water-fertilizer machine from its 程序设置 page and checks both the
 * phone's screen and the cloud's stored tables. Programs reads one kind of program array from the
 * cloud's waterFertilizers entry whose deviceId is 104. OpenProgramSettings logs in without
 * remembering, opens the device tab's dranoro_type row, picks device row 0 and taps 程序设置. The
 * tests cover renaming a common program, hiding valves the program already has, keeping a
 * fractional factor on a round program reached through the 轮灌 tab, and deleting a round program.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace AgriIot.Tests
{
    /// <summary>The water-fertilizer machine's programs, edited from its 程序设置 page.</summary>
    public class ProgramTests : PhoneTest
    {
        /// <summary>
        /// First throws when no machine has deviceId 104. A missing kind key gives null, which the
        /// cast lets through.
        /// </summary>
        static JsonArray Programs(string kind) =>
            (JsonArray)Cloud.State.Table("waterFertilizers").OfType<JsonObject>().First(m => (int)m["deviceId"] == 104)[kind];

        static Phone.Phone OpenProgramSettings()
        {
            var phone = StartPhone();
            LoginTests.LogIn(phone, false);
            phone.Run("tab 1");
            phone.Run("tap dranoro_type");
            phone.Run("pick lvwDevices 0");
            phone.Run("tap 程序设置");
            return phone;
        }

        [Fact]
        public void ACommonProgramIsRenamedAndSaved()
        {
            var phone = OpenProgramSettings();
            // Row 1 of the common list is program i7-cp, as the asserts after saving show.
            var screen = phone.Run("pick lvw_program 1");
            Assert.Contains("Entry entry_name \"番茄滴灌\"", screen);

            phone.Run("type entry_name 番茄滴灌二");
            // The maximum is typed as text and must be stored as the number 2.
            phone.Run("type entry_maxv 2");
            screen = phone.Run("tap 保存");
            Assert.Contains("TOAST 程序修改成功", screen);
            // The list row shows the new name as soon as the save succeeds, without reopening the
            // page.
            Assert.Contains("[1] 番茄滴灌二 |", screen);
            var program = Programs("commonPrograms").OfType<JsonObject>().First(p => (string)p["id"] == "i7-cp");
            Assert.Equal("番茄滴灌二", (string)program["name"]);
            Assert.Equal(2, (int)program["maxV"]);
        }

        [Fact]
        public void AValveOfTheProgramIsNotOfferedAgain()
        {
            var phone = OpenProgramSettings();
            phone.Run("pick lvw_program 1");
            // The valve list of this program holds only valve 2, set to 10 minutes.
            Assert.Contains("[0] 2号阀 | 10分钟", phone.Run("tap 设置"));

            // The add icon opens the valve picker. Valve 1 is offered there, while valve 2,
            // already in the program, must not be.
            var screen = phone.Run("tap add_green.png");
            Assert.Contains("水肥一体机 | 1号阀", screen);
            Assert.DoesNotContain("水肥一体机 | 2号阀", screen);
        }

        [Fact]
        public void ARoundProgramKeepsAFractionalFactor()
        {
            var phone = OpenProgramSettings();
            phone.Run("tap 轮灌");
            phone.Run("pick lvw_program 0");
            phone.Run("tap entry_condition");
            phone.Run("pick peifang_listview 1");
            phone.Run("tap 编辑 #1");
            phone.Run("tap entry_condition");
            phone.Run("pick peifang_listview 1");
            phone.Run("tap add_green.png");
            // The slider at 0.5 shows 50%. The save further down must store 0.5 itself as the
            // factor, not a whole number.
            Assert.Contains("Label lbl_slider \"50%\"", phone.Run("choose slider_view 0.5"));
            phone.Run("toggle more_point_listview 0");
            phone.Run("tap 确定");
            phone.Run("type entry_open 30");

            Assert.Contains("TOAST 程序修改成功", phone.Run("tap 保存"));
            var program = Programs("roundingPrograms").OfType<JsonObject>().First(p => (string)p["id"] == "rp1");
            Assert.Equal(0.5, (double)program["factor"]);
        }

        [Fact]
        public void ARoundProgramIsDeletedFromItsEditPage()
        {
            var phone = OpenProgramSettings();
            phone.Run("tap 轮灌");
            phone.Run("pick lvw_program 1");
            phone.Run("tap entry_condition");
            phone.Run("pick peifang_listview 1");
            var screen = phone.Run("tap 编辑 #1");
            Assert.Contains("Entry entry_name \"果园轮灌\"", screen);
            Assert.Contains("Entry lbl_interval \"60\"", screen);

            phone.Run("tap 删除程序");
            // Answering 是 confirms the delete. The cloud's roundingPrograms table then no longer
            // holds i7-rp.
            screen = phone.Run("answer 是");
            Assert.Contains("TOAST 删除成功", screen);
            Assert.DoesNotContain(Programs("roundingPrograms").OfType<JsonObject>(), p => (string)p["id"] == "i7-rp");
        }
    }
}
