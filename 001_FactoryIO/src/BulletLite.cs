/*
 * Casts rays into the shared Bullet dynamics world and copies each result into a managed struct
 * before the native callback is freed. Each cast runs from the ray's origin to the point at the
 * given distance, with the filter mask and group passed as shorts. The closest-hit result resolves
 * both the body and the BtShape; the lazy result keeps only the point and the hit object; the
 * all-hits result fills arrays with one entry per hit object. GetBtShape maps a native collision
 * shape back to its component through the world's BtShapes table.
 */
using System;
using BulletSharp;
using BulletSharp.Math;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

public class BulletLite
{
    /// <summary>
    /// Closest-hit result copied out of Bullet; the body and shape stay null when nothing was hit.
    /// </summary>
    public struct BtClosestRayCallback
    {
        public Vector3        hitPoint;
        public Vector3        hitNormal;
        public float          distance;
        public float          sqrDistance;
        public BtRigidBody    btRigidBody;
        public BtShape        btShape;

        public BtClosestRayCallback(ClosestRayResultCallback rayCallback)
        {
            hitPoint = rayCallback.HitPointWorld.ToUnityVector3();
            hitNormal = rayCallback.HitNormalWorld.ToUnityVector3();
            
            // Distances are measured from the ray start: from (0,1,0) with a hit at (0,1,3),
            // sqrDistance is 9 and distance is 3.
            sqrDistance = (rayCallback.RayFromWorld - rayCallback.HitPointWorld).LengthSquared;
            distance = Mathf.Sqrt(sqrDistance);

            btRigidBody = null;
            btShape = null;
            if (rayCallback.HasHit)
            {
                var cObj = rayCallback.CollisionObject;
                btRigidBody = cObj.UserObject as BtRigidBody;
                // For a body with a compound shape, TriangleIndex is used as the child index, so
                // the hit resolves to the single child shape rather than the whole compound.
                CollisionShape cs = btRigidBody.CompoundShape == null ? cObj.CollisionShape : btRigidBody.CompoundShape.GetChildShape(rayCallback.TriangleIndex);
                btShape = GetBtShape(cs);
            }
        }
    }
    
    public static bool RayCast(Ray ray, out BtClosestRayCallback btRayResult, float distance = 100f,
        BtCollisionFilterMasks filterMask = BtCollisionFilterMasks.AllFilter, BtCollisionFilterGroups filterGroup = BtCollisionFilterGroups.RayCast)
    {
        BulletSharp.Math.Vector3 from  = ray.origin.ToBulletVector3();
        // Unity normalises the ray direction, so the end point lies exactly distance units away;
        // from (0,1,0) along +Z with 100 it is (0,1,100).
        BulletSharp.Math.Vector3 to    = ray.GetPoint(distance).ToBulletVector3();
        var     rayResult = new ClosestRayResultCallback(ref from, ref to); 
        rayResult.CollisionFilterMask  = (short)filterMask;
        rayResult.CollisionFilterGroup = (short)filterGroup;
        BtDiscreteDynamicsWorld.Instance.World.RayTestRef(ref from, ref to, ref rayResult);
        bool hasHit = rayResult.HasHit;
        // The struct is built and HasHit is read before Delete, because the native callback is
        // unusable afterwards.
        btRayResult = new BtClosestRayCallback(rayResult);
        rayResult.Delete();
        return hasHit;
    }

    public static bool RayCast(Ray ray, float distance = 100f,
        BtCollisionFilterMasks filterMask = BtCollisionFilterMasks.AllFilter, BtCollisionFilterGroups filterGroup = BtCollisionFilterGroups.RayCast)
    {
        // Goes through the lazy cast so a plain yes-or-no query skips the shape lookup.
        return RayCastLazy(ray, out _, distance, filterMask, filterGroup);
    }

    /// <summary>
    /// A hit that keeps only its point and the object hit; the body is looked up when asked for.
    /// </summary>
    public struct BtClosestRayCallbackLazy
    {
        public Vector3        hitPoint;
        private CollisionObject _collisionObject;

        /// <summary>
        /// The body is read from the stored hit object on each access and is null when the ray hit
        /// nothing.
        /// </summary>
        public BtRigidBody BtRigidBody => _collisionObject?.UserObject as BtRigidBody;

        public BtClosestRayCallbackLazy(ClosestRayResultCallback rayCallback)
        {
            hitPoint = rayCallback.HitPointWorld.ToUnityVector3();
            _collisionObject = rayCallback.HasHit ? rayCallback.CollisionObject : null;
        }
    }

    public static bool RayCastLazy(Ray ray, out BtClosestRayCallbackLazy btRayResult, float distance = 100f,
        BtCollisionFilterMasks filterMask = BtCollisionFilterMasks.AllFilter, BtCollisionFilterGroups filterGroup = BtCollisionFilterGroups.RayCast)
    {
        BulletSharp.Math.Vector3 from  = ray.origin.ToBulletVector3();
        BulletSharp.Math.Vector3 to    = ray.GetPoint(distance).ToBulletVector3();
        var     rayResult = new ClosestRayResultCallback(ref from, ref to);
        rayResult.CollisionFilterMask  = (short)filterMask;
        rayResult.CollisionFilterGroup = (short)filterGroup;
        BtDiscreteDynamicsWorld.Instance.World.RayTestRef(ref from, ref to, ref rayResult);
        bool hasHit = rayResult.HasHit;
        btRayResult = new BtClosestRayCallbackLazy(rayResult);
        rayResult.Delete();
        return hasHit;
    }

    /// <summary>
    /// One slot per object in CollisionObjects, in the order Bullet reports them; btShapes is
    /// allocated but every entry stays null.
    /// </summary>
    public struct BtAllHitsRayCallback
    {
        public Vector3[]      hitPoints;
        public Vector3[]      hitNormals;
        public float[]           distances;
        public float[]           sqrDistances;
        public BtRigidBody[]  btRigidBodies;
        public BtShape[]      btShapes;

        public BtAllHitsRayCallback(AllHitsRayResultCallback rayCallback)
        {
            hitPoints    = new Vector3   [rayCallback.CollisionObjects.Count];
            hitNormals   = new Vector3   [rayCallback.CollisionObjects.Count];
            distances    = new float     [rayCallback.CollisionObjects.Count];
            sqrDistances = new float     [rayCallback.CollisionObjects.Count];
            btRigidBodies = new BtRigidBody[rayCallback.CollisionObjects.Count];
            btShapes      = new BtShape[rayCallback.CollisionObjects.Count];

            for(int i = 0; i < hitPoints.Length; ++i)
            {
                hitPoints[i] = rayCallback.HitPointWorld[i].ToUnityVector3();
                hitNormals[i] = rayCallback.HitNormalWorld[i].ToUnityVector3();
            
                sqrDistances[i] = (rayCallback.RayFromWorld - rayCallback.HitPointWorld[i]).LengthSquared;
                distances[i] = Mathf.Sqrt(sqrDistances[i]);

                btRigidBodies[i] = null;
                btShapes[i] = null;
                // A null entry keeps its body null while its point, normal and distances are still
                // filled.
                if (rayCallback.CollisionObjects[i] != null)
                {
                    var cObj = rayCallback.CollisionObjects[i];
                    btRigidBodies[i] = cObj.UserObject as BtRigidBody;
                }
            }
        }
    }
    
    public static bool RayCastAll(Ray ray, out BtAllHitsRayCallback btRayResult, float distance = 100f, 
        BtCollisionFilterMasks filterMask = BtCollisionFilterMasks.AllFilter, BtCollisionFilterGroups filterGroup = BtCollisionFilterGroups.RayCast)
    {
        BulletSharp.Math.Vector3 from  = ray.origin.ToBulletVector3();
        BulletSharp.Math.Vector3 to    = ray.GetPoint(distance).ToBulletVector3();
        var     rayResult = new AllHitsRayResultCallback(from, to){ CollisionFilterMask  = (short)filterMask, CollisionFilterGroup = (short)filterGroup }; 
        BtDiscreteDynamicsWorld.Instance.World.RayTestRef(ref from, ref to, rayResult);
        bool hasHit = rayResult.HasHit;
        btRayResult = new BtAllHitsRayCallback(rayResult);
        // This callback is freed with Dispose, where the closest-hit casts use Delete.
        rayResult.Dispose();
        return hasHit;
    }

    public static BtShape GetBtShape(CollisionShape cs)
    {
        // Keyed by the shape's native handle; an unregistered shape leaves the out value null,
        // which is returned.
        BtDiscreteDynamicsWorld.Instance.BtShapes.TryGetValue(cs._native, out BtShape shape);
        return shape;
    }
}
