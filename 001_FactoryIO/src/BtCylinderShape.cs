using BulletSharp;
using UnityEngine;

/// <summary>
/// A cylinder collision shape standing along the object's local Y axis, times the object's world scale.
/// </summary>
public class BtCylinderShape : BtShape
{
    public float radius = 0.5f;
    public float height = 1.0f;

    public override void Create(BtDiscreteDynamicsWorld world)
    {
        if (shape != null)
        {
            world.BtShapes.Remove(shape._native);
        }
        shape = new CylinderShape(radius, height * 0.5f, radius) { LocalScaling = transform.lossyScale.ToBulletVector3() };
        world.BtShapes[shape._native] = this;
    }

    public override string GetKey()
    {
        return $"Cylinder {radius} {height} {transform.lossyScale}";
    }
}
