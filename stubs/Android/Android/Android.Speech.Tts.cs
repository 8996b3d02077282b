// Stands in for Android.Speech.Tts.TextToSpeech of Mono.Android: the stand-in phone has no speaker; what it
// is asked to say is kept in TextToSpeech.Spoken (the last 50) for the phone to print.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.Speech.Tts
{
    public enum QueueMode
    {
        Flush = 0,
    }

    public enum OperationResult
    {
        Error = -1,
        Success = 0,
    }

    public class TextToSpeech : Java.Lang.Object
    {
        /// <summary>The texts spoken, oldest first.</summary>
        public static readonly List<string> Spoken = new List<string>();

        // the engine binds after the constructor returns and then tells the listener, on the UI thread
        public TextToSpeech(Context context, IOnInitListener listener)
        {
            // Always reports Success in this stub, where Android's engine can report Error.
            if (listener != null)
                Xamarin.Forms.Internals.UiThread.Current.Post(_ => listener.OnInit(OperationResult.Success), null);
        }

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        public void Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            lock (Spoken)
            {
                Spoken.Add(text);
                if (Spoken.Count > 50)
                    Spoken.RemoveAt(0);
            }
        }
    }
}
