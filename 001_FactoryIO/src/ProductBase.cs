/*
 * Before the base reset, a product with no children takes its rigid body back as a child and
 * re-enables it.
 */
using BulletSharp;
using UnityEngine;

public class ProductBase : Transportables
{
    protected override void ResetState()
    {
        if (transform.childCount == 0 && _rigidbody != null)
        {
            _rigidbody.transform.parent = transform;
            _rigidbody.enabled = true;
        }

        base.ResetState();
    }
} 
