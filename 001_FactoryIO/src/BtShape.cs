/*
 * Base component that builds its Bullet collision shape in Create, exposes it through Shape and
 * names it with GetKey.
 */
using BulletSharp;
using UnityEngine;

public abstract class BtShape : MonoBehaviour
{
    public  ShapeMaterial       material;
    public  ShapeColor          color;
    public  bool                unique;
    public CollisionShape       Shape   => shape;
    protected CollisionShape    shape;
    public abstract void        Create(BtDiscreteDynamicsWorld world);
    public abstract string      GetKey();
}
