/*
 * Turns a target linear speed into motion of the rolls' physics body, scrolls the roll texture and
 * sets audio. TargetSpeed stores the speed in degrees per second of roll rotation. InternalTick,
 * hooked to the physics world's tick in Start, converts it back to a linear velocity and feeds the
 * encoder. Leaving Run resets the speed, the encoder and the audio.
 */
using System;
using BulletSharp;
using UnityEngine;

public abstract class RollerConveyor : ComponentIO
{
	public float defaultConveyingSpeed = 0.3f;

	public float minConveyingSpeed = -0.8f;

	public float maxConveyingSpeed = 0.8f;

	public float textureSpeedK = 0.0025f;

	public Vector2 textureScrollDirection = new Vector2(0f, 1f);

	public Renderer rollsRenderer;

	public int rollsMaterialIndex;

	public Transform rollsTransform;

	public BtRigidBody rollsRB;

	private float _rollRadius;

	private float _maxRollAngularVelocity;

	private Vector2 _textureOffset = Vector2.zero;

	public float pitchK = 0.002f;

	public float minAudioVol = 0.01f;

	public float maxAudioVol = 0.2f;

	private float _targetSpeed;

	private AudioSource _audioSource;

	private Encoder _encoder;

	public float TargetSpeed
	{
		get
		{
			return _targetSpeed;
		}
		set
		{
			// Converts a linear speed to roll rotation in degrees per second. With a roll radius
			// of 0.1, a speed of 0.3 becomes 0.3·180/(0.1π) ≈ 171.9. Before Start reads the
			// radius, it is 0.
			_targetSpeed = value * 180f / (_rollRadius * (float)Math.PI);
		}
	}

	public float DefaultSpeed => defaultConveyingSpeed;

	public float MaxSpeed => maxConveyingSpeed;

	public float MinSpeed => minConveyingSpeed;

	private void Start()
	{
		_audioSource = GetComponent<AudioSource>();
		_encoder = GetComponent<Encoder>();
		_rollRadius = rollsTransform.GetChild(0).GetComponent<BtCylinderShape>().radius;
		// Maximum speed in the same degrees-per-second units, used later to scale the audio.
		_maxRollAngularVelocity = maxConveyingSpeed * 180f / (_rollRadius * (float)Math.PI);
		BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (BtDiscreteDynamicsWorld.Instance != null)
		{
			BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
		}
	}

	protected override void OnChangeToEdit()
	{
		ResetState();
	}

	protected override void ResetState()
	{
		TargetSpeed = 0f;
		_encoder.Reset();
		if (_audioSource.isPlaying)
		{
			_audioSource.Pause();
			_audioSource.Stop();
		}
	}

	private void InternalTick(DynamicsWorld world, float timeStep)
	{
		if (mediator.Current == Contexts.Run)
		{
			// Below 0.001 deg/s the body is handed back to the simulation and the encoder is not
			// stepped.
			if (Mathf.Abs(TargetSpeed) < 0.001f)
			{
				rollsRB.IsKinematic = false;
				return;
			}
			rollsRB.IsKinematic = true;
			// Converts back to linear speed: about 171.9 deg/s with radius 0.1 gives 0.3, applied
			// along the rolls' forward axis.
			float num = _targetSpeed * ((float)Math.PI / 180f) * _rollRadius;
			rollsRB.RigidBody.LinearVelocity = (rollsTransform.forward * num).ToBulletVector3();
			if (_encoder.IsEnabled)
			{
				_encoder.Execute(num, timeStep);
			}
		}
	}

	private void Update()
	{
		if (mediator.Current != Contexts.Run)
		{
			return;
		}
		if (scene.Paused)
		{
			if (_audioSource.isPlaying)
			{
				_audioSource.Pause();
			}
			return;
		}
		Common.OffsetTexture(rollsRenderer, rollsMaterialIndex, textureScrollDirection, ref _textureOffset, (0f - _targetSpeed) * textureSpeedK);
		// Sound plays above 0.05 deg/s; volume scales with the ratio to the maximum rotation
		// speed.
		Common.AdjustAudio(_audioSource, Mathf.Abs(_targetSpeed) > 0.05f, minAudioVol, maxAudioVol, _targetSpeed / _maxRollAngularVelocity, _targetSpeed * pitchK);
	}
}
