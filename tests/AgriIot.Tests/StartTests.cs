/*
 * Starts the app fresh and checks its login page: the account field and remember box are shown, an
 * empty login is refused with an alert, and the privacy web view points at the configured cloud.
 */
using AgriIot.Pages;
using Xunit;

namespace AgriIot.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void MainActivityShowsLoginPageAndAsksForTheAccount()
        {
            var phone = StartPhone();
            Assert.IsType<LoginPage>(phone.CurrentPage);
            var screen = phone.Screen();
            Assert.Contains("CustomEntry entAccount", screen);
            Assert.Contains("CheckBox chkRememberPassword", screen);

            // Tapping 登录 with the account still empty must raise the alert asking for the user
            // name.
            screen = phone.Run("tap 登录");
            Assert.Contains("ALERT : 请输入用户名 [确定]", screen);
            screen = phone.Run("answer 确定");
            Assert.DoesNotContain("ALERT", screen);

            // the privacy page's fixed address goes to the configured server, path kept
            var web = (AgriIot.Views.CustomWKWebView)phone.CurrentPage.FindByName("cus_wkview");
            // Cloud.Url always ends in one slash, so the page path is joined without doubling it.
            Assert.Equal(Cloud.Url + "PrivatePolycy", web.WebURL);
        }
    }
}
