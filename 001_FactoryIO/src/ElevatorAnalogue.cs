/*
 * Drives the elevator from an analogue controller: a 0–10 voltage output sets the platform target,
 * a 0–10 input reports its position, and bit outputs and inputs handle the rolls and the two beam
 * sensors. Each physics step copies sensor and position state out, and in Run writes targets into
 * the Elevator component on the same object.
 */
using UnityEngine;

public class ElevatorAnalogue : OperatingMode
{
    private BitOutput _roll = new BitOutput("$C_Elevator_OM_Binary_T_Roll_NAME");
    private BitOutput _reverse = new BitOutput("$C_Elevator_OM_Binary_T_Reverse_NAME");
    private FloatOutput _platformVolt = new FloatOutput(0, 10, "$C_Elevator_OM_Analogue_T_PlatformVoltage_NAME");
    private FloatInput _platformPos = new FloatInput(0, 10, "$C_Elevator_OM_Analogue_T_PlatformCurrentPos_NAME");
    private BitInput _enterSensor = new BitInput("$C_Elevator_OM_Binary_T_EnterSensor_NAME");
    private BitInput _exitSensor = new BitInput("$C_Elevator_OM_Binary_T_ExitSensor_NAME");
    public float velocityK = 1.0f;
    private Elevator _elevator;
    public UnityEngine.Transform anchorRoll;
    public UnityEngine.Transform anchorReverse;
    public UnityEngine.Transform platformAnchor;
    public UnityEngine.Transform enterSensorAnchor;
    public UnityEngine.Transform exitSensorAnchor;
    protected override void Awake()
    {
        base.Awake();
        _elevator = GetComponent<Elevator>();
        // Each CreateGroupIO ties a set of points to a scene anchor.
        CreateGroupIO("Roll", anchorRoll, _roll);   
        CreateGroupIO("Reverse", anchorReverse, _reverse);  
        CreateGroupIO("Platform", platformAnchor, new PointIO[] {
          _platformVolt,_platformPos});
        CreateGroupIO("Enter", enterSensorAnchor, _enterSensor);
        CreateGroupIO("Exit", exitSensorAnchor, _exitSensor);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        BtDiscreteDynamicsWorld.Instance.InternalTick += new System.Action<BulletSharp.DynamicsWorld,float>(InternalTick);
        BtSliderConstraint constraint = _elevator.GetComponentInChildren<BtSliderConstraint>();
        constraint.linServoMuscleStrength=1.0f;
        // A lower proportional gain than ElevatorBinary's, so the servo follows the continuously
        // varying setpoint more gently.
        constraint.linServoPropGain=0.04f;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (BtDiscreteDynamicsWorld.Instance!=null)
            BtDiscreteDynamicsWorld.Instance.InternalTick -=
              new System.Action<BulletSharp.DynamicsWorld, float>(
              InternalTick);
    }

    private void InternalTick(BulletSharp.DynamicsWorld world,
      float timeStep)
    {
        // Sensor and position values are published even outside Run so the controller sees the
        // current state.
        _enterSensor.Value = _elevator.EnterDetected;
        _exitSensor.Value = _elevator.ExitDetected;
        // Scaled by the maximum only, e.g. max 2 and current 1 give 5; the clamp keeps the
        // reported value within 0–10.
        _platformPos.Value = 10.0f * _elevator.PlatformCurrentPosition /
          _elevator.PlatformMaxPosition;
        _platformPos.Value = Mathf.Clamp(_platformPos.Value, 0.0f,10.0f);
        if (mediator.Current != Contexts.Run)
            return;
        // A NaN voltage leaves the platform target untouched.
        if (!float.IsNaN(_platformVolt.Value))
        {
            float desiredPosition = _platformVolt.DeNormalizedValue(
              _elevator.PlatformMinPosition,_elevator.PlatformMaxPosition);
            // The target moves toward the commanded position by at most 0.1 per physics step,
            // limiting how fast the voltage can move the platform.
            _elevator.PlatformTargetPosition = Mathf.MoveTowards(
              _elevator.PlatformTargetPosition,desiredPosition,0.1f);
        }
        // XOR: Roll alone runs forward at the default speed, Reverse alone runs backward, and both
        // or neither stop the rolls.
        _elevator.RollTargetSpeed = (_roll.Value^_reverse.Value)?
          _elevator.DefaultRollsSpeed*(_roll.Value? 1.0f:-1.0f) :0.0f;
    }
}
