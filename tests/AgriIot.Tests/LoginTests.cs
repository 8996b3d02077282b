/*
 * Drives the app through a scripted phone to check logging in: the seed account reaching the
 * tabbed pages, a wrong password being refused, a remembered password logging in by itself on the
 * next start, and logging out ending that. Each test gets phones from StartPhone. LogIn types the
 * account and password, ticks the remember box when asked, taps 登录 and waits, and ProgramTests
 * reuses it. A second StartPhone in the same test finds what the first phone saved, because the
 * data folder belongs to the test object, not to the phone.
 */
using System.Linq;
using AgriIot.Pages;
using Xamarin.Forms;
using Xunit;

namespace AgriIot.Tests
{
    public class LoginTests : PhoneTest
    {
        /// <summary>Logs in as the seed account, with or without remembering the password.</summary>
        public static string LogIn(Phone.Phone phone, bool remember)
        {
            phone.Run("type entAccount demo");
            phone.Run("type entPassword demo123");
            if (remember)
                phone.Run("toggle chkRememberPassword");
            phone.Run("tap 登录");
            // The returned screen is the one after the wait, so callers assert on the page that
            // the login led to.
            return phone.Run("wait 300");
        }

        [Fact]
        public void SeedAccountOpensTheTabsWithTheUnhandledAlarmCount()
        {
            var phone = StartPhone();
            var screen = LogIn(phone, false);

            var tabs = Assert.IsType<MainTabbedPage>(Application.Current.MainPage.Navigation.NavigationStack.Last());
            Assert.Equal(4, tabs.Children.Count);
            // The expected badge number is read from the cloud's live state, so the assertion
            // follows whatever alarms that state holds.
            int unhandled = Cloud.State.RealTimeAlarms().Count;
            Assert.Contains($"TABS [0] 首页* [1] 设备 [2] 报警 ({unhandled}) [3] 系统", screen);
            Assert.Contains("Label wea_loc \"郑州市\"", screen);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            var phone = StartPhone();
            phone.Run("type entAccount demo");
            phone.Run("type entPassword wrong");
            var screen = phone.Run("tap 登录");
            Assert.Contains("ALERT : 账号或密码错误 [确定]", screen);
            phone.Run("answer 确定");
        }

        [Fact]
        public void RememberedPasswordLogsInByItselfOnTheNextStart()
        {
            // This first phone is only used to save the remembered login. The next StartPhone
            // switches it off before starting again.
            LogIn(StartPhone(), true);

            var phone = StartPhone();
            phone.Run("wait 300");
            // Nothing was typed on this start, so reaching HomePage shows that the remembered
            // login ran by itself.
            Assert.IsType<AgriIot.Pages.Home.HomePage>(phone.CurrentPage);
            // The login page stays at the root of the navigation stack, with the saved account
            // filled in.
            Assert.Equal("demo", ((Entry)Application.Current.MainPage.Navigation.NavigationStack[0].FindByName("entAccount")).Text);

            // unticked at the next login: the start after it stays on the login page
            phone.Run("back");
            // Toggling unticks the box, and tapping 登录 then logs in without remembering.
            phone.Run("toggle chkRememberPassword");
            phone.Run("tap 登录");
            phone = StartPhone();
            phone.Run("wait 300");
            Assert.IsType<LoginPage>(phone.CurrentPage);
        }
    
        [Fact]
        public void LoggingOutEndsTheRememberedLogin()
        {
            var phone = StartPhone();
            LogIn(phone, true);
            // Tab 3 is the 系统 tab, which shows the 退出登录 button.
            phone.Run("tab 3");
            Assert.IsType<MainTabbedPage>(Application.Current.MainPage.Navigation.NavigationStack.Last());
            phone.Run("tap 退出登录");
            Assert.IsType<LoginPage>(phone.CurrentPage);

            // A restart after logging out must stay on the login page even though remember was
            // ticked.
            phone = StartPhone();
            phone.Run("wait 300");
            Assert.IsType<LoginPage>(phone.CurrentPage);
        }
    }
}
