// Stand-in for BulletSharp's constraints. Each joint is solved on every simulation step as a driven axis:
// one of its bodies (the moving body, see DynamicsWorld) is placed from the other by the joint's frames
// and its coordinate, which follows the motor (or coasts under gravity and applied forces along a slider
// when no motor drives it) and stops at the limits. The force the joint puts on the moving body is given
// in JointFeedback, and a joint whose impulse in a step passes BreakingImpulseThreshold is disabled.
using System;
using BulletSharp.Math;

namespace BulletSharp
{
    public enum ConstraintParam
    {
        StopErp = 2,
        StopCfm = 4
    }

    // The force the joint put on each body in the last step.
    public class JointFeedback
    {
        public Vector3 AppliedForceBodyA { get; internal set; }
        public Vector3 AppliedForceBodyB { get; internal set; }
    }

    // Solver settings of a point-to-point joint; kept, with no effect on a driven joint.
    public class ConstraintSetting
    {
        public float Tau { get; set; } = 0.3f;
        public float ImpulseClamp { get; set; }
    }

    public abstract class TypedConstraint : IDisposable
    {
        // A body that is null is the fixed world; its frame is then a world frame.
        protected TypedConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB)
        {
            RigidBodyA = rigidBodyA;
            RigidBodyB = rigidBodyB;
        }

        internal DynamicsWorld World;

        public RigidBody RigidBodyA { get; }
        public RigidBody RigidBodyB { get; }
        public bool IsEnabled { get; set; } = true;
        public float BreakingImpulseThreshold { get; set; } = float.MaxValue;
        public JointFeedback JointFeedback { get; set; }

        internal static Matrix WorldPose(RigidBody body) => body != null ? body.WorldTransform : Matrix.Identity;
        internal static Matrix WorldFrame(Matrix frame, RigidBody body) => (frame * WorldPose(body)).RigidPart;
        static Vector3 VelocityAt(RigidBody body, Vector3 point) => body != null ? body.VelocityAt(point) : Vector3.Zero;
        static Vector3 AngularVelocityOf(RigidBody body) => body != null ? body.AngularVelocity : Vector3.Zero;

        // A frame at a pivot whose Z axis is the given axis.
        internal static Matrix FrameFromAxis(Vector3 pivot, Vector3 axis)
        {
            Vector3 z = Vector3.Normalize(axis);
            Vector3 helper = System.Math.Abs(z.Y) < 0.99f ? Vector3.UnitY : Vector3.UnitX;
            Vector3 x = Vector3.Normalize(Vector3.Cross(helper, z));
            Vector3 y = Vector3.Cross(z, x);
            return FromRows(x, y, z, pivot);
        }

        internal static Matrix FromRows(Vector3 x, Vector3 y, Vector3 z, Vector3 origin)
        {
            Matrix m = Matrix.Identity;
            m.M11 = x.X; m.M12 = x.Y; m.M13 = x.Z;
            m.M21 = y.X; m.M22 = y.Y; m.M23 = y.Z;
            m.M31 = z.X; m.M32 = z.Y; m.M33 = z.Z;
            m.Origin = origin;
            return m;
        }

        // The rotation that turns the unit vector a onto the unit vector b the shorter way.
        internal static Matrix ShortestArc(Vector3 a, Vector3 b)
        {
            float d = Vector3.Dot(a, b);
            Quaternion q;
            if (d < -0.999999f)
            {
                Vector3 perpendicular = Vector3.Cross(System.Math.Abs(a.X) < 0.9f ? Vector3.UnitX : Vector3.UnitY, a);
                q = Quaternion.RotationAxis(perpendicular, (float)System.Math.PI);
            }
            else
            {
                Vector3 c = Vector3.Cross(a, b);
                q = new Quaternion(c.X, c.Y, c.Z, 1f + d);
                q.Normalize();
            }
            return Matrix.RotationQuaternion(q);
        }

        internal static Matrix RotationZ(float angle) => Matrix.RotationQuaternion(Quaternion.RotationAxis(Vector3.UnitZ, angle));

        // Solves one step: places the moving body (A when movingIsA, else B) from the other.
        internal abstract void Drive(float timeStep, bool movingIsA, long step);

        // Places the moving body unless the impulse this takes breaks the joint; fills the feedback.
        protected void Place(bool movingIsA, Matrix bodyPose, Vector3 linearVelocity, Vector3 angularVelocity, float timeStep, long step)
        {
            RigidBody moving = movingIsA ? RigidBodyA : RigidBodyB;
            float mass = moving.InvMass > 0f ? 1f / moving.InvMass : 0f;
            // What the joint must add to gravity, the applied forces and the load resting on the body.
            Vector3 force = (linearVelocity - moving.LinearVelocity) * (mass / timeStep) - moving.Gravity * mass - moving.TotalForce - moving.Load;
            if (force.Length * timeStep > BreakingImpulseThreshold)
            {
                IsEnabled = false;
                return;
            }
            moving.WorldTransform = bodyPose;
            moving.SetVelocities(linearVelocity, angularVelocity);
            moving.DrivenStep = step;
            if (JointFeedback != null)
            {
                JointFeedback.AppliedForceBodyA = movingIsA ? force : -force;
                JointFeedback.AppliedForceBodyB = movingIsA ? -force : force;
            }
        }

        // Places the moving body so that its frame lies on the given world frame, with the velocities of the
        // reference body plus a slide and a spin about the frame's origin.
        protected void PlaceFrame(bool movingIsA, Matrix movingFrameLocal, Matrix movingFrameWorld, Vector3 slide, Vector3 spin, float timeStep, long step)
        {
            RigidBody reference = movingIsA ? RigidBodyB : RigidBodyA;
            Matrix pose = (Matrix.Invert(movingFrameLocal) * movingFrameWorld).RigidPart;
            Vector3 linear = VelocityAt(reference, pose.Origin) + slide + Vector3.Cross(spin, pose.Origin - movingFrameWorld.Origin);
            Vector3 angular = AngularVelocityOf(reference) + spin;
            Place(movingIsA, pose, linear, angular, timeStep, step);
        }

        public void Dispose()
        {
            World?.RemoveConstraint(this);
        }
    }

    // Slides along the X axis of its frames; LinearPos is how far B's frame is along A's X axis from A's
    // frame, and a positive motor velocity makes it grow. Rotation between the frames is locked. The limits
    // are free while LowerLinLimit > UpperLinLimit (as built).
    public class SliderConstraint : TypedConstraint
    {
        Matrix _frameInA;
        Matrix _frameInB;
        float _rate;

        public SliderConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Matrix frameInA, Matrix frameInB, bool useLinearReferenceFrameA) : base(rigidBodyA, rigidBodyB)
        {
            _frameInA = frameInA;
            _frameInB = frameInB;
        }

        // One body: A is the fixed world, with its frame where B's frame is now.
        public SliderConstraint(RigidBody rigidBodyB, Matrix frameInB, bool useLinearReferenceFrameA) : base(null, rigidBodyB)
        {
            _frameInB = frameInB;
            _frameInA = frameInB * rigidBodyB.WorldTransform;
        }

        public float LowerLinLimit { get; set; } = 1f;
        public float UpperLinLimit { get; set; } = -1f;
        public bool PoweredLinMotor { get; set; }
        public float TargetLinMotorVelocity { get; set; }
        public float MaxLinMotorForce { get; set; }

        public float LinearPos
        {
            get
            {
                Matrix fa = WorldFrame(_frameInA, RigidBodyA), fb = WorldFrame(_frameInB, RigidBodyB);
                return Vector3.Dot(fb.Origin - fa.Origin, fa.AxisX);
            }
        }

        internal override void Drive(float timeStep, bool movingIsA, long step)
        {
            RigidBody moving = movingIsA ? RigidBodyA : RigidBodyB;
            Matrix fa = WorldFrame(_frameInA, RigidBodyA), fb = WorldFrame(_frameInB, RigidBodyB);
            Vector3 axis = fa.AxisX;
            float position = Vector3.Dot(fb.Origin - fa.Origin, axis);
            // Moving A backwards is moving B forwards.
            float sign = movingIsA ? -1f : 1f;
            float acceleration = Vector3.Dot(moving.Gravity + (moving.TotalForce + moving.Load) * moving.InvMass, axis) * sign;
            float rate = _rate + acceleration * timeStep;
            if (PoweredLinMotor && MaxLinMotorForce > 0f)
            {
                float maxChange = MaxLinMotorForce * moving.InvMass * timeStep;
                rate += System.Math.Clamp(TargetLinMotorVelocity - rate, -maxChange, maxChange);
            }
            else
            {
                rate *= (float)System.Math.Pow(1f - moving.LinearDamping, timeStep);
            }
            float target = position + rate * timeStep;
            if (LowerLinLimit <= UpperLinLimit)
            {
                if (target <= LowerLinLimit)
                {
                    target = LowerLinLimit;
                    rate = System.Math.Max(rate, 0f);
                }
                else if (target >= UpperLinLimit)
                {
                    target = UpperLinLimit;
                    rate = System.Math.Min(rate, 0f);
                }
            }
            _rate = rate;
            Vector3 slide = axis * ((target - position) / timeStep * sign);
            Matrix frame = movingIsA ? fb : fa;
            frame.Origin = movingIsA ? fb.Origin - axis * target : fa.Origin + axis * target;
            PlaceFrame(movingIsA, movingIsA ? _frameInA : _frameInB, frame, slide, Vector3.Zero, timeStep, step);
        }
    }

    // Turns about the Z axis of its frames around their common origin; HingeAngle (radians, -pi..pi) is
    // how far A's frame is turned about that axis from B's frame, and a positive motor velocity makes it grow.
    // The limits are free while LowerLimit > UpperLimit (as built).
    public class HingeConstraint : TypedConstraint
    {
        Matrix _frameInA;
        Matrix _frameInB;
        float _rate;

        public HingeConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Matrix rigidBodyAFrame, Matrix rigidBodyBFrame, bool useReferenceFrameA = false) : base(rigidBodyA, rigidBodyB)
        {
            _frameInA = rigidBodyAFrame;
            _frameInB = rigidBodyBFrame;
        }

        // One body: B is the fixed world, with its frame where A's frame is now.
        public HingeConstraint(RigidBody rigidBodyA, Matrix rigidBodyAFrame, bool useReferenceFrameA = false) : base(rigidBodyA, null)
        {
            _frameInA = rigidBodyAFrame;
            _frameInB = rigidBodyAFrame * rigidBodyA.WorldTransform;
        }

        public HingeConstraint(RigidBody rigidBodyA, Vector3 pivotInA, Vector3 axisInA, bool useReferenceFrameA = false)
            : this(rigidBodyA, FrameFromAxis(pivotInA, axisInA), useReferenceFrameA)
        {
        }

        // B's frame is turned so that the hinge angle starts at zero.
        public HingeConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Vector3 pivotInA, Vector3 pivotInB, Vector3 axisInA, Vector3 axisInB, bool useReferenceFrameA = false)
            : base(rigidBodyA, rigidBodyB)
        {
            _frameInA = FrameFromAxis(pivotInA, axisInA);
            Matrix inB = (_frameInA * rigidBodyA.WorldTransform * Matrix.Invert(rigidBodyB.WorldTransform)).RigidPart;
            inB = inB * ShortestArc(inB.AxisZ, Vector3.Normalize(axisInB));
            inB.Origin = pivotInB;
            _frameInB = inB;
        }

        public float LowerLimit { get; private set; } = 1f;
        public float UpperLimit { get; private set; } = -1f;
        public bool EnableMotor { get; set; }
        public float MotorTargetVelocity { get; set; }
        public float MaxMotorImpulse { get; set; }

        public void SetLimit(float low, float high, float softness = 0.9f, float biasFactor = 0.3f, float relaxationFactor = 1f)
        {
            LowerLimit = low;
            UpperLimit = high;
        }

        public void EnableAngularMotor(bool enableMotor, float targetVelocity, float maxMotorImpulse)
        {
            EnableMotor = enableMotor;
            MotorTargetVelocity = targetVelocity;
            MaxMotorImpulse = maxMotorImpulse;
        }

        // Sets the motor velocity that reaches the angle (within the limits) in the time given.

        public float HingeAngle => Angle(WorldFrame(_frameInA, RigidBodyA), WorldFrame(_frameInB, RigidBodyB));

        static float Angle(Matrix frameA, Matrix frameB)
        {
            Matrix relative = frameA * Matrix.Invert(frameB);
            return (float)System.Math.Atan2(relative.M12, relative.M11);
        }

        internal override void Drive(float timeStep, bool movingIsA, long step)
        {
            RigidBody moving = movingIsA ? RigidBodyA : RigidBodyB;
            Matrix fa = WorldFrame(_frameInA, RigidBodyA), fb = WorldFrame(_frameInB, RigidBodyB);
            float angle = Angle(fa, fb);
            float rate = EnableMotor && MaxMotorImpulse > 0f
                ? MotorTargetVelocity
                : _rate * (float)System.Math.Pow(1f - moving.AngularDamping, timeStep);
            float target = angle + rate * timeStep;
            if (LowerLimit <= UpperLimit)
            {
                if (target <= LowerLimit)
                {
                    target = LowerLimit;
                    rate = System.Math.Max(rate, 0f);
                }
                else if (target >= UpperLimit)
                {
                    target = UpperLimit;
                    rate = System.Math.Min(rate, 0f);
                }
            }
            _rate = rate;
            // Turning A forwards about the axis is turning B backwards.
            Vector3 axis = movingIsA ? fb.AxisZ : fa.AxisZ;
            Vector3 spin = axis * ((target - angle) / timeStep * (movingIsA ? 1f : -1f));
            Matrix frame = movingIsA ? RotationZ(target) * fb : RotationZ(-target) * fa;
            PlaceFrame(movingIsA, movingIsA ? _frameInA : _frameInB, frame, Vector3.Zero, spin, timeStep, step);
        }
    }

    // Holds a point of A on a point of B (or on a world point); the turning is left as it is.
    public class Point2PointConstraint : TypedConstraint
    {
        public Point2PointConstraint(RigidBody rigidBodyA, Vector3 pivotInA) : base(rigidBodyA, null)
        {
            PivotInA = pivotInA;
            PivotInB = Vector3.TransformCoordinate(pivotInA, rigidBodyA.WorldTransform);
        }

        public Point2PointConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Vector3 pivotInA, Vector3 pivotInB) : base(rigidBodyA, rigidBodyB)
        {
            PivotInA = pivotInA;
            PivotInB = pivotInB;
        }

        public Vector3 PivotInA { get; set; }
        public Vector3 PivotInB { get; set; }
        public ConstraintSetting Setting { get; } = new ConstraintSetting();

        internal override void Drive(float timeStep, bool movingIsA, long step)
        {
            RigidBody moving = movingIsA ? RigidBodyA : RigidBodyB;
            Vector3 pointA = Vector3.TransformCoordinate(PivotInA, WorldPose(RigidBodyA));
            Vector3 pointB = Vector3.TransformCoordinate(PivotInB, WorldPose(RigidBodyB));
            Matrix pose = moving.WorldTransform;
            Vector3 shift = movingIsA ? pointB - pointA : pointA - pointB;
            pose.Origin += shift;
            Place(movingIsA, pose, shift / timeStep, moving.AngularVelocity, timeStep, step);
        }
    }

    // Holds B's frame on A's frame within per-axis limits (in A's frame axes; free while lower > upper);
    // the turning is locked when every angular lower limit equals its upper limit, otherwise left as it is.
    public class Generic6DofConstraint : TypedConstraint
    {
        public Generic6DofConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Matrix frameInA, Matrix frameInB, bool useLinearReferenceFrameA) : base(rigidBodyA, rigidBodyB)
        {
            FrameOffsetA = frameInA;
            FrameOffsetB = frameInB;
        }

        // One body: A is the fixed world, with its frame where B's frame is now.
        public Generic6DofConstraint(RigidBody rigidBodyB, Matrix frameInB, bool useLinearReferenceFrameB) : base(null, rigidBodyB)
        {
            FrameOffsetB = frameInB;
            FrameOffsetA = frameInB * rigidBodyB.WorldTransform;
        }

        public Matrix FrameOffsetA { get; set; }
        public Matrix FrameOffsetB { get; set; }
        public Vector3 LinearLowerLimit { get; set; }
        public Vector3 LinearUpperLimit { get; set; }
        public Vector3 AngularLowerLimit { get; set; }
        public Vector3 AngularUpperLimit { get; set; }

        // Solver tuning, which a driven axis has no use for.
        public void SetParam(ConstraintParam num, float value, int axis = -1)
        {
        }

        internal override void Drive(float timeStep, bool movingIsA, long step)
        {
            RigidBody moving = movingIsA ? RigidBodyA : RigidBodyB;
            Matrix fa = WorldFrame(FrameOffsetA, RigidBodyA), fb = WorldFrame(FrameOffsetB, RigidBodyB);
            Vector3[] axes = { fa.AxisX, fa.AxisY, fa.AxisZ };
            Vector3 offset = fb.Origin - fa.Origin;
            Vector3 held = Vector3.Zero;
            for (int i = 0; i < 3; i++)
            {
                float d = Vector3.Dot(offset, axes[i]);
                float lower = LinearLowerLimit[i], upper = LinearUpperLimit[i];
                if (lower <= upper)
                {
                    d = System.Math.Clamp(d, lower, upper);
                }
                held += axes[i] * d;
            }
            bool locked = AngularLowerLimit == AngularUpperLimit;
            Matrix frame;
            if (movingIsA)
            {
                frame = locked ? fb : fa;
                frame.Origin = fb.Origin - held;
            }
            else
            {
                frame = locked ? fa : fb;
                frame.Origin = fa.Origin + held;
            }
            Matrix pose = (Matrix.Invert(movingIsA ? FrameOffsetA : FrameOffsetB) * frame).RigidPart;
            RigidBody reference = movingIsA ? RigidBodyB : RigidBodyA;
            Vector3 angular = locked ? (reference != null ? reference.AngularVelocity : Vector3.Zero) : moving.AngularVelocity;
            Place(movingIsA, pose, (pose.Origin - moving.WorldTransform.Origin) / timeStep, angular, timeStep, step);
        }
    }
}
