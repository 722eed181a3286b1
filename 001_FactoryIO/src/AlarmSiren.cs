/*
 * Drives a siren's emissive colour and looping sound from IsOn, only in the Run context and only
 * while the scene is not paused. When IsOn turns off, the trigger fed with !IsOn starts a fade
 * that lowers the volume to zero over timeToFade seconds and then stops the sound. Turning on
 * again cancels any fade and restores the volume captured in Awake. ResetState runs on the switch
 * to Edit and silences the siren.
 */
using UnityEngine;

#region Class Documentation
/// <summary>
/// Behavior of the alarm siren
/// </summary>
#endregion

public class AlarmSiren : ComponentIO 
{
	private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

	#region Variables

	#region Internal

	public bool IsOn { get; set; }

	#endregion

	#region From Inspector

	public Renderer emissiveRenderer;
	public Color onColor = Color.green;
	public Color offColor = Color.gray;

	public float timeToFade = 3f;
	public float pitchK = 1f;

	#endregion

	#region Private

	float _fadingElasedTime;
	bool _fading;
	float _volume;

	AudioSource _audioSource;

	RTRIG _isOffRTrig = new RTRIG();
	protected override NumberSequence InstanceNumbers { get { return s_instanceNumbers; } }

	#endregion

	#endregion

	#region Monobehaviour Callbacks

	protected override void Awake()
	{
		base.Awake();
		_audioSource = GetComponent<AudioSource>();
		// Full volume, restored after each fade.
		_volume = _audioSource.volume;
	}

	protected override void OnChangeToEdit()
	{
		ResetState();
	}

	protected override void ResetState()
	{
		Common.SetEmissiveColor(emissiveRenderer, 0, offColor);

			if (_audioSource.isPlaying)
		{
			_audioSource.Pause();
			_audioSource.Stop();
		}

		_fading = false;
		_fadingElasedTime = 0f;

		// Feeds the current off-state to the trigger so that it starts from the reset state.
		_isOffRTrig.CLK(!IsOn);
	}

	private void Update()
	{
		if (mediator.Current != Contexts.Run)
			return;

		if (scene.Paused)
		{
			if (_audioSource.isPlaying)
				_audioSource.Pause();

			return;
		}

		if (_isOffRTrig.CLK(!IsOn))
			_fading = true;

		Common.SetEmissiveColor(emissiveRenderer, 0, IsOn ? onColor : offColor);

		if (IsOn)
		{
			if (_fading)
			{
				_audioSource.Pause();
				_audioSource.Stop();

				_fadingElasedTime = 0f;
				_fading = false;
				_audioSource.volume = _volume;
			}

			if (!_audioSource.isPlaying)
				_audioSource.Play();

			// Pitch follows simulation speed; pitchK 1 at timeScale 2 gives pitch 2.
			_audioSource.pitch = pitchK * Time.timeScale;
		}
		else
		{
			if (_fading)
			{
				if (_fadingElasedTime < timeToFade)
				{
					_fadingElasedTime += 1f * Time.deltaTime;
					// Example: volume 0.8 and timeToFade 3 after 1.5 s gives Lerp(0.8, 0, 0.5) =
					// 0.4.
					_audioSource.volume = Mathf.Lerp(_volume, 0, _fadingElasedTime / timeToFade);
				}
				else
				{
					_audioSource.Pause();
					_audioSource.Stop();
				}
			}
			else
			{
				_fadingElasedTime = 0f;
				_fading = false;
				_audioSource.volume = _volume;
			}
		}
	}

	#endregion
}
