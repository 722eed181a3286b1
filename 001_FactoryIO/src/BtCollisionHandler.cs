using System.Collections.Generic;
using BulletSharp;

/// <summary>
/// After each step, hands every touching pair of bodies to the registered collision handler of each body in it
/// (<see cref="BtRigidBody.AddCollisionCallbackEventHandler"/>), then tells every registered handler the visit is over.
/// </summary>
public class BtCollisionHandler
{
    private readonly List<BtRigidBody.ICollisionCallbackEventHandler> _handlers = new List<BtRigidBody.ICollisionCallbackEventHandler>();

    public void Register(BtRigidBody.ICollisionCallbackEventHandler handler)
    {
        if (!_handlers.Contains(handler))
        {
            _handlers.Add(handler);
        }
    }

    public void Deregister(BtRigidBody.ICollisionCallbackEventHandler handler)
    {
        _handlers.Remove(handler);
    }

    internal void Visit(Dispatcher dispatcher)
    {
        if (_handlers.Count == 0)
        {
            return;
        }

        for (int i = 0; i < dispatcher.NumManifolds; i++)
        {
            PersistentManifold manifold = dispatcher.GetManifoldByIndexInternal(i);
            var rb0 = manifold.Body0.UserObject as BtRigidBody;
            var rb1 = manifold.Body1.UserObject as BtRigidBody;
            if (rb0 == null || rb1 == null)
            {
                continue;
            }
            Offer(ref manifold, rb0, rb1);
            Offer(ref manifold, rb1, rb0);
        }

        foreach (var handler in _handlers.ToArray())
        {
            handler.OnFinishedVisitingManifolds();
        }
    }

    private void Offer(ref PersistentManifold manifold, BtRigidBody thisRb, BtRigidBody otherRb)
    {
        var handler = thisRb.collisionCallbackEventHandler;
        if (handler != null && _handlers.Contains(handler))
        {
            handler.OnVisitPersistentManifold(ref manifold, thisRb, otherRb);
        }
    }
}
