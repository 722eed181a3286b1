using UnityEngine;

public class Transportables : ComponentIO
{
    public bool isPallet;

    private RBState _idleState;
    private MaterializedItem _materializedItem;

    protected BtRigidBody _rigidbody;

    /// <summary>
    /// Null: transported parts take no numbering sequence.
    /// </summary>
    protected override NumberSequence InstanceNumbers => null;

    protected override void Awake()
    {
        base.Awake();

        _materializedItem = GetComponent<MaterializedItem>();

        _rigidbody = GetComponentInChildren<BtRigidBody>();
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    protected override void OnChangeToRun()
    {
        // The physics pose of the first child is stored at the start of each run.
        _idleState = new RBState(transform.GetChild(0));
    }

    protected override void ResetState()
    {
        if (_materializedItem != null)
        {
            _materializedItem.Reset();

            // If the item was materialized via an emitter or a producer,
            // don't reset its state since it doesn't exist at the edit scene.
            if (_materializedItem.WasEmitted || _materializedItem.WasProduced)
            {
                return;
            }
        }

        gameObject.SetActive(true);

        // _idleState is only set in OnChangeToRun, and Activate wakes the body in case Bullet had
        // put it to sleep.
        _idleState.Apply(_rigidbody, transform.GetChild(0));
        _rigidbody.RigidBody.Activate();
    }
} 
