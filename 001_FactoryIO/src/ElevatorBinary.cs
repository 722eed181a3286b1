/*
 * Drives the elevator from binary outputs: roll and reverse bits set conveying direction, lift up,
 * lift down and slow down bits move the platform, and two bit inputs report the beam sensors. Each
 * physics step integrates the lift bits into a private target position and smooths it into the
 * elevator's PlatformTargetPosition. Deserialize maps configurations saved before 2.0.0 onto the
 * current group layout, and edit-mode switches and scene resets clear the integrator state.
 */
using System;
using System.Xml;
using UnityEngine;

/// <summary>
/// Convert elevator from engine to Factory I/O operating mode.
/// </summary>
public class ElevatorBinary : OperatingMode
{
    //Outputs
    private BitOutput _roll = new BitOutput("$C_Elevator_OM_Binary_T_Roll_NAME");
    private BitOutput _reverse = new BitOutput("$C_Elevator_OM_Binary_T_Reverse_NAME");
    private BitOutput _liftUp = new BitOutput("$C_Elevator_OM_Binary_T_LiftUp_NAME");
    private BitOutput _slowDown = new BitOutput("$C_Elevator_OM_Binary_T_SlowDown_NAME");
    private BitOutput _liftDown = new BitOutput("$C_Elevator_OM_Binary_T_LiftDown_NAME");
    private BitInput _enterSensor = new BitInput("$C_Elevator_OM_Binary_T_EnterSensor_NAME");
    private BitInput _exitSensor = new BitInput("$C_Elevator_OM_Binary_T_ExitSensor_NAME");
    //Refs
    private Elevator _elevator;
    //Setup the anchors from the inspector
    public Transform anchorRoll;
    public Transform anchorReverse;
    public Transform anchorEnterSensor;
    public Transform anchorExitSensor;
    public Transform anchorPlatform;
    private float targetPosition;
    private float targetVelocity;

    protected override void Awake()
    {
        base.Awake();
        _elevator = GetComponent<Elevator>();
        //Create the I/O groups
        CreateGroupIO("Roll", anchorRoll, _roll);   
        CreateGroupIO("Reverse", anchorReverse, _reverse);   
        CreateGroupIO("enterSensor", anchorEnterSensor, _enterSensor);   
        CreateGroupIO("exitSensor", anchorExitSensor, _exitSensor);   
        CreateGroupIO("Platform", anchorPlatform,
          new PointIO[] {_liftDown, _slowDown, _liftUp});
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        mediator.SwitchedToEdit +=
          new System.Action<ContextMediator>(OnSwitchToEdit);
        scene.OnSceneReset +=
          new System.Action<FactoryIO.Scripting.Scene>(OnSceneReset);
        BtDiscreteDynamicsWorld.Instance.InternalTick += 
          new System.Action<BulletSharp.DynamicsWorld,float>(
          InternalTick);
        BtSliderConstraint constraint =
          _elevator.GetComponentInChildren<BtSliderConstraint>();
        constraint.linServoMuscleStrength=1.0f;
        // A higher proportional gain than ElevatorAnalogue uses, giving a stiffer servo for the
        // ramped setpoint.
        constraint.linServoPropGain=0.095f;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Unity objects test false once destroyed, so teardown order does not throw here.
        if (mediator)
            mediator.SwitchedToEdit -=
              new System.Action<ContextMediator>(OnSwitchToEdit);
        if(scene)
            scene.OnSceneReset -=
              new System.Action<FactoryIO.Scripting.Scene>(OnSceneReset);
        if (BtDiscreteDynamicsWorld.Instance!=null)
            BtDiscreteDynamicsWorld.Instance.InternalTick -=
              new System.Action<BulletSharp.DynamicsWorld, float>(
              InternalTick);
    }

    private void InternalTick(BulletSharp.DynamicsWorld world,
      float timeStep)
    {
        _enterSensor.Value = _elevator.EnterDetected;
        _exitSensor.Value = _elevator.ExitDetected;
        //if in Run
        if (mediator.Current!=Contexts.Run)
            return;
        _elevator.RollTargetSpeed = (_roll.Value^_reverse.Value)?
          _elevator.DefaultRollsSpeed * (_roll.Value? 1.0f:-1.0f) :0.0f;
        // Example: platformSpeed 0.3 and a step of 0.01 advance the target by 0.003 per step, or
        // 0.0006 in slow mode with the default 0.2.
        float fastTransMul = 
          (_elevator.SlowPlatform) ? _elevator.slowPlatformSpeedK : 1.0f;
        // With neither or both lift bits set, the target snaps to the elevator's current target so
        // the platform stops instead of coasting on the stale value.
        targetPosition = (_liftUp.Value^_liftDown.Value) ?
          targetPosition+timeStep*_elevator.platformSpeed * fastTransMul  *
          (_liftUp.Value ? 1:-1) : _elevator.PlatformTargetPosition;
        targetPosition = Mathf.Clamp(targetPosition,
          _elevator.PlatformMinPosition,_elevator.PlatformMaxPosition);
        // targetVelocity carries SmoothDamp's state between steps; 0.32 s is the smoothing time.
        _elevator.PlatformTargetPosition = Mathf.SmoothDamp(
          _elevator.PlatformTargetPosition,targetPosition,
          ref targetVelocity,0.32f);
        // Read above before being updated, so a change of the slow bit takes effect on the next
        // step.
        _elevator.SlowPlatform = _slowDown.Value;
    }

    public override bool Deserialize(XmlNode node,Version version)
    {
        // From 2.0.0 the saved layout matches the current groups and the base handles it.
        if (version>=new Version(2,0,0))
            return base.Deserialize(node,version);
        try
        {
            // groupIOList indices 0–4 are read as Roll, Reverse, enterSensor, exitSensor and
            // Platform, the order of the CreateGroupIO calls in Awake.
            XmlNodeList list = node.SelectNodes("GroupIO");
            // The first legacy group holds both roll bits: its first entry goes to Roll, its
            // second to Reverse.
            XmlNodeList inner = list[0].SelectNodes("BinaryOutput");
            groupIOList[0].BinaryOutputs[0].Deserialize(inner[0]);
            groupIOList[1].BinaryOutputs[0].Deserialize(inner[1]);
            inner = list[1].SelectNodes("BinaryOutput");
            // Legacy platform bits are reordered: saved entry 1 goes to lift down, entry 2 to slow
            // down and entry 0 to lift up.
            groupIOList[4].BinaryOutputs[0].Deserialize(inner[1]);
            groupIOList[4].BinaryOutputs[1].Deserialize(inner[2]);
            groupIOList[4].BinaryOutputs[2].Deserialize(inner[0]);
            inner = list[2].SelectNodes("BinaryInput");
            groupIOList[2].BinaryInputs[0].Deserialize(inner[0]);
            inner = list[3].SelectNodes("BinaryInput");
            groupIOList[3].BinaryInputs[0].Deserialize(inner[0]);
            return true;
        }
        catch(System.Exception e)
        {
            Debug.Log(e.Message);
            return false;
        }
    }

    private void OnSwitchToEdit(ContextMediator mediator)
    {
        // Cleared so the next Run starts integrating from position 0 with no residual SmoothDamp
        // velocity.
        targetPosition = 0.0f;
        targetVelocity = 0.0f;
    }

    private void OnSceneReset(FactoryIO.Scripting.Scene sender)
    {
        targetPosition = 0.0f;
        targetVelocity = 0.0f;
    }
}
