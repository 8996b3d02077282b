using Xunit;

namespace AgriIot.Tests
{
    public class LoginTests : PhoneTest
    {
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
    }
}
