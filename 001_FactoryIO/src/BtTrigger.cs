using System;
using System.Collections.Generic;
using BulletSharp;
using UnityEngine;

/// <summary>
/// A volume that tells which bodies are in it: the BtShape on this object, following the object, touched by nothing
/// and seen by no ray. After each step it raises BtOnCollisionEnter for each body that came in, BtOnCollisionStay for
/// each body still in and BtOnCollisionExit for each body that left.
/// </summary>
public class BtTrigger : MonoBehaviour
{
    public event Action<BtRigidBody> BtOnCollisionEnter;
    public event Action<BtRigidBody> BtOnCollisionStay;
    public event Action<BtRigidBody> BtOnCollisionExit;

    private PairCachingGhostObject _ghost;
    private List<BtRigidBody> _inside = new List<BtRigidBody>();

    private void Start()
    {
        BtShape btShape = GetComponent<BtShape>();
        if (btShape.Shape == null)
        {
            btShape.Create(BtDiscreteDynamicsWorld.Instance);
            btShape.Shape.UserObject = btShape;
        }
        _ghost = new PairCachingGhostObject
        {
            CollisionShape = btShape.Shape,
            CollisionFlags = CollisionFlags.NoContactResponse,
            UserObject = this
        };
        Join();
    }

    private void OnEnable()
    {
        if (_ghost != null)
        {
            Join();
        }
    }

    private void OnDisable()
    {
        _inside.Clear();
        if (_ghost != null && BtDiscreteDynamicsWorld.Instance != null)
        {
            BtDiscreteDynamicsWorld.Instance.StepStarting -= Follow;
            BtDiscreteDynamicsWorld.Instance.StepFinished -= Report;
            BtDiscreteDynamicsWorld.Instance.World.RemoveCollisionObject(_ghost);
        }
    }

    private void Join()
    {
        var world = BtDiscreteDynamicsWorld.Instance;
        _ghost.WorldTransform = transform.ToBulletMatrixNoScale();
        // Every group but the rays' is in its mask, so no ray test sees it.
        var mask = BtCollisionFilterMasks.AllFilter ^ (BtCollisionFilterMasks)BtCollisionFilterGroups.RayCast;
        world.World.AddCollisionObject(_ghost, (short)BtCollisionFilterGroups.DefaultFilter, (short)mask);
        world.StepStarting += Follow;
        world.StepFinished += Report;
    }

    private void Follow(float timeStep)
    {
        _ghost.WorldTransform = transform.ToBulletMatrixNoScale();
    }

    private void Report()
    {
        var previous = _inside;
        _inside = new List<BtRigidBody>();
        foreach (CollisionObject collisionObject in _ghost.OverlappingPairs)
        {
            if (collisionObject.UserObject is BtRigidBody rb && rb.gameObject != gameObject && !_inside.Contains(rb))
            {
                _inside.Add(rb);
            }
        }

        foreach (var rb in previous)
        {
            if (!_inside.Contains(rb))
            {
                BtOnCollisionExit?.Invoke(rb);
            }
        }
        foreach (var rb in _inside.ToArray())
        {
            if (previous.Contains(rb))
            {
                BtOnCollisionStay?.Invoke(rb);
            }
            else
            {
                BtOnCollisionEnter?.Invoke(rb);
            }
        }
    }
}
