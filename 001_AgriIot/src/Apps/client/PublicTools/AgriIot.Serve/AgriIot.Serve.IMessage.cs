/*
 * Declares platform message services that pages reach through DependencyService: short and long
 * alerts, toasts with integer background and icon values, and voice playback.
 */
namespace AgriIot.Serve
{
    public interface IMessage
    {
        void ShortAlert(string message);

        void LongAlert(string message);

        void ShowAlertMessageShort(string strValue);

        void ShowToastLongHaveImage(string strValue, int bgImage, int icon);

        void ShowToastLongHaveImage_MiddlePosition(string strValue, int bgImage, int icon);

        //播放语音信息
        void PlayVoice(string strValue);
    }
}
