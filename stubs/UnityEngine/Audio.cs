// Stand-in for the game engine's audio (AudioSource, AudioClip, AudioListener, AudioSettings, and the mixer in
// UnityEngine.Audio). No sound is played: the values are kept, and a source plays for the length of its clip at
// its pitch (or until stopped, when it loops), so isPlaying and time behave as documented.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioSpeakerMode { Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
    }

    public static class AudioSettings
    {
        static AudioConfiguration _configuration = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo };

        /// <summary>The speaker mode of the (absent) output device: stereo.</summary>
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static AudioConfiguration GetConfiguration() => _configuration;
        public static bool Reset(AudioConfiguration config)
        {
            _configuration = config;
            return true;
        }
    }

    public static class AudioListener
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioClip : Object
    {
        int _samples, _frequency = 44100;

        public float length => _frequency > 0 ? (float)_samples / _frequency : 0f;

        /// <summary>A clip of the given length (how the start makes the sounds); its samples are silence here.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        bool _playing, _paused;
        double _elapsed;
        float _lastTime;

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }

        public bool isPlaying
        {
            get
            {
                Advance();
                return _playing && !_paused;
            }
        }

        /// <summary>The play position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                Advance();
                return clip == null ? 0f : (float)_elapsed;
            }
            set
            {
                Advance();
                _elapsed = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length);
            }
        }

        public void Play()
        {
            if (clip == null || !isActiveAndEnabled) return;
            Advance();
            _playing = true;
            _paused = false;
            _elapsed = 0;
        }
        public void Pause()
        {
            Advance();
            _paused = true;
        }
        public void Stop()
        {
            _playing = _paused = false;
            _elapsed = 0;
        }
        /// <summary>Plays the clip over what is playing; nothing is heard here and the source's state is unchanged.</summary>
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }

        /// <summary>Moves the play position by the unscaled time since the last look, at the source's pitch.</summary>
        void Advance()
        {
            float now = Time.unscaledTime;
            float dt = now - _lastTime;
            _lastTime = now;
            if (!_playing || _paused || clip == null || dt <= 0f) return;
            _elapsed += dt * Math.Abs(pitch);
            float len = clip.length;
            if (_elapsed < len) return;
            if (loop && len > 0f) _elapsed %= len;
            else Stop();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
