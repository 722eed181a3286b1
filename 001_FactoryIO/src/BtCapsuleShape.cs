using BulletSharp;
using UnityEngine;

/// <summary>
/// A capsule collision shape standing along the object's local Y axis; height is the length of its straight part,
/// between the centres of its rounded ends. Sizes are times the object's world scale.
/// </summary>
public class BtCapsuleShape : BtShape
{
    public float radius = 0.5f;
    public float height = 1.0f;

    public override void Create(BtDiscreteDynamicsWorld world)
    {
        if (shape != null)
        {
            world.BtShapes.Remove(shape._native);
        }
        shape = new CapsuleShape(radius, height) { LocalScaling = transform.lossyScale.ToBulletVector3() };
        world.BtShapes[shape._native] = this;
    }

    public override string GetKey()
    {
        return $"Capsule {radius} {height} {transform.lossyScale}";
    }
}
