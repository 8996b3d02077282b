/*
 * Forwards alarm text from one eagerly created instance to MessageManager's queue, dropping null
 * or empty content so no blank entry is queued for voice playback.
 */
using AgriIot.DataLogic;

namespace AgriIot.Common
{
    /// <summary>
    /// 报警通知: 收到的报警内容交给 MessageManager 依次语音播报
    /// </summary>
    public sealed class NoificationManager
    {
        private static readonly NoificationManager m_instance = new NoificationManager();

        private NoificationManager()
        {
        }

        public static NoificationManager GetInstance()
        {
            return m_instance;
        }

        public void MessageReceived(string content)
        {
            if (!string.IsNullOrEmpty(content))
            {
                MessageManager.Instance.Post(content);
            }
        }
    }
}
