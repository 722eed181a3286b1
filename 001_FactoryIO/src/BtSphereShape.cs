using BulletSharp;
using UnityEngine;

/// <summary>
/// A sphere collision shape of the given radius, times the object's world scale along X.
/// </summary>
public class BtSphereShape : BtShape
{
    public float radius = 0.5f;

    public override void Create(BtDiscreteDynamicsWorld world)
    {
        if (shape != null)
        {
            world.BtShapes.Remove(shape._native);
        }
        shape = new SphereShape(radius) { LocalScaling = transform.lossyScale.ToBulletVector3() };
        world.BtShapes[shape._native] = this;
    }

    /// <summary>
    /// Changes the radius, of the shape already built too (its scale is kept).
    /// </summary>
    public void SetRadius(BtDiscreteDynamicsWorld world, float newRadius)
    {
        radius = newRadius;
        (shape as SphereShape)?.SetUnscaledRadius(newRadius);
    }

    public override string GetKey()
    {
        return $"Sphere {radius} {transform.lossyScale}";
    }
}
