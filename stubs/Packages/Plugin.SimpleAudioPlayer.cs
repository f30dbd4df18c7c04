// Stands in for Plugin.SimpleAudioPlayer: the phone's speaker. Load loads a sound and Play
// (re)starts it; what starts and stops playing is written to what the user sees.
using Plugin.SimpleAudioPlayer.Abstractions;
using Stubs;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Loop { get; set; }
        bool Load(string fileName);
        void Play();
        void Stop();
    }

    public static class CrossSimpleAudioPlayer
    {
        public static ISimpleAudioPlayer Current { get; } = new Speaker();
    }
}

// The app also imports this namespace (CalculatePage.Conversions.cs); the speaker lives in it.
namespace Plugin.SimpleAudioPlayer.Abstractions
{
    class Speaker : ISimpleAudioPlayer
    {
        string loaded, playing;

        public bool Loop { get; set; }

        public bool Load(string fileName)
        {
            lock (this)
                loaded = fileName;
            return true;
        }

        public void Play()
        {
            string started;
            lock (this)
                started = playing = loaded;
            if (started != null)
                Phone.Say("sound: " + started + (Loop ? " (loop)" : ""));
        }

        public void Stop()
        {
            string stopped;
            lock (this)
            {
                stopped = playing;
                playing = null;
            }
            if (stopped != null)
                Phone.Say("sound stopped: " + stopped);
        }
    }
}
