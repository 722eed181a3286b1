using BulletSharp;
using UnityEngine;

/// <summary>
/// A hinge joint: this body turns about its local axis through its origin, against rigidBodyB (or the world).
/// Constraint.HingeAngle (radians) is how far it has turned from where the joint was made. The settings are in
/// degrees: the limits low..high apply when low is below high; with useServo the motor turns it to
/// servoAngleSetPoint, no faster than targetVelocity when that is set, otherwise the motor runs at targetVelocity,
/// and with neither the hinge turns freely.
/// </summary>
public class BtHingeConstraint : BtConstraint
{
    private const float MaxMotorImpulse = float.MaxValue;

    public Vector3 axis = Vector3.up;

    public float low;
    public float high;
    public bool useServo;
    public float servoAngleSetPoint;
    public float targetVelocity;

    public HingeConstraint Constraint => (HingeConstraint)typedConstraint;

    /// <summary>
    /// Degrees from the hinge angle to the set point; the shorter way round when there are no limits.
    /// </summary>
    public float ServoAngleError
    {
        get
        {
            if (Constraint == null)
            {
                return 0.0f;
            }
            float angle = Constraint.HingeAngle * Mathf.Rad2Deg;
            return low < high ? servoAngleSetPoint - angle : Mathf.DeltaAngle(angle, servoAngleSetPoint);
        }
    }

    protected override TypedConstraint CreateConstraint()
    {
        // Bullet turns about the Z axis of the frames; this body is its body A.
        var frame = LocalFrame(Quaternion.FromToRotation(Vector3.forward, axis));
        return rigidBodyB == null
            ? new HingeConstraint(rigidBodyA.RigidBody, frame)
            : new HingeConstraint(rigidBodyA.RigidBody, rigidBodyB.RigidBody, frame, FrameInB(frame));
    }

    protected override void ApplySettings(float timeStep)
    {
        var hinge = Constraint;
        if (low < high)
        {
            hinge.SetLimit(low * Mathf.Deg2Rad, high * Mathf.Deg2Rad);
        }
        else
        {
            // A lower limit above the upper one frees Bullet's hinge.
            hinge.SetLimit(1.0f, -1.0f);
        }

        if (useServo)
        {
            float velocity = ServoAngleError / timeStep;
            if (targetVelocity != 0.0f)
            {
                velocity = Mathf.Clamp(velocity, -Mathf.Abs(targetVelocity), Mathf.Abs(targetVelocity));
            }
            hinge.EnableAngularMotor(true, velocity * Mathf.Deg2Rad, MaxMotorImpulse);
        }
        else
        {
            hinge.EnableAngularMotor(targetVelocity != 0.0f, targetVelocity * Mathf.Deg2Rad, MaxMotorImpulse);
        }
    }
}
