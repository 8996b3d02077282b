/*
 * Gives shared Forms code short and long Android toasts and text-to-speech playback through
 * DependencyService. The toast methods differ only in duration, and the middle-position variant
 * uses the default position. Speech uses one TextToSpeech engine held in static fields and shared
 * by every instance. The first PlayVoice creates the engine and parks its text in m_pending.
 * InitListener speaks that text once the engine reports success.
 */
using Android.App;
using Android.Speech.Tts;
using Android.Widget;
using AgriIot.Droid;
using AgriIot.Serve;

[assembly: Xamarin.Forms.Dependency(typeof(MessageAndroid))]
namespace AgriIot.Droid
{
    /// <summary>
    /// 提示信息（Toast）与语音播报的Android实现
    /// </summary>
    public class MessageAndroid : IMessage
    {
        private static TextToSpeech m_speech;
        private static bool m_ready;
        /// <summary>
        /// Holds only the latest text requested before the engine is ready, so any earlier waiting
        /// text is overwritten and never spoken.
        /// </summary>
        private static string m_pending;

        public void ShortAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }

        public void LongAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        public void ShowAlertMessageShort(string strValue)
        {
            Toast.MakeText(Application.Context, strValue, ToastLength.Short).Show();
        }

        //背景图片与图标只影响外观
        public void ShowToastLongHaveImage(string strValue, int bgImage, int icon)
        {
            Toast.MakeText(Application.Context, strValue, ToastLength.Long).Show();
        }

        public void ShowToastLongHaveImage_MiddlePosition(string strValue, int bgImage, int icon)
        {
            Toast.MakeText(Application.Context, strValue, ToastLength.Long).Show();
        }

        //播放语音信息
        public void PlayVoice(string strValue)
        {
            if (m_speech == null)
            {
                m_pending = strValue;
                m_speech = new TextToSpeech(Application.Context, new InitListener());
                return;
            }
            if (!m_ready)
            {
                m_pending = strValue;
                return;
            }
            // QueueMode.Flush drops whatever is still being spoken, so a new call cuts off the
            // previous announcement.
            m_speech.Speak(strValue, QueueMode.Flush, null, null);
        }

        private class InitListener : Java.Lang.Object, TextToSpeech.IOnInitListener
        {
            public void OnInit(OperationResult status)
            {
                // If init fails, m_ready stays false while m_speech is set, so every later call
                // only overwrites m_pending and nothing is spoken.
                if (status != OperationResult.Success || m_speech == null) return;
                m_ready = true;
                if (m_pending != null)
                {
                    m_speech.Speak(m_pending, QueueMode.Flush, null, null);
                    m_pending = null;
                }
            }
        }
    }
}
