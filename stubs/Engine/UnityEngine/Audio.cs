// Stand-in for the Unity engine: audio (AudioSource, AudioClip, AudioListener, AudioType); silent, but the state is kept.
using System;

namespace UnityEngine
{
    public enum AudioType
    {
        UNKNOWN = 0,
        OGGVORBIS = 14
    }

    public class AudioClip : Object
    {
        /// <summary>Length in seconds (placeholders are one second long).</summary>
        public float length { get; private set; } = 1f;
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 1;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.channels = channels;
            clip.frequency = Math.Max(1, frequency);
            clip.length = lengthSamples / (float)clip.frequency;
            return clip;
        }

        /// <summary>A blank one-second placeholder (art is not loaded).</summary>
        internal static AudioClip Placeholder(string name)
        {
            return Create(name, 44100, 1, 44100, false);
        }
    }

    /// <summary>Plays nothing; a non-looping clip counts as playing for its length.</summary>
    public class AudioSource : Behaviour
    {
        private bool playing;
        private bool paused;
        private float startedAt;
        private float pausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying
        {
            get
            {
                if (!playing || paused)
                {
                    return false;
                }
                // Playback time is read from Time.time as the frame loop advances it, while Unity
                // plays audio on its own clock. A looping source with no clip also counts as
                // playing here, unlike Unity, where Play without a clip leaves isPlaying false.
                if (!loop && (clip == null || Time.time >= startedAt + clip.length))
                {
                    playing = false;
                    return false;
                }
                return true;
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            playing = true;
            paused = false;
            startedAt = Time.time + Math.Max(0f, delay);
        }

        public void Pause()
        {
            if (playing && !paused)
            {
                paused = true;
                pausedAt = Time.time;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                startedAt += Time.time - pausedAt;
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }
    }

    public class AudioListener : Behaviour
    {
    }
}
