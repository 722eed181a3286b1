// Stand-in for BulletSharp's CollisionWorld and its dispatcher: the objects in the world with their
// collision filters, ray tests against their shapes, and, refreshed on each simulation step, the overlaps
// between them: the overlap lists of ghost objects and one contact manifold per touching pair (pairs of two
// static or kinematic objects excluded). A pair is tested only when each one's group is in the other's mask.
using System;
using System.Collections.Generic;
using System.Linq;
using BulletSharp.Math;

namespace BulletSharp
{
    public class ManifoldPoint
    {
        public float Distance { get; internal set; }
        public Vector3 PositionWorldOnA { get; internal set; }
        public Vector3 PositionWorldOnB { get; internal set; }
        // From B towards A.
        public Vector3 NormalWorldOnB { get; internal set; }
        // How many steps in a row the pair has been touching.
        public int LifeTime { get; internal set; }
    }

    public class PersistentManifold
    {
        internal readonly ManifoldPoint Point = new ManifoldPoint();

        internal PersistentManifold(CollisionObject body0, CollisionObject body1)
        {
            Body0 = body0;
            Body1 = body1;
        }

        public CollisionObject Body0 { get; }
        public CollisionObject Body1 { get; }
        public ManifoldPoint GetContactPoint(int index) => index == 0 ? Point : throw new ArgumentOutOfRangeException(nameof(index));
    }

    public class Dispatcher
    {
        internal readonly List<PersistentManifold> Manifolds = new List<PersistentManifold>();

        public int NumManifolds => Manifolds.Count;
        public PersistentManifold GetManifoldByIndexInternal(int index) => Manifolds[index];
    }

    public class CollisionWorld : IDisposable
    {
        internal const short DefaultFilter = 1;
        internal const short StaticFilter = 2;
        internal const short AllFilter = -1;

        internal readonly List<CollisionObject> Objects = new List<CollisionObject>();
        readonly Dictionary<(CollisionObject, CollisionObject), PersistentManifold> _manifolds = new Dictionary<(CollisionObject, CollisionObject), PersistentManifold>();

        public Dispatcher Dispatcher { get; } = new Dispatcher();

        public void AddCollisionObject(CollisionObject collisionObject) => AddCollisionObject(collisionObject, DefaultFilter, AllFilter);

        // Adding an object that is already in the world only sets its filter.
        public void AddCollisionObject(CollisionObject collisionObject, short collisionFilterGroup, short collisionFilterMask)
        {
            if (collisionObject.World == this)
            {
                collisionObject.BroadphaseHandle.CollisionFilterGroup = collisionFilterGroup;
                collisionObject.BroadphaseHandle.CollisionFilterMask = collisionFilterMask;
                return;
            }
            collisionObject.World?.RemoveCollisionObject(collisionObject);
            collisionObject.World = this;
            collisionObject.BroadphaseHandle = new BroadphaseProxy(collisionObject, collisionFilterGroup, collisionFilterMask);
            Objects.Add(collisionObject);
        }

        public void RemoveCollisionObject(CollisionObject collisionObject)
        {
            if (collisionObject.World != this)
            {
                return;
            }
            Objects.Remove(collisionObject);
            collisionObject.World = null;
            collisionObject.BroadphaseHandle = null;
            foreach (GhostObject ghost in Objects.OfType<GhostObject>())
            {
                ghost.Overlapping.Remove(collisionObject);
            }
            if (collisionObject is GhostObject removedGhost)
            {
                removedGhost.Overlapping.Clear();
            }
            foreach (var key in _manifolds.Keys.Where(k => k.Item1 == collisionObject || k.Item2 == collisionObject).ToList())
            {
                Dispatcher.Manifolds.Remove(_manifolds[key]);
                _manifolds.Remove(key);
            }
        }

        internal static bool Filtered(CollisionObject a, CollisionObject b) =>
            (a.BroadphaseHandle.CollisionFilterGroup & b.BroadphaseHandle.CollisionFilterMask) != 0 &&
            (b.BroadphaseHandle.CollisionFilterGroup & a.BroadphaseHandle.CollisionFilterMask) != 0;

        public void RayTestRef(ref Vector3 rayFromWorld, ref Vector3 rayToWorld, ref ClosestRayResultCallback resultCallback) =>
            RayTestRef(ref rayFromWorld, ref rayToWorld, (RayResultCallback)resultCallback);

        // Offers the callback each entry of the ray into the shapes of the objects it accepts, nearer than
        // its closest hit so far; a compound offers each child it enters.
        public void RayTestRef(ref Vector3 rayFromWorld, ref Vector3 rayToWorld, RayResultCallback resultCallback)
        {
            foreach (CollisionObject obj in Objects.ToArray())
            {
                if (obj.CollisionShape == null || !resultCallback.NeedsCollision(obj.BroadphaseHandle))
                {
                    continue;
                }
                obj.GetWorldBounds(out Vector3 min, out Vector3 max);
                if (!Geometry.SegmentHitsBounds(rayFromWorld, rayToWorld, min, max))
                {
                    continue;
                }
                foreach (PlacedShape placed in obj.GetPlacedShapes())
                {
                    if (Geometry.RayTest(placed, rayFromWorld, rayToWorld, out float fraction, out Vector3 normal) && fraction <= resultCallback.ClosestHitFraction)
                    {
                        var result = new LocalRayResult(obj, new LocalShapeInfo { ShapePart = -1, TriangleIndex = placed.ChildIndex }, normal, fraction);
                        resultCallback.AddSingleResult(ref result, true);
                    }
                }
            }
        }

        // The nearest entry of the ray into one object's shapes.
        internal static bool RayTestObject(CollisionObject obj, List<PlacedShape> shapes, Vector3 from, Vector3 to, out float fraction)
        {
            fraction = float.MaxValue;
            foreach (PlacedShape placed in shapes)
            {
                if (Geometry.RayTest(placed, from, to, out float f, out _) && f < fraction)
                {
                    fraction = f;
                }
            }
            return fraction <= 1f;
        }

        // The deepest contact between two objects' shapes.
        internal static bool ShapesOverlap(List<PlacedShape> shapesA, List<PlacedShape> shapesB, out Contact contact)
        {
            contact = default;
            bool found = false;
            foreach (PlacedShape a in shapesA)
            {
                Geometry.Bounds(a, out Vector3 minA, out Vector3 maxA);
                foreach (PlacedShape b in shapesB)
                {
                    Geometry.Bounds(b, out Vector3 minB, out Vector3 maxB);
                    if (!Geometry.BoundsOverlap(minA, maxA, minB, maxB) || !Geometry.Overlap(a, b, out Contact c))
                    {
                        continue;
                    }
                    if (!found || c.Distance < contact.Distance)
                    {
                        contact = c;
                        found = true;
                    }
                }
            }
            return found;
        }

        sealed class Entry
        {
            public CollisionObject Object;
            public int Index;
            public Vector3 Min, Max;
            List<PlacedShape> _shapes;
            public List<PlacedShape> Shapes => _shapes ??= Object.GetPlacedShapes();
        }

        // Refreshes the ghost objects' overlap lists and the contact manifolds.
        internal void UpdateOverlaps()
        {
            var entries = new List<Entry>();
            for (int i = 0; i < Objects.Count; i++)
            {
                CollisionObject obj = Objects[i];
                if (obj is GhostObject ghost)
                {
                    ghost.Overlapping.Clear();
                }
                if (obj.CollisionShape == null || obj.ActivationState == ActivationState.DisableSimulation)
                {
                    continue;
                }
                obj.GetWorldBounds(out Vector3 min, out Vector3 max);
                entries.Add(new Entry { Object = obj, Index = i, Min = min, Max = max });
            }
            entries.Sort((x, y) => x.Min.X.CompareTo(y.Min.X));
            var touching = new Dictionary<(CollisionObject, CollisionObject), Contact>();
            for (int i = 0; i < entries.Count; i++)
            {
                Entry a = entries[i];
                for (int j = i + 1; j < entries.Count && entries[j].Min.X <= a.Max.X; j++)
                {
                    Entry b = entries[j];
                    if (!Geometry.BoundsOverlap(a.Min, a.Max, b.Min, b.Max) || !Filtered(a.Object, b.Object))
                    {
                        continue;
                    }
                    bool ghostPair = a.Object is GhostObject || b.Object is GhostObject;
                    bool contactPair = !(a.Object.IsStaticOrKinematicObject && b.Object.IsStaticOrKinematicObject);
                    if (!ghostPair && !contactPair)
                    {
                        continue;
                    }
                    // Body0 is the one added to the world first.
                    Entry first = a.Index < b.Index ? a : b, second = a.Index < b.Index ? b : a;
                    if (!ShapesOverlap(first.Shapes, second.Shapes, out Contact contact))
                    {
                        continue;
                    }
                    (a.Object as GhostObject)?.Overlapping.Add(b.Object);
                    (b.Object as GhostObject)?.Overlapping.Add(a.Object);
                    if (contactPair)
                    {
                        touching[(first.Object, second.Object)] = contact;
                    }
                }
            }
            foreach (var key in _manifolds.Keys.Where(k => !touching.ContainsKey(k)).ToList())
            {
                _manifolds.Remove(key);
            }
            foreach (var pair in touching)
            {
                if (!_manifolds.TryGetValue(pair.Key, out PersistentManifold manifold))
                {
                    manifold = new PersistentManifold(pair.Key.Item1, pair.Key.Item2);
                    _manifolds.Add(pair.Key, manifold);
                }
                else
                {
                    manifold.Point.LifeTime++;
                }
                manifold.Point.Distance = pair.Value.Distance;
                manifold.Point.PositionWorldOnA = pair.Value.PointOnA;
                manifold.Point.PositionWorldOnB = pair.Value.PointOnB;
                manifold.Point.NormalWorldOnB = pair.Value.NormalOnB;
            }
            Dispatcher.Manifolds.Clear();
            Dispatcher.Manifolds.AddRange(_manifolds.Values);
        }

        public virtual void Dispose()
        {
            foreach (CollisionObject obj in Objects.ToArray())
            {
                RemoveCollisionObject(obj);
            }
        }
    }
}
