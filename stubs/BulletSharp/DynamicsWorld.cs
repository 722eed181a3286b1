// Stand-in for BulletSharp's DynamicsWorld and DiscreteDynamicsWorld: a world stepped at a fixed rate.
// StepSimulation(timeStep, maxSubSteps, fixedTimeStep) banks the time given and runs as many fixed steps as
// it holds (at most maxSubSteps; with maxSubSteps 0 one step of timeStep). Each step: the pre-tick callback;
// the joints place the bodies they move; the other dynamic bodies move by their velocities, gravity and
// applied forces and come to rest on the static, kinematic or joint-driven shapes below them, taking their
// surface's velocity (there is no contact solver: dynamic bodies pass through each other and through walls);
// the overlaps are refreshed; the post-tick callback. Before the steps, kinematic bodies take their pose from
// their motion state (a pose that moved gives them the matching velocities); after them, dynamic bodies hand
// their pose to their motion state and applied forces are cleared. Bodies never fall asleep by themselves.
using System.Collections.Generic;
using System.Linq;
using BulletSharp.Math;

namespace BulletSharp
{
    public class ContactSolverInfo
    {
        public int NumIterations { get; set; } = 10;
    }

    public abstract class DynamicsWorld : CollisionWorld
    {
        public delegate void InternalTickCallback(DynamicsWorld world, float timeStep);

        readonly List<TypedConstraint> _constraints = new List<TypedConstraint>();
        InternalTickCallback _preTick;
        InternalTickCallback _postTick;
        Vector3 _gravity = new Vector3(0f, -10f, 0f);
        float _localTime;
        long _step;

        public ContactSolverInfo SolverInfo { get; } = new ContactSolverInfo();
        public object WorldUserInfo { get; set; }

        // Setting it also sets the gravity of the dynamic bodies in the world.
        public Vector3 Gravity
        {
            get => _gravity;
            set
            {
                _gravity = value;
                foreach (RigidBody body in RigidBodies)
                {
                    if (!body.IsStaticOrKinematicObject)
                    {
                        body.Gravity = value;
                    }
                }
            }
        }

        internal IEnumerable<RigidBody> RigidBodies => Objects.OfType<RigidBody>();

        // Dynamic bodies go in group DefaultFilter with mask AllFilter, the others in StaticFilter with a mask
        // of everything else.
        public void AddRigidBody(RigidBody body)
        {
            if (body.IsStaticOrKinematicObject)
            {
                AddRigidBody(body, StaticFilter, (short)(AllFilter ^ StaticFilter));
            }
            else
            {
                AddRigidBody(body, DefaultFilter, AllFilter);
            }
        }

        // A dynamic body takes the world's gravity.
        public void AddRigidBody(RigidBody body, short group, short mask)
        {
            if (!body.IsStaticOrKinematicObject)
            {
                body.Gravity = _gravity;
            }
            AddCollisionObject(body, group, mask);
        }

        public void RemoveRigidBody(RigidBody body) => RemoveCollisionObject(body);

        public void AddConstraint(TypedConstraint constraint, bool disableCollisionsBetweenLinkedBodies = false)
        {
            if (constraint.World == this)
            {
                return;
            }
            constraint.World?.RemoveConstraint(constraint);
            constraint.World = this;
            _constraints.Add(constraint);
        }

        public void RemoveConstraint(TypedConstraint constraint)
        {
            if (_constraints.Remove(constraint))
            {
                constraint.World = null;
            }
        }

        // One callback runs before each fixed step (isPreTick) and one after it.
        public void SetInternalTickCallback(InternalTickCallback cb, object worldUserInfo = null, bool isPreTick = false)
        {
            if (isPreTick)
            {
                _preTick = cb;
            }
            else
            {
                _postTick = cb;
            }
            WorldUserInfo = worldUserInfo;
        }

        // Returns the number of fixed steps run.
        public int StepSimulation(float timeStep, int maxSubSteps = 1, float fixedTimeStep = 1f / 60f)
        {
            int steps = 0;
            if (maxSubSteps > 0)
            {
                _localTime += timeStep;
                if (_localTime >= fixedTimeStep)
                {
                    steps = (int)(_localTime / fixedTimeStep);
                    _localTime -= steps * fixedTimeStep;
                }
            }
            else
            {
                fixedTimeStep = timeStep;
                _localTime = 0f;
                steps = timeStep > 0f ? 1 : 0;
                maxSubSteps = 1;
            }
            if (steps > 0)
            {
                steps = System.Math.Min(steps, maxSubSteps);
                TakeKinematicPoses(fixedTimeStep * steps);
                for (int i = 0; i < steps; i++)
                {
                    SingleStep(fixedTimeStep);
                }
            }
            SynchronizeMotionStates();
            ClearForces();
            return steps;
        }

        public void ClearForces()
        {
            foreach (RigidBody body in RigidBodies)
            {
                body.ClearForces();
            }
        }

        public void SynchronizeMotionStates()
        {
            foreach (RigidBody body in RigidBodies.ToArray())
            {
                if (body.MotionState != null && body.IsDynamic && body.IsActive)
                {
                    Matrix m = body.WorldTransform;
                    body.MotionState.SetWorldTransform(ref m);
                }
            }
        }

        void TakeKinematicPoses(float timeStep)
        {
            foreach (RigidBody body in RigidBodies.ToArray())
            {
                if (!body.IsKinematicObject || body.MotionState == null || !body.IsActive)
                {
                    continue;
                }
                body.MotionState.GetWorldTransform(out Matrix pose);
                Matrix old = body.WorldTransform;
                if (pose != old)
                {
                    Quaternion turn = Quaternion.Concatenate(Quaternion.RotationMatrix(pose), Quaternion.RotationMatrix(old).Conjugate);
                    body.SetVelocities((pose.Origin - old.Origin) / timeStep, turn.RotationVector / timeStep);
                    body.VelocityFromMotion = true;
                    body.WorldTransform = pose;
                }
                else if (body.VelocityFromMotion)
                {
                    body.SetVelocities(Vector3.Zero, Vector3.Zero);
                    body.VelocityFromMotion = false;
                }
            }
        }

        void SingleStep(float timeStep)
        {
            _step++;
            foreach (RigidBody body in RigidBodies)
            {
                body.Load = body.PendingLoad;
                body.PendingLoad = Vector3.Zero;
            }
            _preTick?.Invoke(this, timeStep);
            SolveConstraints(timeStep);
            MoveFreeBodies(timeStep);
            UpdateOverlaps();
            _postTick?.Invoke(this, timeStep);
        }

        bool Movable(RigidBody body) => body != null && body.World == this && body.IsDynamic && body.IsActive;

        // Each joint moves one body: the dynamic one; of two dynamic bodies, the one no other joint moves
        // (B when neither or both are). Joints are solved after the joints that move their other body.
        void SolveConstraints(float timeStep)
        {
            var moving = new Dictionary<TypedConstraint, bool>();
            var driven = new HashSet<RigidBody>();
            var undecided = new List<TypedConstraint>();
            foreach (TypedConstraint c in _constraints.ToArray())
            {
                if (!c.IsEnabled)
                {
                    continue;
                }
                bool a = Movable(c.RigidBodyA), b = Movable(c.RigidBodyB);
                if (a && b)
                {
                    undecided.Add(c);
                }
                else if (a || b)
                {
                    moving[c] = a;
                    driven.Add(a ? c.RigidBodyA : c.RigidBodyB);
                }
            }
            bool changed = true;
            while (changed)
            {
                changed = false;
                foreach (TypedConstraint c in undecided.ToArray())
                {
                    bool aDriven = driven.Contains(c.RigidBodyA), bDriven = driven.Contains(c.RigidBodyB);
                    if (aDriven != bDriven)
                    {
                        moving[c] = bDriven;
                        driven.Add(bDriven ? c.RigidBodyA : c.RigidBodyB);
                        undecided.Remove(c);
                        changed = true;
                    }
                }
            }
            foreach (TypedConstraint c in undecided)
            {
                moving[c] = false;
            }
            var remaining = moving.Keys.ToList();
            while (remaining.Count > 0)
            {
                TypedConstraint next = remaining.FirstOrDefault(c => !remaining.Any(o => o != c && MovedBody(o, moving[o]) == ReferenceBody(c, moving[c]))) ?? remaining[0];
                remaining.Remove(next);
                if (next.IsEnabled && Movable(MovedBody(next, moving[next])))
                {
                    next.Drive(timeStep, moving[next], _step);
                }
            }
        }

        static RigidBody MovedBody(TypedConstraint c, bool movingIsA) => movingIsA ? c.RigidBodyA : c.RigidBodyB;
        static RigidBody ReferenceBody(TypedConstraint c, bool movingIsA) => movingIsA ? c.RigidBodyB : c.RigidBodyA;

        sealed class Support
        {
            public CollisionObject Object;
            public Vector3 Min, Max;
            public List<PlacedShape> Shapes;
        }

        void MoveFreeBodies(float timeStep)
        {
            List<Support> supports = null;
            foreach (RigidBody body in RigidBodies.ToArray())
            {
                if (!body.IsDynamic || !body.IsActive || body.DrivenStep == _step)
                {
                    continue;
                }
                Matrix pose = body.WorldTransform;
                Vector3 linear = body.LinearVelocity + Geometry.Scale(body.Gravity + body.TotalForce * body.InvMass, body.LinearFactor) * timeStep;
                Vector3 angular = body.AngularVelocity + AngularAcceleration(body, pose) * timeStep;
                linear *= (float)System.Math.Pow(1f - body.LinearDamping, timeStep);
                angular *= (float)System.Math.Pow(1f - body.AngularDamping, timeStep);
                Vector3 shift = linear * timeStep;
                if (body.Gravity.LengthSquared > 0f && body.HasContactResponse)
                {
                    supports ??= FindSupports();
                    Rest(body, supports, timeStep, ref linear, ref angular, ref shift);
                }
                float turn = angular.Length * timeStep;
                if (turn > 0f)
                {
                    Quaternion q = Quaternion.Concatenate(Quaternion.RotationAxis(angular, turn), Quaternion.RotationMatrix(pose));
                    Vector3 origin = pose.Origin;
                    pose = Matrix.RotationQuaternion(q);
                    pose.Origin = origin;
                }
                pose.Origin += shift;
                body.SetVelocities(linear, angular);
                body.WorldTransform = pose;
            }
        }

        // The applied torque turned into an angular acceleration through the body's inertia (in its own axes).
        static Vector3 AngularAcceleration(RigidBody body, Matrix pose)
        {
            Vector3 torque = body.TotalTorque;
            if (torque.LengthSquared == 0f)
            {
                return Vector3.Zero;
            }
            Matrix rotation = pose.RigidPart;
            rotation.Origin = Vector3.Zero;
            Vector3 local = Vector3.TransformNormal(torque, Matrix.Invert(rotation));
            Vector3 inertia = body.LocalInertia;
            var acceleration = new Vector3(
                inertia.X > 0f ? local.X / inertia.X : 0f,
                inertia.Y > 0f ? local.Y / inertia.Y : 0f,
                inertia.Z > 0f ? local.Z / inertia.Z : 0f);
            return Vector3.TransformNormal(acceleration, rotation);
        }

        // What a body can rest on: static and kinematic objects and the bodies joints placed in this step.
        List<Support> FindSupports()
        {
            var result = new List<Support>();
            foreach (CollisionObject obj in Objects)
            {
                if (obj.CollisionShape == null || obj is GhostObject || !obj.HasContactResponse || obj.ActivationState == ActivationState.DisableSimulation)
                {
                    continue;
                }
                bool fixedOrDriven = obj.IsStaticOrKinematicObject || !(obj is RigidBody rb) || rb.DrivenStep == _step || rb.InvMass == 0f;
                if (!fixedOrDriven)
                {
                    continue;
                }
                obj.GetWorldBounds(out Vector3 min, out Vector3 max);
                result.Add(new Support { Object = obj, Min = min, Max = max, Shapes = obj.GetPlacedShapes() });
            }
            return result;
        }

        // Rays along gravity from the bottom of the body's bounds find the highest surface under it; a body
        // that would reach it in this step is put on it, moves with the surface and turns with it about the
        // vertical, and its weight is added to the load on that body.
        void Rest(RigidBody body, List<Support> supports, float timeStep, ref Vector3 linear, ref Vector3 angular, ref Vector3 shift)
        {
            Vector3 down = Vector3.Normalize(body.Gravity);
            body.GetWorldBounds(out Vector3 min, out Vector3 max);
            int k = 0;
            for (int i = 1; i < 3; i++)
            {
                if (System.Math.Abs(down[i]) > System.Math.Abs(down[k]))
                {
                    k = i;
                }
            }
            int u = (k + 1) % 3, w = (k + 2) % 3;
            Vector3 size = max - min, centre = (min + max) * 0.5f;
            float skin = System.Math.Min(0.5f * size[k], 0.25f);
            float fall = System.Math.Max(0f, Vector3.Dot(shift, down));
            Vector3 sweptMin = min - new Vector3(0.001f), sweptMax = max + new Vector3(0.001f);
            sweptMin[k] -= fall;
            sweptMax[k] += fall;
            var near = supports.Where(s => s.Object != body && Filtered(body, s.Object) && Geometry.BoundsOverlap(sweptMin, sweptMax, s.Min, s.Max)).ToList();
            if (near.Count == 0)
            {
                return;
            }
            var hits = new List<(float Drop, Vector3 Point, CollisionObject Object)>();
            float[] offsets = { 0f, 0.4f, -0.4f };
            foreach (float ou in offsets)
            {
                foreach (float ow in offsets)
                {
                    if ((ou == 0f) != (ow == 0f))
                    {
                        continue;
                    }
                    Vector3 p = centre;
                    p[k] = down[k] > 0f ? max[k] : min[k];
                    p[u] += ou * size[u];
                    p[w] += ow * size[w];
                    Vector3 from = p - down * skin, to = p + down * (fall + 0.001f);
                    float length = (to - from).Length;
                    foreach (Support s in near)
                    {
                        if (Geometry.SegmentHitsBounds(from, to, s.Min, s.Max) && RayTestObject(s.Object, s.Shapes, from, to, out float fraction))
                        {
                            hits.Add((fraction * length - skin, from + (to - from) * fraction, s.Object));
                        }
                    }
                }
            }
            if (hits.Count == 0)
            {
                return;
            }
            float drop = hits.Min(h => h.Drop);
            if (drop > fall + 1E-4f)
            {
                return;
            }
            var resting = hits.Where(h => h.Drop <= drop + 0.001f).ToList();
            Vector3 surface = Vector3.Zero, surfaceSpin = Vector3.Zero;
            foreach (var h in resting)
            {
                if (h.Object is RigidBody support)
                {
                    surface += support.VelocityAt(h.Point);
                    surfaceSpin += support.AngularVelocity;
                }
            }
            surface /= resting.Count;
            surfaceSpin /= resting.Count;
            // A body leaving its surface (a jump) is let go.
            if (drop >= -1E-3f && Vector3.Dot(linear - surface, down) < 0f)
            {
                return;
            }
            linear = surface;
            angular = down * Vector3.Dot(surfaceSpin, down);
            shift = (surface - down * Vector3.Dot(surface, down)) * timeStep + down * drop;
            float mass = 1f / body.InvMass;
            float weight = System.Math.Max(0f, Vector3.Dot(body.Gravity * mass + body.TotalForce, down));
            var loaded = resting.Select(h => h.Object).OfType<RigidBody>().Distinct().ToList();
            foreach (RigidBody support in loaded)
            {
                support.PendingLoad += down * (weight / loaded.Count);
            }
        }

        public override void Dispose()
        {
            foreach (TypedConstraint c in _constraints.ToArray())
            {
                RemoveConstraint(c);
            }
            base.Dispose();
        }
    }

    public class DiscreteDynamicsWorld : DynamicsWorld
    {
    }
}
