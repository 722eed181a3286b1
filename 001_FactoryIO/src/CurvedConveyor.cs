/*
 * Base class for curved conveyors. Each physics tick in Run, it spins the rolls body about the
 * axis transform at TargetSpeed / _radius and feeds the encoder. Awake measures _radius from the
 * axis to the outerRadius marker, so TargetSpeed is the linear speed at that marker. Update
 * scrolls the roll texture and adjusts audio from TargetSpeed. Subclasses supply the instance
 * numbering.
 */
using UnityEngine;
using BulletSharp;

public abstract class CurvedConveyor : ComponentIO
{
    public float defaultSpeed = 0.6f;
    public float minSpeed = -0.8f;
    public float maxSpeed = 0.8f;

    public Renderer rollsRenderer;
    public int rollsMaterialIndex;
    public float textureSpeedK = 2.25f;
    public Vector2 textureScrollDirection = new Vector2(0, 1);
    protected Vector2 textureOffset = Vector2.zero;

    public Transform axis;
    public Transform outerRadius;
    public BtRigidBody rollsRB;

    public float pitchK = 0.002f;

    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.2f;
    public float cntVel = 0.1f;
    /// <summary>
    /// Distance from axis to outerRadius, set in Awake.
    /// </summary>
    public float _radius;
    AudioSource _audioSource;
    Encoder _encoder;

    public float TargetSpeed { get; set; }
    public float DefaultSpeed => defaultSpeed;
    public float MaxSpeed => maxSpeed;
    public float MinSpeed => minSpeed;
    /// <summary>
    /// The direction-sign renderers are found under Struct/CW and Struct/CCW.
    /// </summary>
    public bool ShowCWSign { get { return _cwSign.enabled; } set { _cwSign.enabled = value; } }
    public bool ShowCCWSign { get { return _ccwSign.enabled; } set { _ccwSign.enabled = value; } }

    Renderer _cwSign;
    Renderer _ccwSign;

    protected override void Awake()
    {
        base.Awake();

        _audioSource = GetComponent<AudioSource>();

        _encoder = GetComponent<Encoder>();
        _cwSign = transform.Find("Struct/CW").GetComponent<Renderer>();
        _ccwSign = transform.Find("Struct/CCW").GetComponent<Renderer>();

        // For example, a 1.0 radius gives 0.6 rad/s at the default speed of 0.6.
        _radius = Vector3.Distance(axis.position, outerRadius.position);

        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run)
            return;

        // At near-zero speed, the body is left dynamic and the encoder is not advanced.
        if (Mathf.Approximately(0f, TargetSpeed))
        {
            rollsRB.IsKinematic = false;
            return;
        }
        rollsRB.IsKinematic = true;
        
        // Positive speed turns the rolls about −axis.up.
        rollsRB.RigidBody.AngularVelocity = (-axis.up * TargetSpeed / _radius).ToBulletVector3();

        // The encoder is only fed while moving and while it is enabled.
        if (_encoder.IsEnabled)
            _encoder.Execute(TargetSpeed, timeStep);
    }

    void Update()
    {
        if (mediator.Current != Contexts.Run)
            return;

        if (scene.Paused)
        {
            if (_audioSource.isPlaying)
                _audioSource.Pause();
            
            return;
        }

        // The scroll uses the negated speed times textureSpeedK.
        Common.OffsetTexture(rollsRenderer, rollsMaterialIndex, textureScrollDirection, ref textureOffset, -TargetSpeed * textureSpeedK);

        // Sound is on above |0.05|. The volume factor is speed over _radius * maxSpeed, and the
        // pitch is speed * pitchK.
        Common.AdjustAudio(_audioSource, Mathf.Abs(TargetSpeed) > 0.05f, minAudioVol, maxAudioVol, TargetSpeed / (_radius * maxSpeed), TargetSpeed * pitchK);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (BtDiscreteDynamicsWorld.Instance != null)
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void ResetState()
    {
        // Resets the speed, the encoder and the audio.
        TargetSpeed = 0;
        _encoder.Reset();
     
        if (_audioSource.isPlaying)
        {
            _audioSource.Pause();
            _audioSource.Stop();
        }
    }
}
