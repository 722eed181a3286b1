/*
 * Simulates a stacker crane using Bullet slider constraints for a cart, a lifting platform and two
 * fork stages, and exposes targets, limits and sensor flags for operating modes to drive. Start
 * caches the sliders, bodies and travel limits and hooks InternalTick into the physics world's
 * tick. In Run, each tick moves every servo setpoint toward its target at a bounded speed, updates
 * the motion and fork limit flags, and converts cart and platform positions into 0–10 voltages.
 * Entering Run snapshots the bodies and entering Edit restores them through ResetState, while
 * Update drives the chain texture scroll and motor audio from body velocities.
 */
using BulletSharp;
using UnityEngine;

public class StackerCrane : ComponentIO
{
    /// <summary>
    /// Static, so all StackerCrane instances share one number sequence.
    /// </summary>
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();
    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    /// <summary>
    /// Setpoint speed per second for the cart and platform; the forks use half of it.
    /// </summary>
    public float bodiesSpeed = 0.5f;
    public float chainTextureSpeedK = 0.135f;

    public Transform platform;
    private BtRigidBody _platformRB;
    private RBState _platformState;
    private BtSliderConstraint _platformSlider;
    public Renderer chainRenderer;
    public int chainMaterialIndex = 0;
    private Vector2 _chainTextureOffset = Vector2.zero;
    public Vector2 scrollDirection = new Vector2(0, -1);

    public Transform cart;
    private BtRigidBody _cartRB;
    private RBState _cartState;
    private BtSliderConstraint _cartSlider;

    public Transform middleForks;
    private BtRigidBody _middleForksRB;
    private RBState _middleForksState;
    private BtSliderConstraint _middleForksSlider;

    public Transform topForks;
    private BtRigidBody _topForksRB;
    private RBState _topForksState;
    private BtSliderConstraint _topForksSlider;

    public AudioSource forksAudio, cartAudio, platformAudio;
    public float cartPitchK = 1f, platformPitchK = 1f;
    public float minAudioVol = 0.01f, maxAudioVol = 0.2f;
    /// <summary>
    /// Set by ResetState so that the next physics tick skips the target clamp once.
    /// </summary>
    private bool _reseted = false;
    /// <summary>
    /// Forks audio pitch captured in Start and used unchanged afterwards.
    /// </summary>
    private float _forksPitchVal = 0f;

    #region Public Properties

    //Limits
    public bool LeftLimit { get; private set; }
    public bool RightLimit { get; private set; }
    public bool MiddleLimit { get; private set; }
    public bool MovingHorizontally { get; private set; }
    public bool MovingVertically { get; private set; }

    //Physical limits
    public float CartUpperLimit { get; private set; }
    public float CartLowerLimit { get; private set; }
    public float PlatformUpperLimit { get; private set; }
    public float PlatformLowerLimit { get; private set; }
    public float ForksUpperLimit { get; private set; }
    public float ForksLowerLimit { get; private set; }

    //Public properties for external control (simulation taks)
    public float CartTargetPos { get; set; }
    public float PlatformTargetPos { get; set; }
    public float ForksTargetPos { get; set; } //[-ForkUpperLimit, ForkUpperLimit]

    //Properties for accesing current positions as voltages 
    public float CartCurrentPositionVoltage { get; private set; }
    public float PlatformCurrentPositionVoltage { get; private set; }

    #endregion //Public Properties

    private void Start()
    {
        // Platform support
        _platformSlider = platform.GetComponent<BtSliderConstraint>();
        // Cart and platform limits come straight from each slider's linear limits, so operating
        // modes map their signals onto the physical travel.
        PlatformUpperLimit = _platformSlider.upperLinLimit;
        PlatformLowerLimit = _platformSlider.lowerLinLimit;
        _platformRB = platform.GetComponent<BtRigidBody>();

        // Middle forks support
        _middleForksSlider = middleForks.GetComponent<BtSliderConstraint>();
        _middleForksRB = middleForks.GetComponent<BtRigidBody>();

        // Top forks support
        ForksUpperLimit = _middleForksSlider.upperLinLimit;
        _topForksSlider = topForks.GetComponent<BtSliderConstraint>();
        _topForksRB = topForks.GetComponent<BtRigidBody>();

        // Cart support
        _cartSlider = cart.GetComponent<BtSliderConstraint>();
        CartUpperLimit = _cartSlider.upperLinLimit;
        CartLowerLimit = _cartSlider.lowerLinLimit;
        _cartRB = cart.GetComponent<BtRigidBody>();

        // Forks start centred, so the middle limit reads true before any tick runs.
        MiddleLimit = true; // inits middle forks limit as true

        _forksPitchVal = forksAudio.pitch;

        //Add update functions to fixed update cylce of the bullet world
        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // Limits each target to within 0.6 of its slider's current position and writes the clamped
        // value back to the public property. For example, a cart at 1.0 that is asked for 3.0 gets
        // 1.6 on this tick, and the controller's next write restores the far target. On the first
        // tick after ResetState this clamp is skipped, so the zero targets it wrote pass through
        // unchanged.
        if (!_reseted)
        {
            CartTargetPos = Mathf.Clamp(CartTargetPos, _cartSlider.Constraint.LinearPos - 0.6f, _cartSlider.Constraint.LinearPos + 0.6f);
            PlatformTargetPos = Mathf.Clamp(PlatformTargetPos, _platformSlider.Constraint.LinearPos - 0.6f, _platformSlider.Constraint.LinearPos + 0.6f);
            ForksTargetPos = Mathf.Clamp(ForksTargetPos, _topForksSlider.Constraint.LinearPos - 0.6f, _topForksSlider.Constraint.LinearPos + 0.6f);
        }
        else
        {
            _reseted = false;
        }

        // Called every tick, so the setpoints keep advancing until they reach their targets.
        DriveCart(CartTargetPos, timeStep);
        LiftPlatform(PlatformTargetPos, timeStep);
        StretchForks(ForksTargetPos, timeStep);

        // Maps a position into 0–10 across the slider's travel: with limits 0 and 2 and a position
        // of 0.5, 10 × 0.5 / 2 gives 2.5. Equal limits would divide by zero.
        CartCurrentPositionVoltage = 10f * (_cartSlider.Constraint.LinearPos - CartLowerLimit) / (CartUpperLimit - CartLowerLimit);
        PlatformCurrentPositionVoltage = 10f * (_platformSlider.Constraint.LinearPos - PlatformLowerLimit) / (PlatformUpperLimit - PlatformLowerLimit);
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    /// <summary>
    /// Snapshots all four bodies as Run starts; ResetState restores these snapshots when switching
    /// back to Edit.
    /// </summary>
    protected override void OnChangeToRun()
    {
        //Save simulation start states
        _cartState = new RBState(cart);
        _platformState = new RBState(platform);
        _middleForksState = new RBState(middleForks);
        _topForksState = new RBState(topForks);
    }

    protected override void ResetState()
    {
        // Both fork stages and the fork target go to 0 together, so the forks return to the centre
        // and stay there.
        ForksTargetPos = _topForksSlider.linServoPosSetPoint = _middleForksSlider.linServoPosSetPoint = 0f;
        CartTargetPos = _cartSlider.linServoPosSetPoint = 0f;
        PlatformTargetPos = _platformSlider.linServoPosSetPoint = 0f;

        MovingHorizontally = false;
        MovingVertically = false;

        LeftLimit = false;
        RightLimit = false;

        MiddleLimit = true;

        CartCurrentPositionVoltage = 0f;
        PlatformCurrentPositionVoltage = 0f;

        // Restores the body poses saved in OnChangeToRun, so OnChangeToRun must have run before a
        // reset.
        _cartState.Apply(_cartRB, cart);
        _platformState.Apply(_platformRB, platform);
        _middleForksState.Apply(_middleForksRB, middleForks);
        _topForksState.Apply(_topForksRB, topForks);

        // Each playing source gets Pause and then Stop, so every motor sound ends at once.
        if (cartAudio.isPlaying)
        {
            cartAudio.Pause();
            cartAudio.Stop();
        }
        if (platformAudio.isPlaying)
        {
            platformAudio.Pause();
            platformAudio.Stop();
        }
        if (forksAudio.isPlaying)
        {
            forksAudio.Pause();
            forksAudio.Stop();
        }

        _reseted = true;
    }

    private void Update()
    {
        if (mediator.Current != Contexts.Run)
        {
            return;
        }

        // While paused, sounds are paused rather than stopped, and the chain and audio updates are
        // skipped.
        if (scene.Paused)
        {
            if (platformAudio.isPlaying)
            {
                platformAudio.Pause();
            }
            if (cartAudio.isPlaying)
            {
                cartAudio.Pause();
            }
            if (forksAudio.isPlaying)
            {
                forksAudio.Pause();
            }

            return;
        }

        // Platform speed is the world Y velocity. Cart and fork speeds are single components of
        // each body's velocity after passing it through that transform's TransformDirection.
        float platformLinVel = _platformRB.RigidBody.LinearVelocity.Y;
        float cartLinVel = cart.TransformDirection(_cartRB.RigidBody.LinearVelocity.ToUnityVector3()).z;
        float middleForkLinVel = topForks.TransformDirection(_topForksRB.RigidBody.LinearVelocity.ToUnityVector3()).x;

        // The chain texture scrolls with platform speed scaled by chainTextureSpeedK, so it stops
        // when the platform stops.
        Common.OffsetTexture(chainRenderer, chainMaterialIndex, scrollDirection, ref _chainTextureOffset, platformLinVel * chainTextureSpeedK);
        // Each sound is switched on only above a small speed threshold: 0.001 for the platform and
        // cart, 0.005 for the forks. The forks keep the pitch saved in Start, while the other two
        // scale their pitch with speed.
        Common.AdjustAudio(platformAudio, Mathf.Abs(platformLinVel) > 0.001f, minAudioVol * 2f, maxAudioVol, platformLinVel / 2f, platformLinVel * platformPitchK);
        Common.AdjustAudio(cartAudio, Mathf.Abs(cartLinVel) > 0.001f, minAudioVol, maxAudioVol * .5f, cartLinVel / 2f, cartLinVel * cartPitchK);
        Common.AdjustAudio(forksAudio, Mathf.Abs(middleForkLinVel) > 0.005f, minAudioVol, maxAudioVol, middleForkLinVel / 2f, _forksPitchVal);
    }

    #region Control

    private void DriveCart(float target, float timeStep)
    {
        // Delta is measured from the actual slider position, not from the setpoint, so the moving
        // flag stays true until the body has arrived, even after the setpoint has reached the
        // target.
        float delta = Mathf.Abs(_cartSlider.Constraint.LinearPos - target);
        // With bodiesSpeed 0.5 and a 0.02 s step, the setpoint moves at most 0.01 per tick.
        float step = bodiesSpeed * timeStep;
        _cartSlider.linServoPosSetPoint = Mathf.MoveTowards(_cartSlider.linServoPosSetPoint, target, step);
        MovingHorizontally = delta > 0.001f;
    }

    private void LiftPlatform(float target, float timeStep)
    {
        float delta = Mathf.Abs(_platformSlider.Constraint.LinearPos - target);
        float step = bodiesSpeed * timeStep;
        _platformSlider.linServoPosSetPoint = Mathf.MoveTowards(_platformSlider.linServoPosSetPoint, target, step);
        MovingVertically = delta > 0.001f;
    }

    private void StretchForks(float target, float timeStep)
    {
        float delta = Mathf.Abs(_topForksSlider.Constraint.LinearPos - target);
        // Forks move at half speed, which is 0.005 per tick in the same example. Both stages get
        // the same setpoint and so move together.
        float step = (bodiesSpeed / 2) * timeStep;
        _topForksSlider.linServoPosSetPoint = Mathf.MoveTowards(_topForksSlider.linServoPosSetPoint, target, step);
        _middleForksSlider.linServoPosSetPoint = Mathf.MoveTowards(_middleForksSlider.linServoPosSetPoint, target, step);

        // A limit flag is set only when the top forks are within 0.001 of the target, and the sign
        // of the target picks which one: positive is left, zero is middle and negative is right.
        // While the forks are travelling, all three flags are false.
        LeftLimit = delta < 0.001f && target > 0f;
        MiddleLimit = delta < 0.001f && target == 0f;
        RightLimit = delta < 0.001f && target < 0f;
    }
    #endregion //Control

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Skips unsubscribing when the physics world no longer exists.
        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
        }
    }
}
