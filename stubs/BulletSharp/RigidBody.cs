// Stand-in for BulletSharp's RigidBody: mass, velocities, forces, damping, gravity and the motion state a
// world moves it through. Dynamic bodies (neither static nor kinematic, with mass) are moved by the world;
// kinematic bodies take their pose from their motion state; static bodies stay where they are put.
using System;
using BulletSharp.Math;

namespace BulletSharp
{
    public class RigidBodyConstructionInfo : IDisposable
    {
        public RigidBodyConstructionInfo(float mass, MotionState motionState, CollisionShape collisionShape, Vector3 localInertia)
        {
            Mass = mass;
            MotionState = motionState;
            CollisionShape = collisionShape;
            LocalInertia = localInertia;
        }

        public float Mass { get; set; }
        public MotionState MotionState { get; set; }
        public CollisionShape CollisionShape { get; set; }
        public Vector3 LocalInertia { get; set; }
        public Matrix StartWorldTransform { get; set; } = Matrix.Identity;

        public void Dispose()
        {
        }
    }

    public class RigidBody : CollisionObject
    {
        Vector3 _linearVelocity;
        Vector3 _angularVelocity;

        // The step in which a joint last placed this body; a placed body is not also moved freely.
        internal long DrivenStep = -1;
        // Whether the velocities were worked out from the motion state's moves rather than set by the user.
        internal bool VelocityFromMotion;
        // The weight of the bodies resting on this one in the last step (Load) and in the current one.
        internal Vector3 Load;
        internal Vector3 PendingLoad;

        public RigidBody(RigidBodyConstructionInfo constructionInfo)
        {
            CollisionShape = constructionInfo.CollisionShape;
            MotionState = constructionInfo.MotionState;
            if (MotionState != null)
            {
                MotionState.GetWorldTransform(out Matrix start);
                WorldTransform = start;
            }
            else
            {
                WorldTransform = constructionInfo.StartWorldTransform;
            }
            SetMassProps(constructionInfo.Mass, constructionInfo.LocalInertia);
        }

        public MotionState MotionState { get; set; }


        public Vector3 LinearVelocity
        {
            get => _linearVelocity;
            set
            {
                _linearVelocity = value;
                VelocityFromMotion = false;
            }
        }

        public Vector3 AngularVelocity
        {
            get => _angularVelocity;
            set
            {
                _angularVelocity = value;
                VelocityFromMotion = false;
            }
        }

        public Vector3 LinearFactor { get; set; } = Vector3.One;
        public Vector3 AngularFactor { get; set; } = Vector3.One;
        public Vector3 Gravity { get; set; }

        public float LinearDamping { get; private set; }
        public float AngularDamping { get; private set; }

        public void SetDamping(float linearDamping, float angularDamping)
        {
            LinearDamping = System.Math.Clamp(linearDamping, 0f, 1f);
            AngularDamping = System.Math.Clamp(angularDamping, 0f, 1f);
        }

        public float InvMass { get; private set; }
        public Vector3 LocalInertia { get; private set; }

        public void SetMassProps(float mass, Vector3 inertia)
        {
            InvMass = mass != 0f ? 1f / mass : 0f;
            LocalInertia = inertia;
        }

        public float LinearSleepingThreshold { get; private set; } = 0.8f;
        public float AngularSleepingThreshold { get; private set; } = 1f;

        public void SetSleepingThresholds(float linear, float angular)
        {
            LinearSleepingThreshold = linear;
            AngularSleepingThreshold = angular;
        }

        public Matrix CenterOfMassTransform
        {
            get => WorldTransform;
            set => WorldTransform = value;
        }

        public Vector3 CenterOfMassPosition => WorldTransform.Origin;

        public Vector3 TotalForce { get; private set; }
        public Vector3 TotalTorque { get; private set; }

        // relativePosition is from the centre of mass, in world axes.
        public void ApplyForce(Vector3 force, Vector3 relativePosition)
        {
            TotalForce += Geometry.Scale(force, LinearFactor);
            TotalTorque += Geometry.Scale(Vector3.Cross(relativePosition, force), AngularFactor);
        }

        public void ApplyCentralImpulse(Vector3 impulse)
        {
            _linearVelocity += Geometry.Scale(impulse, LinearFactor) * InvMass;
            VelocityFromMotion = false;
        }

        public void GetAabb(out Vector3 aabbMin, out Vector3 aabbMax) => GetWorldBounds(out aabbMin, out aabbMax);

        // Moved by the world: neither static nor kinematic, with mass, and simulated.
        internal bool IsDynamic => !IsStaticOrKinematicObject && InvMass > 0f && ActivationState != ActivationState.DisableSimulation;

        internal void ClearForces()
        {
            TotalForce = Vector3.Zero;
            TotalTorque = Vector3.Zero;
        }

        // Velocities set by the world keep the record of whether they came from motion.
        internal void SetVelocities(Vector3 linear, Vector3 angular)
        {
            _linearVelocity = linear;
            _angularVelocity = angular;
        }

        // The velocity of the body's material at a world point.
        internal Vector3 VelocityAt(Vector3 point) => _linearVelocity + Vector3.Cross(_angularVelocity, point - WorldTransform.Origin);
    }
}
