using BulletSharp;
using UnityEngine;

/// <summary>
/// A box collision shape: half its size along each local axis, times the object's world scale.
/// </summary>
public class BtBoxShape : BtShape
{
    public Vector3 extents = new Vector3(0.5f, 0.5f, 0.5f);

    public override void Create(BtDiscreteDynamicsWorld world)
    {
        if (shape != null)
        {
            world.BtShapes.Remove(shape._native);
        }
        shape = new BoxShape(extents.ToBulletVector3()) { LocalScaling = transform.lossyScale.ToBulletVector3() };
        world.BtShapes[shape._native] = this;
    }

    public override string GetKey()
    {
        return $"Box {extents} {transform.lossyScale}";
    }
}
