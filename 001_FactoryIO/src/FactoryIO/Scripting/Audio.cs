using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Audio;

namespace FactoryIO.Scripting
{
	/// <summary>
	/// Applies global sound settings and keeps the mixer pitch in step with simulation speed.
	/// </summary>
	public class Audio : MonoBehaviour
	{
		public AnimationCurve stretchCurve;
		public AudioMixerGroup audioMixer;

		private bool _enabled;
		private float _volume;

		private void Awake()
		{
			// Set the best configuration so the AudioSource is optimized
			AudioConfiguration config = AudioSettings.GetConfiguration();
			config.speakerMode = AudioSettings.driverCapabilities;
			// AudioSettings.Reset restarts the audio system, so it runs in Awake before sounds
			// start playing.
			AudioSettings.Reset(config);

            Reset();
        }

		void Update()
		{
            float pitch = Time.timeScale;

            // O "pitch" é EXPONENCIAL, o que faz com que o som resultante suba demasiado de tom ao aproximar da velocidade máxima.
            // Por isso temos de usar o "stretchCurve".
            pitch = stretchCurve.Evaluate(pitch);

			// The pitch shift is the inverse of the pitch, e.g. a pitch of 2 gives a shift of 0.5.
			audioMixer.audioMixer.SetFloat("Timescaled-Pitch", pitch);
			audioMixer.audioMixer.SetFloat("Timescaled-PitchShift", 1.0f / pitch);
		}

		#region Overrides

		// Converts the whole class to command lines.
		public string ToCommandLines()
		{
			StringBuilder commandLines = new StringBuilder();
			commandLines.AppendLine($"audio.enabled = {EnableSound.ToString()}");
			commandLines.AppendLine($"audio.volume = {Volume.ToString(CultureInfo.InvariantCulture)}");
			return commandLines.ToString();
		}

		// Resets all the settings to its prefered defauts.
		public void Reset()
		{
			EnableSound = true;
			Volume = 1f;
		}

		#endregion

		#region Scripting API

		// EnableSound.
		public bool EnableSound
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				// The listener volume is zero while sound is off but the stored volume is kept, so
				// re-enabling restores it.
				AudioListener.volume = EnableSound ? _volume : 0;
			}
		}

		// Volume.
		public float Volume
		{
			get { return _volume; }
			set
			{
				// Volume is clamped to 0..1, e.g. 1.5 becomes 1.
				_volume = Mathf.Clamp01(value);
				AudioListener.volume = EnableSound ? _volume : 0;
			}
		}

		#endregion
	}


}
