/*
 * Runs a pivoting sorter arm with a moving belt through the Bullet physics world. Awake subscribes
 * to the world's internal tick, and OnDestroy unsubscribes. On each tick in Run, the hinge servo
 * set point steps toward a limit, belt speed eases toward its target, and the rollers and belt
 * bodies get velocities. Update scrolls the belt texture and drives both sounds, pausing them
 * while the scene is paused. Entering Run records the arm's state, and returning to Edit restores
 * it and zeroes motion and audio.
 */
using UnityEngine;

public class PivotArmSorter : ComponentIO
{
    /// <summary>
    /// Static, so every sorter draws from one sequence, which InstanceNumbers returns.
    /// </summary>
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers
    {
        get => s_instanceNumbers;
    }

    public Transform arm;
    public Renderer beltRenderer;
    public int beltMaterialIndex;

    public AudioSource armAudio;
    public AudioSource beltAudio;

    public float RotateDirection { get; set; }

    public float armSpeed = 50;

    public float beltSpeed = 2;

    public float beltSpeedK = 10;

    public float BeltTargetSpeed { get; set; }

    public float BeltSpeed { get => beltSpeed; }

    public Vector2 textureTile = new Vector2(1, 3);
    public float textureSpeedK = 1;
    public Vector2 textureScrollDirection = new Vector2(0, 1);
    private Vector2 _textureOffset = Vector2.zero;

    public float pitchK = 1;
    public float minAudioPitch = 0.35f;
    public float maxAudioPitch = 1.3333f;
    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.20f;

    private RBState _armState;
    public BtHingeConstraint armHinge;
    public BtRigidBody armRB;

    private float _speed = 0;

    public BtRigidBody KRB1;
    public BtRigidBody KRB2;
    public BtRigidBody KRB3;
    public BtRigidBody KRB4;
    public BtRigidBody KRB5;
    public BtRigidBody KRB6;
    private float _KRB_radius;

    public float LowLimit
    {
        get => armHinge.low;
        set => armHinge.low = value;
    }

    public float HighLimit
    {
        get => armHinge.high;
        set => armHinge.high = value;
    }

    protected override void Awake()
    {
        base.Awake();

        // Only KRB1's radius is read, yet the tick uses it to turn belt speed into angular
        // velocity for all four spinning rollers.
        _KRB_radius = KRB1.GetComponent<BtCylinderShape>().radius;

        // Applies the texture tiling at startup as well as on editor changes.
        OnValidate();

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

    void InternalTick(BulletSharp.DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Moves the servo set point at armSpeed degrees per second in the direction's sign; zero
        // holds it still. Clamping keeps it inside the hinge limits.
        armHinge.servoAngleSetPoint += System.Math.Sign(RotateDirection) * timeStep * armSpeed;
        armHinge.servoAngleSetPoint = Mathf.Clamp(armHinge.servoAngleSetPoint, LowLimit, HighLimit);

        // First-order easing: each tick closes timeStep*beltSpeedK of the gap, so with target 2,
        // speed 0, step 1/60 and K 10, speed becomes 0.333.
        _speed += (BeltTargetSpeed - _speed) * timeStep * beltSpeedK;
        // Snapping to exactly zero lets Update's Approximately check treat the belt as stopped.
        if (Mathf.Abs(_speed) < 0.001f)
        {
            _speed = 0;
        }

        var beltVelocity = (arm.transform.up * _speed).ToBulletVector3();
        // The roller surface speed matches the belt: angular speed is v/r about the arm's right
        // axis, so 2 m/s on radius 0.05 gives 40 rad/s.
        var rollersAngularVelocity = (arm.transform.right * _speed).ToBulletVector3() / _KRB_radius;

        KRB1.RigidBody.AngularVelocity = rollersAngularVelocity;
        KRB2.RigidBody.LinearVelocity = beltVelocity;
        KRB3.RigidBody.AngularVelocity = rollersAngularVelocity;
        KRB4.RigidBody.AngularVelocity = rollersAngularVelocity;
        // KRB5 gets the opposite linear velocity to KRB2.
        KRB5.RigidBody.LinearVelocity = -beltVelocity;
        KRB6.RigidBody.AngularVelocity = rollersAngularVelocity;
    }

    protected override void OnChangeToRun()
    {
        // ResetState applies this snapshot, so the arm returns to where it stood when Run began.
        _armState = new RBState(arm);
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void ResetState()
    {
        armHinge.servoAngleSetPoint = 0;
        _speed = 0;
        _armState.Apply(armRB, arm);

        if (armAudio.isPlaying)
        {
            armAudio.Pause();
            armAudio.Stop();
        }

        if (beltAudio.isPlaying)
        {
            beltAudio.Pause();
            beltAudio.Stop();
        }

        BeltTargetSpeed = 0;
    }

    private void Update()
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        if (scene.Paused)
        {
            if (armAudio.isPlaying)
            {
                armAudio.Pause();
            }

            if (beltAudio.isPlaying)
            {
                beltAudio.Pause();
            }

            return;
        }

        // The offset accumulates in _textureOffset, so scroll speed follows the eased belt speed,
        // including its sign.
        Common.OffsetTexture(beltRenderer, beltMaterialIndex, textureTile, textureScrollDirection, ref _textureOffset, _speed * textureSpeedK);

        var speed = armRB.RigidBody.AngularVelocity.Length;

        // Volume scales with _speed relative to beltSpeed, and pitch with _speed times pitchK.
        Common.AdjustAudio(beltAudio, !Mathf.Approximately(_speed, 0), minAudioVol, maxAudioVol, _speed / beltSpeed, _speed * pitchK);
        // The arm sound uses the magnitude of the arm body's angular velocity, scaled by 3.8, for
        // both volume and pitch.
        Common.AdjustAudio2(armAudio, Mathf.Abs(speed) > 0.001f, minAudioVol, maxAudioVol, speed / 3.8f, minAudioPitch, maxAudioPitch, speed / 3.8f);
    }
}
