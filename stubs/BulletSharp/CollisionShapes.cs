// Stand-in for BulletSharp's collision shapes: box, sphere, cylinder (X, Y, Z axis), capsule (X, Y, Z axis)
// and compound (children with local poses). Each primitive answers, in its own frame, a ray test (the
// entering hit), the closest point to a point and its bounding box; the world uses them for ray tests,
// overlaps and resting contacts. Dimensions are multiplied by LocalScaling.
using System;
using System.Collections.Generic;
using System.Threading;
using BulletSharp.Math;

namespace BulletSharp
{
    public abstract class CollisionShape : IDisposable
    {
        static long _nextId;

        // A unique key per shape, standing where the native pointer stood (the project maps shapes by it).
        public readonly IntPtr _native = new IntPtr(Interlocked.Increment(ref _nextId));

        public object UserObject { get; set; }

        public Vector3 LocalScaling { get; set; } = Vector3.One;

        public bool IsCompound => this is CompoundShape;

        public void CalculateLocalInertia(float mass, out Vector3 inertia)
        {
            inertia = CalculateLocalInertia(mass);
        }

        public virtual Vector3 CalculateLocalInertia(float mass)
        {
            // A solid box of the shape's bounds.
            LocalBounds(out Vector3 min, out Vector3 max);
            Vector3 e = max - min;
            return new Vector3(mass / 12f * (e.Y * e.Y + e.Z * e.Z), mass / 12f * (e.X * e.X + e.Z * e.Z), mass / 12f * (e.X * e.X + e.Y * e.Y));
        }

        public void GetAabb(Matrix t, out Vector3 aabbMin, out Vector3 aabbMax)
        {
            LocalBounds(out Vector3 min, out Vector3 max);
            Geometry.TransformBounds(min, max, t, out aabbMin, out aabbMax);
        }

        // The shape's bounds in its own frame.
        internal abstract void LocalBounds(out Vector3 min, out Vector3 max);

        public void Dispose()
        {
        }
    }

    // A solid primitive: ray entry, closest point and the box used for box-to-box overlaps, in its own frame.
    public abstract class ConvexShape : CollisionShape
    {
        internal abstract bool RayTest(Vector3 from, Vector3 to, out float fraction, out Vector3 normal);
        internal abstract Vector3 ClosestPoint(Vector3 p);
        internal virtual Vector3 BoxHalfExtents
        {
            get
            {
                LocalBounds(out Vector3 min, out Vector3 max);
                return (max - min) * 0.5f;
            }
        }

        internal override void LocalBounds(out Vector3 min, out Vector3 max)
        {
            Vector3 h = BoxHalfExtents;
            min = -h;
            max = h;
        }
    }

    public class BoxShape : ConvexShape
    {
        readonly Vector3 _halfExtents;

        public BoxShape(Vector3 boxHalfExtents) { _halfExtents = boxHalfExtents; }
        public BoxShape(float boxHalfExtent) : this(new Vector3(boxHalfExtent)) { }
        public BoxShape(float boxHalfExtentX, float boxHalfExtentY, float boxHalfExtentZ) : this(new Vector3(boxHalfExtentX, boxHalfExtentY, boxHalfExtentZ)) { }

        public Vector3 HalfExtents => Geometry.Scale(_halfExtents, LocalScaling);

        internal override Vector3 BoxHalfExtents => HalfExtents;

        internal override bool RayTest(Vector3 from, Vector3 to, out float fraction, out Vector3 normal) =>
            Geometry.RayBox(from, to, HalfExtents, out fraction, out normal);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 h = HalfExtents;
            return new Vector3(System.Math.Clamp(p.X, -h.X, h.X), System.Math.Clamp(p.Y, -h.Y, h.Y), System.Math.Clamp(p.Z, -h.Z, h.Z));
        }
    }

    public class SphereShape : ConvexShape
    {
        float _radius;

        public SphereShape(float radius) { _radius = radius; }

        public float Radius => _radius * LocalScaling.X;

        public void SetUnscaledRadius(float radius) { _radius = radius; }

        internal override Vector3 BoxHalfExtents => new Vector3(Radius);

        public override Vector3 CalculateLocalInertia(float mass) => new Vector3(0.4f * mass * Radius * Radius);

        internal override bool RayTest(Vector3 from, Vector3 to, out float fraction, out Vector3 normal) =>
            Geometry.RaySphere(from, to, Vector3.Zero, Radius, out fraction, out normal);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            float l = p.Length;
            return l <= Radius ? p : p * (Radius / l);
        }
    }

    // Upright along Y; CylinderShapeX and CylinderShapeZ lie along X and Z. The half extents give the radius
    // on the other axes and the half height on the cylinder's own axis.
    public class CylinderShape : ConvexShape
    {
        readonly Vector3 _halfExtents;
        readonly int _upAxis;

        public CylinderShape(Vector3 halfExtents) : this(halfExtents, 1) { }
        public CylinderShape(float halfExtentX, float halfExtentY, float halfExtentZ) : this(new Vector3(halfExtentX, halfExtentY, halfExtentZ), 1) { }

        internal CylinderShape(Vector3 halfExtents, int upAxis)
        {
            _halfExtents = halfExtents;
            _upAxis = upAxis;
        }

        public float Radius
        {
            get
            {
                Vector3 h = Geometry.Scale(_halfExtents, LocalScaling);
                return _upAxis == 0 ? h.Y : h.X;
            }
        }

        public float HalfHeight => Geometry.Scale(_halfExtents, LocalScaling)[_upAxis];

        internal override Vector3 BoxHalfExtents
        {
            get
            {
                var h = new Vector3(Radius);
                h[_upAxis] = HalfHeight;
                return h;
            }
        }

        public override Vector3 CalculateLocalInertia(float mass)
        {
            float r2 = Radius * Radius, h = HalfHeight * 2f;
            float side = mass * (3f * r2 + h * h) / 12f;
            var i = new Vector3(side);
            i[_upAxis] = 0.5f * mass * r2;
            return i;
        }

        internal override bool RayTest(Vector3 from, Vector3 to, out float fraction, out Vector3 normal) =>
            Geometry.RayCylinder(from, to, _upAxis, Radius, HalfHeight, out fraction, out normal);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = p;
            c[_upAxis] = System.Math.Clamp(p[_upAxis], -HalfHeight, HalfHeight);
            Vector3 radial = p;
            radial[_upAxis] = 0f;
            float l = radial.Length;
            if (l > Radius)
            {
                radial *= Radius / l;
                radial[_upAxis] = c[_upAxis];
                return radial;
            }
            return c;
        }
    }

    public class CylinderShapeX : CylinderShape
    {
        public CylinderShapeX(Vector3 halfExtents) : base(halfExtents, 0) { }
        public CylinderShapeX(float halfExtentX, float halfExtentY, float halfExtentZ) : base(new Vector3(halfExtentX, halfExtentY, halfExtentZ), 0) { }
    }

    public class CylinderShapeZ : CylinderShape
    {
        public CylinderShapeZ(Vector3 halfExtents) : base(halfExtents, 2) { }
        public CylinderShapeZ(float halfExtentX, float halfExtentY, float halfExtentZ) : base(new Vector3(halfExtentX, halfExtentY, halfExtentZ), 2) { }
    }

    // Upright along Y; CapsuleShapeX and CapsuleShapeZ lie along X and Z. The height is the distance between
    // the centres of the two end spheres.
    public class CapsuleShape : ConvexShape
    {
        readonly float _radius;
        readonly float _halfHeight;
        readonly int _upAxis;

        public CapsuleShape(float radius, float height) : this(radius, height, 1) { }

        internal CapsuleShape(float radius, float height, int upAxis)
        {
            _radius = radius;
            _halfHeight = height * 0.5f;
            _upAxis = upAxis;
        }

        public float Radius => _radius * LocalScaling[(_upAxis + 2) % 3];
        public float HalfHeight => _halfHeight * LocalScaling[_upAxis];

        internal override Vector3 BoxHalfExtents
        {
            get
            {
                var h = new Vector3(Radius);
                h[_upAxis] = HalfHeight + Radius;
                return h;
            }
        }

        internal override bool RayTest(Vector3 from, Vector3 to, out float fraction, out Vector3 normal) =>
            Geometry.RayCapsule(from, to, _upAxis, Radius, HalfHeight, out fraction, out normal);

        internal override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = Vector3.Zero;
            c[_upAxis] = System.Math.Clamp(p[_upAxis], -HalfHeight, HalfHeight);
            Vector3 d = p - c;
            float l = d.Length;
            return l <= Radius ? p : c + d * (Radius / l);
        }
    }

    public class CapsuleShapeX : CapsuleShape
    {
        public CapsuleShapeX(float radius, float height) : base(radius, height, 0) { }
    }

    public class CapsuleShapeZ : CapsuleShape
    {
        public CapsuleShapeZ(float radius, float height) : base(radius, height, 2) { }
    }

    public class CompoundShape : CollisionShape
    {
        readonly List<CollisionShape> _children = new List<CollisionShape>();
        readonly List<Matrix> _childTransforms = new List<Matrix>();

        public CompoundShape(bool enableDynamicAabbTree = true)
        {
        }

        public int NumChildShapes => _children.Count;

        public void AddChildShape(Matrix localTransform, CollisionShape shape)
        {
            _children.Add(shape);
            _childTransforms.Add(localTransform);
        }

        // Removes every child that is this shape.
        public void RemoveChildShape(CollisionShape shape)
        {
            for (int i = _children.Count - 1; i >= 0; i--)
            {
                if (_children[i] == shape)
                {
                    RemoveChildShapeByIndex(i);
                }
            }
        }

        public void RemoveChildShapeByIndex(int childShapeIndex)
        {
            _children.RemoveAt(childShapeIndex);
            _childTransforms.RemoveAt(childShapeIndex);
        }

        public CollisionShape GetChildShape(int index) => _children[index];

        public Matrix GetChildTransform(int index) => _childTransforms[index];

        internal override void LocalBounds(out Vector3 min, out Vector3 max)
        {
            if (_children.Count == 0)
            {
                min = max = Vector3.Zero;
                return;
            }
            min = new Vector3(float.MaxValue);
            max = new Vector3(float.MinValue);
            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].GetAabb(_childTransforms[i], out Vector3 cmin, out Vector3 cmax);
                min = Geometry.Min(min, cmin);
                max = Geometry.Max(max, cmax);
            }
        }
    }
}
