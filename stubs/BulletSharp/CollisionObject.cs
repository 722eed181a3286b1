// Stand-in for BulletSharp's collision objects: pose, shape, flags, activation state, the collision filter
// (group and mask on the broadphase handle, set when added to a world) and the user's links; ghost objects
// keep the objects that overlap them, refreshed by the world on each simulation step.
using System;
using System.Collections.Generic;
using BulletSharp.Math;

namespace BulletSharp
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        StaticObject = 1,
        KinematicObject = 2,
        NoContactResponse = 4
    }

    public enum ActivationState
    {
        ActiveTag = 1,
        IslandSleeping = 2,
        WantsDeactivation = 3,
        DisableDeactivation = 4,
        DisableSimulation = 5
    }

    public class BroadphaseProxy
    {
        internal BroadphaseProxy(CollisionObject clientObject, short group, short mask)
        {
            ClientObject = clientObject;
            CollisionFilterGroup = group;
            CollisionFilterMask = mask;
        }

        public object ClientObject { get; }
        public short CollisionFilterGroup { get; set; }
        public short CollisionFilterMask { get; set; }
    }

    public class CollisionObject : IDisposable
    {
        ActivationState _activationState = ActivationState.ActiveTag;
        bool _disposed;

        internal CollisionWorld World;

        public Matrix WorldTransform { get; set; } = Matrix.Identity;
        public CollisionShape CollisionShape { get; set; }
        public CollisionFlags CollisionFlags { get; set; }
        public object UserObject { get; set; }
        public int UserIndex { get; set; } = -1;
        public float Friction { get; set; } = 0.5f;
        public float Restitution { get; set; }
        public float DeactivationTime { get; set; }

        // Set while the object is in a world; null otherwise.
        public BroadphaseProxy BroadphaseHandle { get; internal set; }

        public bool IsStaticObject => (CollisionFlags & CollisionFlags.StaticObject) != 0;
        public bool IsKinematicObject => (CollisionFlags & CollisionFlags.KinematicObject) != 0;
        public bool IsStaticOrKinematicObject => (CollisionFlags & (CollisionFlags.StaticObject | CollisionFlags.KinematicObject)) != 0;
        public bool HasContactResponse => (CollisionFlags & CollisionFlags.NoContactResponse) == 0;

        // Deactivation and simulation, once disabled, are only changed by ForceActivationState.
        public ActivationState ActivationState
        {
            get => _activationState;
            set
            {
                if (_activationState != ActivationState.DisableDeactivation && _activationState != ActivationState.DisableSimulation)
                {
                    _activationState = value;
                }
            }
        }

        public bool IsActive => _activationState != ActivationState.IslandSleeping && _activationState != ActivationState.DisableSimulation;

        public void ForceActivationState(ActivationState newState)
        {
            _activationState = newState;
        }

        public void Activate(bool forceActivation = false)
        {
            if (forceActivation || !IsStaticOrKinematicObject)
            {
                ActivationState = ActivationState.ActiveTag;
                DeactivationTime = 0f;
            }
        }

        public bool IsValid() => !_disposed;

        internal void GetWorldBounds(out Vector3 min, out Vector3 max)
        {
            if (CollisionShape == null)
            {
                min = max = WorldTransform.Origin;
                return;
            }
            CollisionShape.GetAabb(WorldTransform, out min, out max);
        }

        internal List<PlacedShape> GetPlacedShapes()
        {
            var result = new List<PlacedShape>();
            if (CollisionShape != null)
            {
                Geometry.Collect(CollisionShape, WorldTransform, -1, result);
            }
            return result;
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                World?.RemoveCollisionObject(this);
                _disposed = true;
            }
        }
    }

    // Holds the objects whose shapes overlap it (filtered by group and mask), as of the last simulation step.
    public class GhostObject : CollisionObject
    {
        internal readonly List<CollisionObject> Overlapping = new List<CollisionObject>();

        public IReadOnlyList<CollisionObject> OverlappingPairs => Overlapping;
    }

    public class PairCachingGhostObject : GhostObject
    {
    }
}
