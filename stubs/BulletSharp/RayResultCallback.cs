// Stand-in for BulletSharp's ray test callbacks: a world's ray test offers every hit that passes the
// callback's group and mask filter; the closest-hit callback keeps the nearest, the all-hits callback keeps
// them all. A hit on a compound body gives the index of the child hit as TriangleIndex.
using System;
using System.Collections.Generic;
using BulletSharp.Math;

namespace BulletSharp
{
    public struct LocalShapeInfo
    {
        public int ShapePart;
        public int TriangleIndex;
    }

    public struct LocalRayResult
    {
        public LocalRayResult(CollisionObject collisionObject, LocalShapeInfo localShapeInfo, Vector3 hitNormalLocal, float hitFraction)
        {
            CollisionObject = collisionObject;
            LocalShapeInfo = localShapeInfo;
            HitNormalLocal = hitNormalLocal;
            HitFraction = hitFraction;
        }

        public CollisionObject CollisionObject;
        public LocalShapeInfo LocalShapeInfo;
        public Vector3 HitNormalLocal;
        public float HitFraction;
    }

    public abstract class RayResultCallback : IDisposable
    {
        // The default filter: group DefaultFilter, mask AllFilter.
        public short CollisionFilterGroup { get; set; } = 1;
        public short CollisionFilterMask { get; set; } = -1;
        public float ClosestHitFraction { get; set; } = 1f;
        public CollisionObject CollisionObject { get; set; }
        public bool HasHit => CollisionObject != null;

        public virtual bool NeedsCollision(BroadphaseProxy proxy0) =>
            (proxy0.CollisionFilterGroup & CollisionFilterMask) != 0 && (CollisionFilterGroup & proxy0.CollisionFilterMask) != 0;

        // The normal is given in world axes when normalInWorldSpace is true (it always is here).
        public abstract float AddSingleResult(ref LocalRayResult rayResult, bool normalInWorldSpace);

        public void Dispose()
        {
        }
    }

    public class ClosestRayResultCallback : RayResultCallback
    {
        public ClosestRayResultCallback(ref Vector3 rayFromWorld, ref Vector3 rayToWorld)
        {
            RayFromWorld = rayFromWorld;
            RayToWorld = rayToWorld;
        }

        public Vector3 RayFromWorld { get; set; }
        public Vector3 RayToWorld { get; set; }
        public Vector3 HitNormalWorld { get; set; }
        public Vector3 HitPointWorld { get; set; }
        public int TriangleIndex { get; set; } = -1;

        public override float AddSingleResult(ref LocalRayResult rayResult, bool normalInWorldSpace)
        {
            ClosestHitFraction = rayResult.HitFraction;
            CollisionObject = rayResult.CollisionObject;
            HitNormalWorld = normalInWorldSpace ? rayResult.HitNormalLocal : Vector3.TransformNormal(rayResult.HitNormalLocal, CollisionObject.WorldTransform);
            HitPointWorld = RayFromWorld + (RayToWorld - RayFromWorld) * rayResult.HitFraction;
            TriangleIndex = rayResult.LocalShapeInfo.TriangleIndex;
            return rayResult.HitFraction;
        }

        // Nothing native to free; the results stay readable.
        public void Delete()
        {
        }
    }

    public class AllHitsRayResultCallback : RayResultCallback
    {
        public AllHitsRayResultCallback(Vector3 rayFromWorld, Vector3 rayToWorld)
        {
            RayFromWorld = rayFromWorld;
            RayToWorld = rayToWorld;
        }

        public Vector3 RayFromWorld { get; set; }
        public Vector3 RayToWorld { get; set; }
        public List<CollisionObject> CollisionObjects { get; } = new List<CollisionObject>();
        public List<float> HitFractions { get; } = new List<float>();
        public List<Vector3> HitNormalWorld { get; } = new List<Vector3>();
        public List<Vector3> HitPointWorld { get; } = new List<Vector3>();
        public List<int> TriangleIndices { get; } = new List<int>();

        public override float AddSingleResult(ref LocalRayResult rayResult, bool normalInWorldSpace)
        {
            CollisionObject = rayResult.CollisionObject;
            CollisionObjects.Add(rayResult.CollisionObject);
            HitFractions.Add(rayResult.HitFraction);
            HitNormalWorld.Add(normalInWorldSpace ? rayResult.HitNormalLocal : Vector3.TransformNormal(rayResult.HitNormalLocal, rayResult.CollisionObject.WorldTransform));
            HitPointWorld.Add(RayFromWorld + (RayToWorld - RayFromWorld) * rayResult.HitFraction);
            TriangleIndices.Add(rayResult.LocalShapeInfo.TriangleIndex);
            return ClosestHitFraction;
        }
    }
}
