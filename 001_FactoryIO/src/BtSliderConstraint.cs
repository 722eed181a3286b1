using BulletSharp;
using UnityEngine;

/// <summary>
/// A slider joint: this body slides along its local axis against rigidBodyB (or the world), without turning.
/// Constraint.LinearPos is how far it has gone from where the joint was made, kept within lowerLinLimit..upperLinLimit
/// (the defaults, 0 and 0, hold it in place; a lower limit above the upper one leaves it free). Its motor runs at
/// targetLinMotorVelocity plus, with a servo gain, linServoPropGain times the set-point error per step; in one step it
/// changes the speed by at most linServoMuscleStrength (m/s).
/// </summary>
public class BtSliderConstraint : BtConstraint
{
    public Vector3 axis = Vector3.right;

    public float lowerLinLimit;
    public float upperLinLimit;
    public float targetLinMotorVelocity;
    public float linServoPosSetPoint;
    public float linServoPropGain;
    public float linServoMuscleStrength = 1.0f;

    public SliderConstraint Constraint => (SliderConstraint)typedConstraint;

    public float ServoLinearError => Constraint != null ? linServoPosSetPoint - Constraint.LinearPos : 0.0f;

    protected override TypedConstraint CreateConstraint()
    {
        // Bullet slides along the X axis of the frames; the other body (or the world) is its body A.
        var frame = LocalFrame(Quaternion.FromToRotation(Vector3.right, axis));
        var slider = rigidBodyB == null
            ? new SliderConstraint(rigidBodyA.RigidBody, frame, true)
            : new SliderConstraint(rigidBodyB.RigidBody, rigidBodyA.RigidBody, FrameInB(frame), frame, true);
        slider.JointFeedback = new JointFeedback();
        return slider;
    }

    protected override void ApplySettings(float timeStep)
    {
        var slider = Constraint;
        slider.LowerLinLimit = lowerLinLimit;
        slider.UpperLinLimit = upperLinLimit;
        slider.PoweredLinMotor = true;
        slider.TargetLinMotorVelocity = targetLinMotorVelocity + linServoPropGain * ServoLinearError / timeStep;
        slider.MaxLinMotorForce = linServoMuscleStrength * MovedMass() / timeStep;
    }
}
