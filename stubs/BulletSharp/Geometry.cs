// Stand-in for BulletSharp's collision detection: analytic ray entry against the primitives, in their own
// frame, and overlap tests between placed shapes (exact against spheres, separating axes between the boxes
// of the other primitives), used by the world's ray tests, overlaps and resting contacts.
using System.Collections.Generic;
using BulletSharp.Math;

namespace BulletSharp
{
    // A primitive placed in the world: its shape, its world matrix and the index of the compound child it
    // belongs to (-1 for a body that is not a compound).
    internal struct PlacedShape
    {
        public ConvexShape Shape;
        public Matrix World;
        public int ChildIndex;
    }

    internal struct Contact
    {
        public Vector3 PointOnA;
        public Vector3 PointOnB;
        // From B towards A.
        public Vector3 NormalOnB;
        public float Distance;
    }

    internal static class Geometry
    {
        const float Epsilon = 1E-9f;

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(System.Math.Min(a.X, b.X), System.Math.Min(a.Y, b.Y), System.Math.Min(a.Z, b.Z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(System.Math.Max(a.X, b.X), System.Math.Max(a.Y, b.Y), System.Math.Max(a.Z, b.Z));

        public static void TransformBounds(Vector3 min, Vector3 max, Matrix t, out Vector3 aabbMin, out Vector3 aabbMax)
        {
            Vector3 c = Vector3.TransformCoordinate((min + max) * 0.5f, t);
            Vector3 h = (max - min) * 0.5f;
            var e = new Vector3(
                System.Math.Abs(h.X * t.M11) + System.Math.Abs(h.Y * t.M21) + System.Math.Abs(h.Z * t.M31),
                System.Math.Abs(h.X * t.M12) + System.Math.Abs(h.Y * t.M22) + System.Math.Abs(h.Z * t.M32),
                System.Math.Abs(h.X * t.M13) + System.Math.Abs(h.Y * t.M23) + System.Math.Abs(h.Z * t.M33));
            aabbMin = c - e;
            aabbMax = c + e;
        }

        public static bool BoundsOverlap(Vector3 minA, Vector3 maxA, Vector3 minB, Vector3 maxB) =>
            minA.X <= maxB.X && maxA.X >= minB.X && minA.Y <= maxB.Y && maxA.Y >= minB.Y && minA.Z <= maxB.Z && maxA.Z >= minB.Z;

        // Whether the segment from-to passes through the box min-max.
        public static bool SegmentHitsBounds(Vector3 from, Vector3 to, Vector3 min, Vector3 max)
        {
            float t0 = 0f, t1 = 1f;
            Vector3 d = to - from;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(d[i]) < Epsilon)
                {
                    if (from[i] < min[i] || from[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float a = (min[i] - from[i]) / d[i], b = (max[i] - from[i]) / d[i];
                if (a > b)
                {
                    (a, b) = (b, a);
                }
                t0 = System.Math.Max(t0, a);
                t1 = System.Math.Min(t1, b);
                if (t0 > t1)
                {
                    return false;
                }
            }
            return true;
        }

        // The primitives of a shape placed at a world matrix, compound children included.
        public static void Collect(CollisionShape shape, Matrix world, int childIndex, List<PlacedShape> result)
        {
            if (shape is CompoundShape compound)
            {
                for (int i = 0; i < compound.NumChildShapes; i++)
                {
                    Collect(compound.GetChildShape(i), compound.GetChildTransform(i) * world, childIndex < 0 ? i : childIndex, result);
                }
            }
            else if (shape is ConvexShape convex)
            {
                result.Add(new PlacedShape { Shape = convex, World = world, ChildIndex = childIndex });
            }
        }

        // The ray entry into a placed primitive, as a fraction of from-to with the world normal.
        public static bool RayTest(PlacedShape placed, Vector3 from, Vector3 to, out float fraction, out Vector3 normal)
        {
            Matrix inverse = Matrix.Invert(placed.World);
            Vector3 localFrom = Vector3.TransformCoordinate(from, inverse);
            Vector3 localTo = Vector3.TransformCoordinate(to, inverse);
            if (!placed.Shape.RayTest(localFrom, localTo, out fraction, out Vector3 localNormal))
            {
                normal = Vector3.Zero;
                return false;
            }
            // Normals go through the inverse transpose, so a scaled child still gives a true normal.
            normal = Vector3.Normalize(new Vector3(
                localNormal.X * inverse.M11 + localNormal.Y * inverse.M12 + localNormal.Z * inverse.M13,
                localNormal.X * inverse.M21 + localNormal.Y * inverse.M22 + localNormal.Z * inverse.M23,
                localNormal.X * inverse.M31 + localNormal.Y * inverse.M32 + localNormal.Z * inverse.M33));
            return true;
        }

        // Rays that start inside a solid do not hit it.
        public static bool RayBox(Vector3 from, Vector3 to, Vector3 half, out float fraction, out Vector3 normal)
        {
            fraction = 0f;
            normal = Vector3.Zero;
            Vector3 d = to - from;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int enterAxis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(d[i]) < Epsilon)
                {
                    if (from[i] < -half[i] || from[i] > half[i])
                    {
                        return false;
                    }
                    continue;
                }
                float a = (-half[i] - from[i]) / d[i], b = (half[i] - from[i]) / d[i];
                if (a > b)
                {
                    (a, b) = (b, a);
                }
                if (a > tEnter)
                {
                    tEnter = a;
                    enterAxis = i;
                }
                tExit = System.Math.Min(tExit, b);
            }
            if (enterAxis < 0 || tEnter > tExit || tEnter < 0f || tEnter > 1f)
            {
                return false;
            }
            fraction = tEnter;
            normal[enterAxis] = d[enterAxis] > 0f ? -1f : 1f;
            return true;
        }

        public static bool RaySphere(Vector3 from, Vector3 to, Vector3 centre, float radius, out float fraction, out Vector3 normal)
        {
            fraction = 0f;
            normal = Vector3.Zero;
            Vector3 d = to - from, f = from - centre;
            float a = Vector3.Dot(d, d), b = 2f * Vector3.Dot(f, d), c = Vector3.Dot(f, f) - radius * radius;
            if (c < 0f || a < Epsilon)
            {
                return false;
            }
            float disc = b * b - 4f * a * c;
            if (disc < 0f)
            {
                return false;
            }
            float t = (-b - (float)System.Math.Sqrt(disc)) / (2f * a);
            if (t < 0f || t > 1f)
            {
                return false;
            }
            fraction = t;
            normal = Vector3.Normalize(f + d * t);
            return true;
        }

        // The entry of the ray into the infinite cylinder of a radius around an axis, as an interval.
        static bool RadialInterval(Vector3 from, Vector3 d, int axis, float radius, out float t0, out float t1)
        {
            int u = (axis + 1) % 3, v = (axis + 2) % 3;
            float a = d[u] * d[u] + d[v] * d[v];
            float b = 2f * (from[u] * d[u] + from[v] * d[v]);
            float c = from[u] * from[u] + from[v] * from[v] - radius * radius;
            if (a < Epsilon)
            {
                t0 = float.NegativeInfinity;
                t1 = float.PositiveInfinity;
                return c <= 0f;
            }
            float disc = b * b - 4f * a * c;
            if (disc < 0f)
            {
                t0 = t1 = 0f;
                return false;
            }
            float s = (float)System.Math.Sqrt(disc);
            t0 = (-b - s) / (2f * a);
            t1 = (-b + s) / (2f * a);
            return true;
        }

        public static bool RayCylinder(Vector3 from, Vector3 to, int axis, float radius, float halfHeight, out float fraction, out Vector3 normal)
        {
            fraction = 0f;
            normal = Vector3.Zero;
            Vector3 d = to - from;
            if (!RadialInterval(from, d, axis, radius, out float r0, out float r1))
            {
                return false;
            }
            float a0, a1;
            if (System.Math.Abs(d[axis]) < Epsilon)
            {
                if (from[axis] < -halfHeight || from[axis] > halfHeight)
                {
                    return false;
                }
                a0 = float.NegativeInfinity;
                a1 = float.PositiveInfinity;
            }
            else
            {
                a0 = (-halfHeight - from[axis]) / d[axis];
                a1 = (halfHeight - from[axis]) / d[axis];
                if (a0 > a1)
                {
                    (a0, a1) = (a1, a0);
                }
            }
            float tEnter = System.Math.Max(r0, a0), tExit = System.Math.Min(r1, a1);
            if (tEnter > tExit || tEnter < 0f || tEnter > 1f)
            {
                return false;
            }
            fraction = tEnter;
            if (a0 >= r0)
            {
                normal[axis] = d[axis] > 0f ? -1f : 1f;
            }
            else
            {
                normal = from + d * tEnter;
                normal[axis] = 0f;
                normal = Vector3.Normalize(normal);
            }
            return true;
        }

        public static bool RayCapsule(Vector3 from, Vector3 to, int axis, float radius, float halfHeight, out float fraction, out Vector3 normal)
        {
            fraction = 0f;
            normal = Vector3.Zero;
            // A ray that starts inside the capsule does not hit it.
            float along = System.Math.Clamp(from[axis], -halfHeight, halfHeight);
            Vector3 nearest = Vector3.Zero;
            nearest[axis] = along;
            if ((from - nearest).LengthSquared < radius * radius)
            {
                return false;
            }
            Vector3 d = to - from;
            bool hit = false;
            float best = float.MaxValue;
            if (RadialInterval(from, d, axis, radius, out float r0, out _) && r0 >= 0f && r0 <= 1f)
            {
                float h = from[axis] + d[axis] * r0;
                if (h >= -halfHeight && h <= halfHeight)
                {
                    hit = true;
                    best = r0;
                    normal = from + d * r0;
                    normal[axis] = 0f;
                    normal = Vector3.Normalize(normal);
                }
            }
            for (int end = -1; end <= 1; end += 2)
            {
                Vector3 centre = Vector3.Zero;
                centre[axis] = end * halfHeight;
                if (RaySphere(from, to, centre, radius, out float t, out Vector3 n) && t < best)
                {
                    hit = true;
                    best = t;
                    normal = n;
                }
            }
            fraction = best;
            return hit;
        }

        public static void Bounds(PlacedShape placed, out Vector3 min, out Vector3 max)
        {
            placed.Shape.GetAabb(placed.World, out min, out max);
        }

        // Overlap of two placed primitives, with a contact: exact when one is a sphere, otherwise between
        // their boxes by separating axes.
        public static bool Overlap(PlacedShape a, PlacedShape b, out Contact contact)
        {
            if (a.Shape is SphereShape sa)
            {
                return SphereOverlap(sa, a.World, b, false, out contact);
            }
            if (b.Shape is SphereShape sb)
            {
                return SphereOverlap(sb, b.World, a, true, out contact);
            }
            return BoxOverlap(a, b, out contact);
        }

        static bool SphereOverlap(SphereShape sphere, Matrix sphereWorld, PlacedShape other, bool sphereIsB, out Contact contact)
        {
            contact = default;
            Matrix otherPose = other.World.RigidPart;
            Matrix inverse = Matrix.Invert(otherPose);
            Vector3 centre = sphereWorld.Origin;
            Vector3 local = Vector3.TransformCoordinate(centre, inverse);
            Vector3 closest = Vector3.TransformCoordinate(other.Shape.ClosestPoint(local), otherPose);
            Vector3 gap = centre - closest;
            float distance = gap.Length;
            float radius = sphere.Radius;
            if (distance > radius)
            {
                return false;
            }
            // Normal from the other shape towards the sphere's centre; a centre inside uses the way out.
            Vector3 n = distance > 1E-6f ? gap / distance : Vector3.Normalize(centre - otherPose.Origin);
            if (n.LengthSquared < 0.5f)
            {
                n = Vector3.UnitY;
            }
            Vector3 onSphere = centre - n * radius;
            float depth = distance - radius;
            contact = sphereIsB
                ? new Contact { PointOnA = closest, PointOnB = onSphere, NormalOnB = -n, Distance = depth }
                : new Contact { PointOnA = onSphere, PointOnB = closest, NormalOnB = n, Distance = depth };
            return true;
        }

        static bool BoxOverlap(PlacedShape a, PlacedShape b, out Contact contact)
        {
            contact = default;
            Matrix pa = a.World.RigidPart, pb = b.World.RigidPart;
            Vector3 ha = a.Shape.BoxHalfExtents, hb = b.Shape.BoxHalfExtents;
            Vector3[] axesA = { pa.AxisX, pa.AxisY, pa.AxisZ };
            Vector3[] axesB = { pb.AxisX, pb.AxisY, pb.AxisZ };
            Vector3 t = pa.Origin - pb.Origin;
            float minDepth = float.MaxValue;
            Vector3 minAxis = Vector3.UnitY;
            var candidates = new List<Vector3>(15);
            candidates.AddRange(axesA);
            candidates.AddRange(axesB);
            foreach (Vector3 x in axesA)
            {
                foreach (Vector3 y in axesB)
                {
                    Vector3 c = Vector3.Cross(x, y);
                    if (c.LengthSquared > 1E-6f)
                    {
                        candidates.Add(Vector3.Normalize(c));
                    }
                }
            }
            foreach (Vector3 axis in candidates)
            {
                float ra = 0f, rb = 0f;
                for (int i = 0; i < 3; i++)
                {
                    ra += ha[i] * System.Math.Abs(Vector3.Dot(axesA[i], axis));
                    rb += hb[i] * System.Math.Abs(Vector3.Dot(axesB[i], axis));
                }
                float dist = Vector3.Dot(t, axis);
                float depth = ra + rb - System.Math.Abs(dist);
                if (depth < 0f)
                {
                    return false;
                }
                if (depth < minDepth)
                {
                    minDepth = depth;
                    minAxis = dist < 0f ? -axis : axis;
                }
            }
            // The contact is put halfway through the overlap along the separating direction.
            GetAabbCentre(a, b, out Vector3 middle);
            contact = new Contact
            {
                NormalOnB = minAxis,
                Distance = -minDepth,
                PointOnB = middle - minAxis * (minDepth * 0.5f),
                PointOnA = middle + minAxis * (minDepth * 0.5f)
            };
            return true;
        }

        static void GetAabbCentre(PlacedShape a, PlacedShape b, out Vector3 middle)
        {
            Bounds(a, out Vector3 minA, out Vector3 maxA);
            Bounds(b, out Vector3 minB, out Vector3 maxB);
            middle = (Max(minA, minB) + Min(maxA, maxB)) * 0.5f;
        }
    }
}
