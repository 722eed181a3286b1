/*
 * Runs a machining center as a state machine that advances on each step of the Bullet physics
 * world. The vision ray spots a raw part, the arm picks it and carries it into the CNC, the door
 * closes, a lid or base is milled over a set time, and the arm carries the result to the exit bay.
 * Arm motion comes from scrubbing two manual clips whose timed events set flags on
 * RoboticArmAnimationEvents, and the states poll those flags to move on. Outside commands only
 * change _commandState, which each state reads on its own tick. ResetState restores the arm poses
 * and door captured in Start and OnChangeToRun, clears counters and destroys every produced item.
 */
using UnityEngine;
using System.Collections.Generic;
using FastRPC;
using BulletSharp;

/// <summary>
/// Representation of a machining center.
/// </summary>
[RequireComponent(typeof(MachiningCenterRobot))]
[RequireComponent(typeof(MachiningCenterSwitchBoard))]
public class MachiningCenter : ComponentIO { 
    /// <summary>
    /// Holds each instance made by ManufactureItem; DestroyManufacturedItems walks it backwards,
    /// skips entries already destroyed elsewhere, then clears it.
    /// </summary>
    private readonly List<GameObject> _itemsManufactured = new List<GameObject>();

    /// <summary>
    /// Static, so one sequence is shared by all MachiningCenter instances and handed to the base
    /// through InstanceNumbers.
    /// </summary>
    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    #region FactoryIO references
    private MachiningCenterRobot _robot;

    private MachiningCenterSwitchBoard _switchBoard;

    private MachingCenterCNC _cnc;

    private RoboticArmAnimationEvents _animationEvents;

    /// <summary>
    /// Every transform under the robot's main transform; the two arrays below hold their starting
    /// local poses at the same indexes, captured in Start and written back in ResetState.
    /// </summary>
    private Transform[] _roboticParts;

    private Vector3[] _robotPartPositions;

    private Quaternion[] _robotPartRotations;

    private BtSliderConstraint _doorSlider;

    private BtRigidBody _doorRB;

    /// <summary>
    /// Door pose captured on entering run; ResetState applies it to put the door back.
    /// </summary>
    private RBState _doorState;

    public Transform visionSensorRayOrigin;

    public GameObject blueLid;
    public GameObject blueBase;
    public GameObject greenLid;
    public GameObject greenBase;
    public GameObject metalLid;
    public GameObject metalBase;
    #endregion

    #region Private fields
    /// <summary>
    /// Copy of makeLids taken when the door closes, so changing MakeLids during milling only
    /// affects the next part.
    /// </summary>
    private bool _cachedMakeLids;

    /// <summary>
    /// The part currently held by the arm or the CNC: first the raw material, then the produced
    /// item; set to null once released at the exit bay.
    /// </summary>
    private GameObject _workingPartGO;

    private BtRigidBody _workingPartRB;

    /// <summary>
    /// Sum of physics steps spent in ManufacturePart, compared with lidsTime or basesTime.
    /// </summary>
    private float _manufacturingElapsedTime;

    private RunState _runState;

    private CommandState _commandState = CommandState.Stop;

    private ErrorCode _errorCode = ErrorCode.None;

    /// <summary>
    /// Time spent in PickRaw without a grab; once it passes timeoutPick, an emergency is raised.
    /// </summary>
    private float _timeoutPickElapsed;

    /// <summary>
    /// Set when Stop or Reset arrives during milling; the cycle then skips production and carries
    /// the raw part to the exit.
    /// </summary>
    private bool _abortMilling;

    private Animation _animation;

    /// <summary>
    /// Both controllers share one Animation; states set one active and the other inactive before
    /// advancing it, and both are sampled every tick.
    /// </summary>
    private ManualAnimationControl _armLoadingAnim;
        
    private ManualAnimationControl _armUnloadingAnim;

    #endregion

    #region Editor Fields

    public bool makeLids = true;

    /// <summary>
    /// Milling duration of a lid, in the same units as the physics timeStep summed in
    /// _manufacturingElapsedTime; basesTime below is the same for a base.
    /// </summary>
    public float lidsTime = 5.0f;

    public float basesTime = 2.0f;

    /// <summary>
    /// Multiplies every clip advance and the door motor velocity.
    /// </summary>
    public float animationSpeed = 1.0f;

    public float doorSpeed = 1.0f;

    /// <summary>
    /// PlaySound interpolates pitch and volume between these bounds according to joint angular
    /// speed.
    /// </summary>
    public float minAudioPitch = 0.35f;
    public float maxAudioPitch = 1.3333f;
    public float minAudioVol = 0.01f;
    public float maxAudioVol = 0.6f;

    public float timeoutPick = 2f;
    #endregion

    #region Public properties
    /// <summary>
    /// Indicates that the robotic arm is running.
    /// </summary>
    public bool IsBusy { get; private set; }

    /// <summary>
    /// Indicates if the door is opened or not.
    /// </summary>
    public bool DoorOpened { get; private set; }

    /// <summary>
    /// Milling percentage, truncated to an int; set back to 0 when the door starts opening.
    /// </summary>
    public int Progress { get; private set; }

    /// <summary>
    /// Writes the editor field; the value reaches production only when it is copied into
    /// _cachedMakeLids at door close or on reset.
    /// </summary>
    public bool MakeLids { get => makeLids; set => makeLids = value; }

    public RunState CurrentRunState => _runState;

    public CommandState CurrentCommandState => _commandState;

    public ErrorCode CurrentErrorCode => _errorCode;
    #endregion

    #region Enums
    /// <summary>
    /// Reset and Emergency latch: CommandStart and CommandStop are ignored while either is set.
    /// </summary>
    public enum CommandState
    {
        Start,
        Stop,
        Reset,
        Emergency
    }

    public enum ErrorCode
    {
        None,
        WrongEntryMaterial,
        MissingEntryMaterial
    }

    /// <summary>
    /// Listed in cycle order; OnErrorPicking is entered only from PickRaw on timeout.
    /// </summary>
    public enum RunState
    {
        Idle,
        WaitingForRaw,
        MoveToEntry,
        PickRaw,
        MoveFromEntryToCNC,
        WaitingForDoorClosed,
        ManufacturePart,
        MoveFromZeroToCNC,
        PickPart,
        MoveToExit,
        MoveToZero,
        OnErrorPicking
    }
    #endregion

    #region Unity messages

    /// <summary>
    /// Called on when enabled this component.
    /// </summary>
    private void Start()
    {
        _robot = GetComponent<MachiningCenterRobot>();
        _cnc = GetComponent<MachingCenterCNC>();
        _switchBoard = GetComponent<MachiningCenterSwitchBoard>();

        _animation = _robot.animationController;
        _armLoadingAnim = new ManualAnimationControl(_animation, _robot.loadingClip);
        _armUnloadingAnim = new ManualAnimationControl(_animation, _robot.unloadingClip);

        _animationEvents = _robot.animationController.GetComponent<RoboticArmAnimationEvents>();

        // Events sit at fixed clip times: the loading clip reaches the entry bay and then the CNC,
        // the unloading clip reaches the CNC and then the exit bay, and each clip also signals its
        // start and its end.
        _armLoadingAnim.AddEvent(0, _animationEvents.OnAnimationStart);
        _armLoadingAnim.AddEvent(4.3f, _animationEvents.OnEntryBay);
        _armLoadingAnim.AddEvent(12.22f, _animationEvents.OnCNC);
        _armLoadingAnim.AddEvent(_armLoadingAnim.Length, _animationEvents.OnAnimationEnd);

        _armUnloadingAnim.AddEvent(0, _animationEvents.OnAnimationStart);
        _armUnloadingAnim.AddEvent(3.36f, _animationEvents.OnCNC);
        _armUnloadingAnim.AddEvent(10.15f, _animationEvents.OnExitBay);
        _armUnloadingAnim.AddEvent(_armUnloadingAnim.Length, _animationEvents.OnAnimationEnd);

        //Main robot parts to reset later.
        _roboticParts = _robot.mainTransform.GetComponentsInChildren<Transform>();
        _robotPartPositions = new Vector3[_roboticParts.Length];
        _robotPartRotations = new Quaternion[_roboticParts.Length];

        for(int i = 0; i < _roboticParts.Length; i++)
        {
            _robotPartPositions[i] = _roboticParts[i].localPosition;
            _robotPartRotations[i] = _roboticParts[i].localRotation;
        }

        // Requires a child named CNC_Door that carries both the rigid body and the slider
        // constraint.
        _doorRB = transform.Find("CNC_Door").GetComponent<BtRigidBody>();
        _doorSlider = transform.Find("CNC_Door").GetComponent<BtSliderConstraint>();

        // The arm stays kinematic until OnChangeToRun hands it to physics.
        _robot.dynamicControl.SetIsKinematic(true);
        DoorOpened = true;

        // States advance per physics step rather than per frame; OnDestroy removes this handler.
        BtDiscreteDynamicsWorld.Instance.InternalTick += InternalTick;
    }

    private void Update()
    {
        // InternalTick returns early while paused, so PlaySound cannot silence the motors; they
        // are paused here instead.
        if (mediator.Current == Contexts.Edit) return;
        if (scene.Paused)
        {
            if (_robot.hipsAudio.isPlaying) _robot.hipsAudio.Pause();
            if (_robot.scopeHeadAudio.isPlaying) _robot.scopeHeadAudio.Pause();
            if (_robot.toolMotorAudio.isPlaying) _robot.toolMotorAudio.Pause();
            if (_robot.clawAudio.isPlaying) _robot.clawAudio.Pause();
        }
    }

    private void InternalTick(DynamicsWorld world, float timeStep)
    {
        // Only the run context advances states, so all timers and clip positions move in simulated
        // time.
        if (mediator.Current == Contexts.Run)
        {
            if (scene.Paused)
                return;

            switch (_runState)
            {
                case RunState.Idle:
                    DoIdle(timeStep);
                    break;
                case RunState.WaitingForRaw:
                    DoWaitingForRawMaterial(timeStep);
                    break;
                case RunState.MoveToEntry:
                    DoMoveToEntry(timeStep);
                    break;
                case RunState.PickRaw:
                    DoPickRawMaterial(timeStep);
                    break;
                case RunState.MoveFromEntryToCNC:
                    DoMoveFromEntryToCNC(timeStep);
                    break;
                case RunState.WaitingForDoorClosed:
                    DoWaitingForDoorClosed(timeStep);
                    break;
                case RunState.ManufacturePart:
                    DoManufacturePart(timeStep);
                    break;
                case RunState.MoveFromZeroToCNC:
                    DoMoveFromZeroToCNC(timeStep);
                    break;
                case RunState.PickPart:
                    DoPickPart(timeStep);
                    break;
                case RunState.MoveToExit:
                    DoMoveToExit(timeStep);
                    break;
                case RunState.MoveToZero:
                    DoMoveToZero(timeStep);
                    break;
                case RunState.OnErrorPicking:
                    OnErrorPicking(timeStep);
                    break;
            }

            // Sampling follows the state step, so the clip time set this tick is posed before the
            // hydraulic pivots read the arm handle.
            _armLoadingAnim.Sample();
            _armUnloadingAnim.Sample();

            // The pivot is aimed at the handle, then the axis pivot is moved onto the handle and
            // aimed back at the pivot.
            _robot.hidraulicPivot.transform.LookAt(_robot.armHandle.transform.position);

            _robot.hidraulicAxisPivot.transform.position = _robot.armHandle.transform.position;
            _robot.hidraulicAxisPivot.transform.LookAt(_robot.hidraulicPivot.transform.position);

            PlaySound(_robot.hipsRB, _robot.hipsAudio);
            PlaySound(_robot.scopeHeadRB, _robot.scopeHeadAudio);
            PlaySound(_robot.toolMotorRB, _robot.toolMotorAudio);
        }

        // Computed even outside run; Idle and WaitingForRaw count as free, and every other state
        // counts as busy.
        IsBusy = _runState != RunState.Idle && _runState != RunState.WaitingForRaw;
    }

    #endregion

    protected override void OnChangeToEdit()
    {
        ResetState();
        _robot.dynamicControl.SetIsKinematic(true);
    }

    protected override void OnChangeToRun()
    {
        // ResetState applies this snapshot, so the door returns to where it stood when run began.
        _doorState = new RBState(_doorRB.transform);
        _robot.dynamicControl.SetIsKinematic(false);
    }

    protected override void ResetState()
    {
        base.ResetState();

        // A held part is released to physics and unparented before the state is cleared.
        if (_workingPartGO != null)
        {
            _workingPartRB.IsKinematic = false;
            _workingPartGO.transform.parent = null;
        }

        _cachedMakeLids = makeLids;
        _runState = RunState.Idle;
        _commandState = CommandState.Stop;
        _errorCode = ErrorCode.None;

        _armLoadingAnim.IsActive = false;
        _armUnloadingAnim.IsActive = false;

        for (int i = 0; i < _roboticParts.Length; i++)
        {
            _roboticParts[i].localPosition = _robotPartPositions[i];
            _roboticParts[i].localRotation = _robotPartRotations[i];
        }

        _robot.dynamicControl.SetLinksToReference();

        DestroyManufacturedItems();

        // The door motor is stopped before its snapshot is restored, so it does not keep driving
        // afterwards.
        _doorSlider.targetLinMotorVelocity = 0;
        _doorState.Apply(_doorRB, _doorRB.transform);

        // Stop rewinds each playing clip, so the next Play starts from the beginning.
        if (_robot.hipsAudio.isPlaying)
        {
            _robot.hipsAudio.Pause();
            _robot.hipsAudio.Stop();
        }

        if (_robot.scopeHeadAudio.isPlaying)
        {
            _robot.scopeHeadAudio.Pause();
            _robot.scopeHeadAudio.Stop();
        }

        if (_robot.toolMotorAudio.isPlaying)
        {
            _robot.toolMotorAudio.Pause();
            _robot.toolMotorAudio.Stop();
        }

        if (_robot.clawAudio.isPlaying)
        {
            _robot.clawAudio.Pause();
            _robot.clawAudio.Stop();
        }

        ResetTimeouts();
        _abortMilling = false;
        _cnc.Reset();
        _switchBoard.Reset();
        DoorOpened = true;
        Progress = 0;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        DestroyManufacturedItems();

        if (BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.InternalTick -= InternalTick;
        }
    }

    private void ResetTimeouts()
    {
        _timeoutPickElapsed = 0f;
    }

    private void DestroyManufacturedItems()
    {
        for (int i = _itemsManufactured.Count - 1; i >= 0; i--)
        {
            if (_itemsManufactured[i] != null)
                Destroy(_itemsManufactured[i]);
        }
        _itemsManufactured.Clear();
    }

    #region Command states

    public void CommandStart()
    {
        // Ignored while Reset or Emergency is latched.
        if (_commandState == CommandState.Reset || _commandState == CommandState.Emergency) return;
        _commandState = CommandState.Start;
    }

    public void CommandStop()
    {
        if (_commandState == CommandState.Reset || _commandState == CommandState.Emergency) return;
        _commandState = CommandState.Stop;
    }

    public void CommandReset()
    {
        // From Idle it goes straight to Stop. Otherwise Reset is left for the states: DoMoveToZero
        // turns it into Idle, OnErrorPicking rewinds the arm to Idle, and DoManufacturePart aborts
        // milling and turns it into Start.
        _commandState = _runState == RunState.Idle ? CommandState.Stop : CommandState.Reset;
        _animationEvents.ResetVariables();
        ResetTimeouts();
    }

    public void CommandEmergency()
    {
        // Set unconditionally; CommandStart and CommandStop cannot clear it.
        _commandState = CommandState.Emergency;
    }
    #endregion

    #region Operations

    /// <summary>
    /// Does the instructions in the idle state.
    /// </summary>
    private void DoIdle(float timeStep)
    {
        if (_commandState == CommandState.Start)
        {
            _runState = RunState.WaitingForRaw;
        }
    }

    /// <summary>
    /// Does the instructions when the manipulator is at the initial state,
    /// and we are waiting for a raw material on the manipulator entry.
    /// </summary>
    private void DoWaitingForRawMaterial(float timeStep)
    {
        // Stop or Emergency parks the machine here without reading the sensor.
        if (_commandState == CommandState.Stop || _commandState == CommandState.Emergency) return;

        if (BulletLite.RayCast(new Ray(visionSensorRayOrigin.position, Vector3.down), out BulletLite.BtClosestRayCallback hitInfo, 0.85f,
            BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast))
        {
            if (hitInfo.btShape.material == ShapeMaterial.plasticRawMaterial ||
                hitInfo.btShape.material == ShapeMaterial.metalRawMaterial)
            {
                // Resetting the command to Stop makes the arm wait in MoveToEntry until a new
                // CommandStart arrives.
                _runState = RunState.MoveToEntry;
                _errorCode = ErrorCode.None;
                _commandState = CommandState.Stop;
            }
            else
            {
                // Anything other than raw plastic or metal latches Reset with an error, which
                // blocks Start. The check keeps running, though, and clears the error once the
                // sensor sees raw material or nothing.
                _commandState = CommandState.Reset;
                _errorCode = ErrorCode.MissingEntryMaterial;
            }
        }
        else
        {
            // With nothing under the sensor, the pending Start is dropped, so a new CommandStart
            // is needed to look again.
            _errorCode = ErrorCode.None;
            _commandState = CommandState.Stop;
        }
    }

    /// <summary>
    /// Does the instructions when the manipulator is moving to the robotic arm entrance to pick a new material.
    /// </summary>
    private void DoMoveToEntry(float timeStep)
    {
        // The clip is switched before the command check, so the loading clip stays the one sampled
        // even while stopped.
        _armUnloadingAnim.IsActive = false;
        _armLoadingAnim.IsActive = true;

        if (_commandState == CommandState.Stop || _commandState == CommandState.Emergency) return;

        // At speed 1 the clip advances one physics step per tick; at 2 it runs twice as fast.
        _armLoadingAnim.Time += timeStep * animationSpeed;

        if (_animationEvents.RoboticArmOnEntryBay)
        {
            _runState = RunState.PickRaw;
        }
    }

    /// <summary>
    /// Does the instructions when the manipulator is at the robotic arm entrance (picking raw material).
    /// </summary>
    private void DoPickRawMaterial(float timeStep)
    {
        // There is no command check here, so once the arm reaches the bay the grab attempt runs
        // even under Stop. The ray points along the detection point's local down and is
        // minDistanceToGrab long.
        if (BulletLite.RayCast(new Ray(_robot.detectionPoint.position, -_robot.detectionPoint.up),
            out BulletLite.BtClosestRayCallback hitInfo, _robot.minDistanceToGrab,
            BtCollisionFilterMasks.IgnoreCamerasAndGizmos, BtCollisionFilterGroups.RayCast))
        {
            for (int i = 0; i < _robot.detectableMaterials.Length; i++)
            {
                // Only shapes whose material is listed on the robot are grabbed.
                if (hitInfo.btShape.material == _robot.detectableMaterials[i])
                {
                    // The part object is the rigid body's parent; it becomes kinematic and a child
                    // of the gripper, so it follows the arm without physics.
                    _workingPartGO = hitInfo.btRigidBody.transform.parent.gameObject;
                    _workingPartRB = hitInfo.btRigidBody;

                    _workingPartRB.IsKinematic = true;
                    _workingPartGO.transform.parent = _robot.gripperRB.transform;

                    // Fixed local pose of the part in the gripper and of its body inside the part;
                    // DoPickPart uses the same pose with a slightly different body height.
                    const float extraX = 0, extraY = -0.12f, extraZ = 0;
                    const float offsetX = 0, offsetY = -0.7f, offsetZ = 0, offsetW = 0.7f;

                    _workingPartGO.transform.localPosition = new Vector3(extraX, extraY, extraZ);
                    _workingPartGO.transform.localRotation = new Quaternion(offsetX, offsetY, offsetZ, offsetW);

                    _workingPartRB.transform.parent = _workingPartGO.transform;

                    _workingPartRB.transform.localPosition = new Vector3(0, -0.0295f, 0);
                    _workingPartRB.transform.localRotation = Quaternion.identity;

                    _robot.clawAudio.PlayOneShot(_robot.grabClip);

                    _runState = RunState.MoveFromEntryToCNC;
                    ResetTimeouts();
                }
            }
        }

        // Counts every tick spent here; with timeoutPick 2 and a 0.02 step, about a hundred ticks
        // without a grab raise the error.
        _timeoutPickElapsed += timeStep;
        if (_timeoutPickElapsed > timeoutPick)
        {
            ResetTimeouts();
            // Emergency blocks Start and Stop, and OnErrorPicking then waits for CommandReset.
            _commandState = CommandState.Emergency;
            _errorCode = ErrorCode.MissingEntryMaterial;

            _runState = RunState.OnErrorPicking;
        }
    }

    /// <summary>
    /// Does the instructions when manipulator is moving from the robotic arm entrance to the CNC center.
    /// </summary>
    private void DoMoveFromEntryToCNC(float timeStep)
    {
        if (_commandState == CommandState.Stop || _commandState == CommandState.Emergency) return;

        _armLoadingAnim.Time += timeStep * animationSpeed;

        //Waiting for the manipulator to enter the CNC.
        if (_animationEvents.RoboticArmInsideCNC)
        {
            // The part is left kinematic inside the CNC and no longer follows the gripper.
            _workingPartGO.transform.parent = null;
            _runState = RunState.WaitingForDoorClosed;
        }
    }

    private void DoWaitingForDoorClosed(float timeStep)
    {
        if (_commandState == CommandState.Stop || _commandState == CommandState.Emergency) return;

        // The loading clip keeps playing until its end event fires; only after that is the door
        // driven shut.
        if (!_animationEvents.AnimationFinished)
        {
            _armLoadingAnim.Time += timeStep * animationSpeed;
            return;
        }

        // Positive motor velocity closes the door, which counts as closed within 0.05 of the upper
        // limit.
        _doorSlider.targetLinMotorVelocity = doorSpeed * animationSpeed;
        if ((_doorSlider.Constraint.LinearPos) > (_doorSlider.upperLinLimit - 0.05f))
        {
            DoorOpened = false;
            _cachedMakeLids = makeLids;
            _cnc.PlayMillingSound = true;
            _runState = RunState.ManufacturePart;
        }
    }

    /// <summary>
    /// Does the instructions when manipulator part is inside the CNC, and we are
    /// manufacturing the part.
    /// </summary>
    private void DoManufacturePart(float timeStep)
    {
        // Time is added before the command checks, even on ticks that abort.
        _manufacturingElapsedTime += timeStep;

        // Second tick of an abort: no item is made, and the raw part is later carried to the exit
        // unchanged.
        if (_abortMilling && _commandState == CommandState.Start)
        {
            _manufacturingElapsedTime = 0;
            _cnc.PlayMillingSound = false;
            _runState = RunState.MoveFromZeroToCNC;
            return;
        }

        // First tick of an abort: Stop or Reset is turned into Start so the unload path can run.
        // Emergency is not checked here, so milling continues under it.
        if (_commandState == CommandState.Stop || _commandState == CommandState.Reset)
        {
            _abortMilling = true;
            _commandState = CommandState.Start;
            return;
        }

        if (_cachedMakeLids)
        {
            // With lidsTime 5 and 2.5 elapsed, Progress is 50; the item appears on the first tick
            // past 5.
            Progress = (int)(_manufacturingElapsedTime / lidsTime * 100);
            if (_manufacturingElapsedTime > lidsTime)
            {
                ManufactureItem(lid: true);
                _manufacturingElapsedTime = 0.0f;
                _cnc.PlayMillingSound = false;
                _runState = RunState.MoveFromZeroToCNC;
            }
        }
        else
        {
            Progress = (int)(_manufacturingElapsedTime / basesTime * 100);
            if (_manufacturingElapsedTime > basesTime)
            {
                ManufactureItem(lid: false);
                _manufacturingElapsedTime = 0.0f;
                _cnc.PlayMillingSound = false;
                _runState = RunState.MoveFromZeroToCNC;
            }
        }
    }

    private void ManufactureItem(bool lid)
    {
        // Pose and color are read from the raw part before it is destroyed or hidden.
        Vector3 pos = _workingPartGO.transform.position;
        Quaternion rot = _workingPartGO.transform.rotation;
        ShapeColor color = _workingPartRB.GetComponentInChildren<BtShape>().color;

        if (_workingPartGO != null)
        {
            var mat = _workingPartGO.GetComponentInChildren<MaterializedItem>();
            if (mat != null)
            {
                // An emitted part is destroyed; any other part is hidden and released, and the
                // fields are cleared.
                if (mat.WasEmitted)
                    Destroy(_workingPartGO);
                else
                {
                    _workingPartRB.IsKinematic = true;
                    _workingPartGO.transform.parent = null;
                    _workingPartGO.SetActive(false);
                    _workingPartGO = null;
                    _workingPartRB = null;
                }
            }
        }

        GameObject instance = null;

        // The prefab follows the raw part's color and the lid flag; for example, green with lid
        // false gives greenBase.
        if (color == ShapeColor.blue)
        {
            instance = lid ? blueLid : blueBase;
        }
        else if (color == ShapeColor.green)
        {
            instance = lid ? greenLid : greenBase;
        }
        else if (color == ShapeColor.metal)
        {
            instance = lid ? metalLid : metalBase;
        }
        // Placed at the raw part's pose and listed, so a reset destroys it.
        instance = Instantiate(instance, pos, rot);
        _itemsManufactured.Add(instance);

        _workingPartGO = instance;
        _workingPartGO.GetComponent<MaterializedItem>().WasProduced = true;
        scene.CurrentItemCount++;
        _workingPartRB = _workingPartGO.GetComponentInChildren<BtRigidBody>();

        // The body is taken out of the world and added back so the new collision group and mask
        // take effect; with zero velocity, it then stays dynamic in the CNC until DoPickPart grabs
        // it.
        BtDiscreteDynamicsWorld.Instance.RemoveRigidBody(_workingPartRB);
        _workingPartRB.collisionFilterGroup = BtCollisionFilterGroups.DefaultFilter;
        _workingPartRB.collisionFilterMask = BtCollisionFilterMasks.AllFilter;
        _workingPartRB.RigidBody.LinearVelocity = BulletSharp.Math.Vector3.Zero;
        _workingPartRB.RigidBody.AngularVelocity = BulletSharp.Math.Vector3.Zero;
        BtDiscreteDynamicsWorld.Instance.AddRigidBody(_workingPartRB);
        _workingPartRB.IsKinematic = false;
    }

    private void DoMoveFromZeroToCNC(float timeStep)
    {
        Progress = 0;
        // During an abort the Stop and Emergency check is skipped, so the unload path goes on
        // whatever the command.
        if (!_abortMilling)
        {
            if (_commandState == CommandState.Stop || _commandState == CommandState.Emergency) return;
        }

        // Negative velocity opens the door; DoorOpened reports true as soon as it starts moving.
        _doorSlider.targetLinMotorVelocity = -doorSpeed * animationSpeed;
        DoorOpened = true;

        // The door is counted as open once the slider is within 0.05 of the lower limit.
        if ((_doorSlider.Constraint.LinearPos) < (_doorSlider.lowerLinLimit + 0.05f))
        {
            _armLoadingAnim.IsActive = false;
            _armUnloadingAnim.IsActive = true;
            _armUnloadingAnim.Time += timeStep * animationSpeed;

            //Waiting to manipulator partt to be inside CNC.
            if (_animationEvents.RoboticArmInsideCNC)
            {
                _runState = RunState.PickPart;
                if (_abortMilling)
                {
                    // The abort ends here, and the command is forced back to Start so the unload
                    // continues.
                    _abortMilling = false;
                    _commandState = CommandState.Start;
                }
            }
        }
    }

    private void DoPickPart(float timeStep)
    {
        // Grabs in a single tick with no command check; _workingPartGO is the produced item, or
        // the raw part after an abort.
        _workingPartRB.IsKinematic = true;
        _workingPartGO.transform.parent = _robot.gripperRB.transform;

        const float extraX = 0, extraY = -0.12f, extraZ = 0;
        const float offsetX = 0, offsetY = -0.7f, offsetZ = 0, offsetW = 0.7f;

        _workingPartGO.transform.localPosition = new Vector3(extraX, extraY, extraZ);
        _workingPartGO.transform.localRotation = new Quaternion(offsetX, offsetY, offsetZ, offsetW);

        _workingPartRB.transform.parent = _workingPartGO.transform;

        _workingPartRB.transform.localPosition = new Vector3(0, -0.0304f, 0);
        _workingPartRB.transform.localRotation = Quaternion.identity;

        _robot.clawAudio.PlayOneShot(_robot.grabClip);

        _runState = RunState.MoveToExit;
    }

    private void DoMoveToExit(float timeStep)
    {
        if (_commandState == CommandState.Stop || _commandState == CommandState.Emergency) return;

        _armUnloadingAnim.Time += timeStep * animationSpeed;

        if (_animationEvents.RoboticArmOnExitBay)
        {
            // At the exit bay the part goes back to physics and the fields are cleared, so
            // ResetState will not touch it.
            _workingPartGO.transform.parent = null;
            _workingPartRB.IsKinematic = false;
            _workingPartGO = null;
            _workingPartRB = null;
            _runState = RunState.MoveToZero;
        }
    }

    private void DoMoveToZero(float timeStep)
    {
        if (_commandState == CommandState.Stop || _commandState == CommandState.Emergency) return;

        _armUnloadingAnim.Time += timeStep * animationSpeed;

        // A pending Reset ends the cycle in Idle; otherwise the machine loops back to wait for raw
        // material with Start already set.
        if (_animationEvents.AnimationFinished)
        {
            if(_commandState == CommandState.Reset)
            {
                _runState = RunState.Idle;
                _commandState = CommandState.Stop;
            }
            else
            {
                _runState = RunState.WaitingForRaw;
                _commandState = CommandState.Start;
            }
        }
    }

    private void OnErrorPicking(float timeStep)
    {
        // Waits for CommandReset, then runs the loading clip backwards until its start event
        // fires, playing the named clip if nothing is playing.
        if (_commandState == CommandState.Reset)
        {
            _armLoadingAnim.Time -= timeStep * animationSpeed;
            if (!_robot.animationController.isPlaying)
                _robot.animationController.Play("RoboticArm_Input");

            if(_animationEvents.AnimationStarted == true)
            {
                ResetTimeouts();
                _runState = RunState.Idle;
                _commandState = CommandState.Stop;
            }
        }
    }
    #endregion

    #region FactoryIO methods implementation

    /// <summary>
    /// Angular speeds below this count as stopped.
    /// </summary>
    private const float Epsilon = 0.001f;

    /// <summary>
    /// Plays the motor sound according to the angle speed.
    /// </summary>
    /// <param name="objectRB">The object rigid body to play</param>
    /// <param name="objectAudio"></param>
    private void PlaySound(BtRigidBody objectRB, AudioSource objectAudio)
    {
        float angularMag = objectRB.RigidBody.AngularVelocity.Length;

        if(Mathf.Abs(angularMag) < Epsilon)
        {
            if (objectAudio.isPlaying)
            {
                objectAudio.Pause();
                objectAudio.Stop();
            }
        }
        else
        {
            if (objectAudio.isPlaying == false)
                objectAudio.Play();

            // Speed is divided by 2.5 and clamped by Lerp to 0..1, and pitch also scales with
            // Time.timeScale. At 1.25 with time scale 1, pitch is about 0.84 and volume about
            // 0.31; from 2.5 upward both stay at their maxima.
            objectAudio.pitch = Mathf.Lerp(minAudioPitch, maxAudioPitch, Mathf.Abs(angularMag * Time.timeScale / 2.5f));
            objectAudio.volume = Mathf.Lerp(minAudioVol, maxAudioVol, Mathf.Abs(angularMag / 2.5f));
        }
    }
    #endregion
}
