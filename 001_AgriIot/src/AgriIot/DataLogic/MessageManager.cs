/*
 * Queues alarm text in an unbounded channel and plays it one message at a time. Post can be called
 * from any thread and never waits; StartRecvMsg loops while the channel stays open, moves each
 * message to the main thread and waits for its playback call before reading the next, so one
 * running loop plays messages in posting order.
 */
using AgriIot.Serve;
using System.Threading.Channels;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 报警语音消息队列: App 启动时开始接收, 逐条在主线程播放(IMessage.PlayVoice)
    /// </summary>
    public sealed class MessageManager
    {
        public static MessageManager Instance { get; } = new MessageManager();

        private readonly Channel<string> m_messages = Channel.CreateUnbounded<string>();

        private MessageManager()
        {
        }

        public void Post(string message)
        {
            // On an unbounded channel TryWrite fails only once the channel is completed; the
            // result is not checked.
            m_messages.Writer.TryWrite(message);
        }

        public async Task StartRecvMsg()
        {
            while (await m_messages.Reader.WaitToReadAsync())
            {
                while (m_messages.Reader.TryRead(out string message))
                {
                    // played completes after PlayVoice returns, or at once when no IMessage is
                    // registered, so the loop waits only for that call to return, not for any
                    // sound to end.
                    var played = new TaskCompletionSource<bool>();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DependencyService.Get<IMessage>()?.PlayVoice(message);
                        played.TrySetResult(true);
                    });
                    await played.Task;
                }
            }
        }
    }
}
