/*
 * Drives a physics conveyor belt. Each physics tick eases the belt speed toward TargetSpeed, turns
 * the belt and its rigid body on or off around zero, and feeds an optional encoder. Each frame
 * scrolls the texture and tunes the sound from that same speed. Both loops act only in the Run
 * context, and switching to Edit zeroes the speed, the target and the encoder.
 */
using BulletSharp;
using UnityEngine;

public abstract class BeltConveyor : ComponentIO
{
    public Renderer beltRenderer;
    public int beltMaterialIndex;

    public Vector2 textureTile = new Vector2(1f, 2.5f);
    public float textureSpeedK = 1f;
    public Vector2 textureScrollDirection = new Vector2(0, 1);
    /// <summary>
    /// Accumulated scroll offset, advanced by reference in Update.
    /// </summary>
    protected Vector2 textureOffset = Vector2.zero;

    public float pitchK = 1;
    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.2f;

    public float TargetSpeed { get; set; }
    public float DefaultSpeed => defaultConveyingSpeed;
    public float MaxSpeed => maxConveyingSpeed;
    public float MinSpeed => minConveyingSpeed;

    public float defaultConveyingSpeed = 0.6f;
    public float minConveyingSpeed = -3.0f;
    public float maxConveyingSpeed = 3.0f;

    public float accelerationK = 10.0f;

    // If TRUE the belt disables kinematic while its speed is 0 and enables it while it is moving.
    public bool autoDisableKinematic = true;

    public BtRigidBody beltRB;

    public BeltConveyorGate ConveyorGate { get; protected set; }
    
    public BtLinearConveyorBelt belt;

    private AudioSource _audioSource;

    private Encoder _encoder;

    protected virtual void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _encoder = GetComponent<Encoder>();

        // Applies the texture tiling at startup too, not only on inspector edits.
        OnValidate();

        // OnDestroy unsubscribes, checking first that the world still exists.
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

    private void OnValidate()
    {
        if (beltRenderer != null)
        {
            Common.SetTextureST(beltRenderer, beltMaterialIndex, new Vector4(textureTile.x, textureTile.y, 0, 0));
        }
    }

    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Eases by a fixed share of the gap: with target 0.6, speed 0, timeStep 0.01 and
        // accelerationK 10, the speed becomes 0.06, then 0.114. If timeStep times accelerationK
        // exceeds 1, it steps past the target.
        belt.speed += (TargetSpeed - belt.speed) * timeStep * accelerationK;

        // Magnitudes under 0.001 snap to 0 and stop the belt; with autoDisableKinematic the body
        // is kinematic only while moving.
        if (Mathf.Abs(belt.speed) < 0.001f)
        {
            belt.speed = 0;

            if (autoDisableKinematic)
            {
                beltRB.IsKinematic = false;
            }

            belt.enabled = false;
        }
        else
        {
            if (autoDisableKinematic)
            {
                beltRB.IsKinematic = true;
            }

            belt.enabled = true;
        }

        if (_encoder && _encoder.IsEnabled)
        {
            _encoder.Execute(belt.speed, timeStep);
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
            // Pause audio.
            if (_audioSource.isPlaying)
            {
                _audioSource.Pause();
            }

            return;
        }

        #region conveyor belt texture and audio update
        Common.OffsetTexture(beltRenderer, beltMaterialIndex, textureTile, textureScrollDirection, ref textureOffset, -belt.speed * textureSpeedK);
        // Sound plays only above 0.05 in magnitude; volume uses the fraction of MaxSpeed, and
        // pitch scales with speed by pitchK.
        Common.AdjustAudio(_audioSource, Mathf.Abs(belt.speed) > 0.05f, minAudioVol, maxAudioVol, belt.speed / MaxSpeed, belt.speed * pitchK);
        #endregion conveyor belt texture and audio update
    }

    override protected void OnChangeToEdit()
    {
        ResetState();
    }

    override protected void ResetState()
    {
        belt.speed = 0;
        if (_encoder)
        {
            _encoder.Reset();
        }
        TargetSpeed = 0;

        // Only playing sound is stopped; a clip already paused by Update reports not playing and
        // stays paused.
        if (_audioSource.isPlaying)
        {
            _audioSource.Pause();
            _audioSource.Stop();
        }
    }
} 
