// Stand-in for Xam.Plugin.SimpleAudioPlayer (CrossSimpleAudioPlayer, ISimpleAudioPlayer): the phone's speaker.
// A loaded sound plays until it is stopped; the phone has no sound, so playing only shows in IsPlaying.
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new PhoneAudioPlayer();
    }

    sealed class PhoneAudioPlayer : ISimpleAudioPlayer
    {
        byte[] m_sound;
        public bool IsPlaying { get; private set; }

        public bool Load(Stream audioStream)
        {
            if (audioStream == null) return false;
            var copy = new MemoryStream();
            audioStream.CopyTo(copy);
            m_sound = copy.ToArray();
            return true;
        }

        public void Play() { if (m_sound != null) IsPlaying = true; }
        public void Stop() { IsPlaying = false; }
    }
}
