/*
 * Tracks the rigid bodies inside a trigger volume. Enter and stay events add a body once, but only
 * if it has a voxel object with a materialized item. Exit events remove it. Remover and
 * RemoverController read the list directly, and Reset clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using BulletSharp;
using Object = UnityEngine.Object;

public class EmitterRemoverContents : MonoBehaviour
{
    public bool DetectedAny => _detected.Count > 0;
    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<BtRigidBody> DetectedRigidBodies => _detected;

    private List<BtRigidBody> _detected = new List<BtRigidBody>();
    private BtTrigger _trigger;
    
    void Awake()
    {
        _trigger = GetComponent<BtTrigger>();
        _trigger.BtOnCollisionEnter += BtOnCollisionEnter;
        _trigger.BtOnCollisionStay += BtOnCollisionStay;
        _trigger.BtOnCollisionExit += BtOnCollisionExit;
    }

    void OnDestroy()
    {
        if (_trigger == null)
            return;

        _trigger.BtOnCollisionEnter -= BtOnCollisionEnter;
        _trigger.BtOnCollisionStay -= BtOnCollisionStay;
        _trigger.BtOnCollisionExit -= BtOnCollisionExit;
    }

    void BtOnCollisionEnter(BtRigidBody btRigidBody)
    {
        // Prevents duplicates. Because stay reuses this method, a body whose item materializes
        // after entry is still added on a later stay event.
        if (DetectedRigidBodies.Contains(btRigidBody))
            return;

        // The bool casts use Unity's existence test on the voxel object and its item.
        VoxelObject voxelObject = btRigidBody.ParentVoxelObject;
        
        // if this rigidbody has not voxel object
        if (!(bool)voxelObject || !(bool)voxelObject.MaterializedItem)
            return;

        DetectedRigidBodies.Add(btRigidBody);
    }

    void BtOnCollisionStay(BtRigidBody btRigidBody)
    {
        BtOnCollisionEnter(btRigidBody);
    }

    void BtOnCollisionExit(BtRigidBody btRigidBody)
    {
        // An exit for an untracked body does nothing.
        if (!DetectedRigidBodies.Contains(btRigidBody))
            return;

        DetectedRigidBodies.Remove(btRigidBody);
    }
    
    public void Reset()
    {
        _detected.Clear();
    }
}
