/*
 * Base for commands that move the selection by whole voxels. It caches the cursor manager and the
 * camera tagged MainCamera. Its helpers move the selected objects and the SelectionList center
 * together. CanTranslateList shrinks a requested move so no checked voxel leaves the world or
 * lands on an occupied voxel. IsDoneVerification returns false here and is overridden by
 * subclasses to end a drag.
 */
using FactoryIO.Scripting;
using UnityEngine;

/// <summary>
/// Each method of the EditContext aggregates an inner command to perform actions.
/// </summary>
public abstract class TranslateCommand : Command
{    
    protected CursorManager _cursorManager;
    protected Camera _raycastCamera;

    public TranslateCommand(EditContext receiver) : base(receiver)
    {
        _cursorManager = receiver.CursorManager;
        _raycastCamera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
    }

    /// <summary>
    /// Checks whether the Command is finished or not.
    /// </summary>
    /// <returns></returns>
    protected virtual bool IsDoneVerification()
    {
        return false;
    }

    protected void TranslateSelection(Vector3Int amount)
    {
        for (int i = 0; i < _receiver.SelectionList.Count; i++)
        {
            _receiver.SelectionList[i].Translate(amount);
        }
        // The list itself is translated after its objects so its center stays in step, then
        // CheckUnregistered runs once.
        _receiver.SelectionList.Translate(amount);
        _receiver.CheckUnregistered();
    }

    protected void MoveSelection(Vector3Int position)
    {
        TranslateSelection(position - _receiver.SelectionList.Center);
    }

    protected void MoveSelectionAndTransformTool(Vector3Int position)
    {
        // Voxel offsets become world units at 0.125 each; e.g. an amount of (8, 0, 0) moves the
        // transform tool 1 unit along x.
        Vector3Int amount = position - _receiver.SelectionList.Center;

        TranslateSelection(amount);
        _receiver.TransformTool.position += (Vector3) amount * 0.125f;
    }

    protected void CanTranslateList(ref Vector3Int amount)
    {
        // Only objects with RegistrationAllowed are checked, and each check may shrink amt, with
        // the result carried to the next object. An axis cut to zero is set back to one voxel in
        // the requested direction and marks a second pass. E.g. a requested (4, 0, 0) blocked on x
        // becomes (1, 0, 0).
        Vector3Int amt = amount;
        bool prevIsXYZ = false;
        for (int i = 0; i < _receiver.SelectionList.Count; i++)
        {
            VoxelObject voxelObject = _receiver.SelectionList[i];
            if (voxelObject.RegistrationAllowed)
            {
                VoxelCheckRestriction(voxelObject, ref amt, false);
                if (amt.x != amount.x && amt.x == 0)
                {
                    amt.x = amount.x > 0 ? 1 : -1;
                    prevIsXYZ = true;
                }

                if (amt.y != amount.y && amt.y == 0)
                {
                    amt.y = amount.y > 0 ? 1 : -1;
                    prevIsXYZ = true;
                }

                if (amt.z != amount.z && amt.z == 0)
                {
                    amt.z = amount.z > 0 ? 1 : -1;
                    prevIsXYZ = true;
                }

                amount = amt;
            }
        }

        // The second pass re-checks every allowed object with restrictive set, which sends each
        // in-world voxel through the occupancy tests, and writes straight into amount.
        if (prevIsXYZ)
        {
            for (int i = 0; i < _receiver.SelectionList.Count; i++)
            {
                VoxelObject voxelObject = _receiver.SelectionList[i];
                if (voxelObject.RegistrationAllowed)
                {
                    VoxelCheckRestriction(voxelObject, ref amount, true);
                }
            }
        }
    }

    /// <summary>
    /// Builds three candidate results: amtXYZ for single-axis blocks, amtSim for two-axis diagonal
    /// blocks and amtCol for a blocked full move. At the end it applies the first one that was
    /// triggered, in that order.
    /// </summary>
    private void VoxelCheckRestriction(VoxelObject voxelObject, ref Vector3Int amount, bool restrictive)
    {
        var world = _receiver.World;

        bool prevIsXYZ = false;
        bool prevIsSim = false;
        bool prevIsCol = false;
        Vector3Int amtXYZ = amount;
        Vector3Int amtSim = amount;
        Vector3Int amtCol = amount;
        Vector3Int directionXYZ;
        Vector3Int directionSim;
        Vector3Int directionCol;

        for (int j = 0; j < voxelObject.Voxels.Length; j++)
        {
            Vector3Int voxel = voxelObject.Voxels[j];
            // Each voxel is tested at voxel + amount, where amount may already have been cut by
            // earlier voxels of the same object leaving the world.
            Vector3Int newVoxel = voxel + amount;
            Vector3Int isOut = world.DistanceTo(newVoxel);
            if (!world.Encompasses(newVoxel))
            {
                // Every axis on which DistanceTo reports a nonzero distance is zeroed; e.g. an
                // isOut of (1, 0, 0) turns an amount of (2, 0, 1) into (0, 0, 1).
                if (isOut.x != 0)
                {
                    amount.x = 0;
                }
                if (isOut.y != 0)
                {
                    amount.y = 0;
                }
                if (isOut.z != 0)
                {
                    amount.z = 0;
                }

                // A candidate already set by a collision takes the cut only on its nonzero axes
                // and keeps its own zeros; an untouched candidate just copies amount.
                if (prevIsXYZ)
                {
                    if (amtXYZ.x != 0)
                    {
                        amtXYZ.x = amount.x;
                    }
                    if (amtXYZ.y != 0)
                    {
                        amtXYZ.y = amount.y;
                    }
                    if (amtXYZ.z != 0)
                    {
                        amtXYZ.z = amount.z;
                    }
                }
                else
                {
                    amtXYZ = amount;
                }

                if (prevIsSim)
                {
                    if (amtSim.x != 0)
                    {
                        amtSim.x = amount.x;
                    }
                    if (amtSim.y != 0)
                    {
                        amtSim.y = amount.y;
                    }
                    if (amtSim.z != 0)
                    {
                        amtSim.z = amount.z;
                    }
                }
                else
                {
                    amtSim = amount;
                }

                if (prevIsCol)
                {
                    if (amtCol.x != 0)
                    {
                        amtCol.x = amount.x;
                    }
                    if (amtCol.y != 0)
                    {
                        amtCol.y = amount.y;
                    }
                    if (amtCol.z != 0)
                    {
                        amtCol.z = amount.z;
                    }
                }
                else
                {
                    amtCol = amount;
                }
            }
            else if (world.IsOccupied(newVoxel) || restrictive)
            {
                // The move is split into one step per axis; directionSim holds the y step and
                // directionCol the z step.
                directionXYZ = new Vector3Int(amount.x, 0, 0);
                directionSim = new Vector3Int(0, amount.y, 0);
                directionCol = new Vector3Int(0, 0, amount.z);

                bool directionXisOcc = world.IsOccupied(voxel + directionXYZ);
                bool directionYisOcc = world.IsOccupied(voxel + directionSim);
                bool directionZisOcc = world.IsOccupied(voxel + directionCol);

                // A single-axis step into an occupied voxel zeroes that axis in amtXYZ; e.g.
                // amount (1, 1, 1) with only the x neighbour occupied gives (0, 1, 1).
                if (directionXisOcc || directionYisOcc || directionZisOcc)
                {
                    prevIsXYZ = true;
                    if (directionXisOcc)
                        amtXYZ.x = 0;
                    if (directionYisOcc)
                        amtXYZ.y = 0;
                    if (directionZisOcc)
                        amtXYZ.z = 0;
                }
                else if (!prevIsXYZ)
                {
                    directionXisOcc = world.IsOccupied(voxel + directionXYZ + directionSim);
                    directionYisOcc = world.IsOccupied(voxel + directionSim + directionCol);
                    directionZisOcc = world.IsOccupied(voxel + directionCol + directionXYZ);

                    if (directionXisOcc || directionYisOcc || directionZisOcc)
                    {
                        prevIsSim = true;
                        if (directionXisOcc)
                            amtSim.x = amtSim.y = 0;
                        if (directionYisOcc)
                            amtSim.y = amtSim.z = 0;
                        if (directionZisOcc)
                            amtSim.z = amtSim.x = 0;
                    }
                    else if (!prevIsSim)
                    {
                        if (world.IsOccupied(voxel + amount))
                        {
                            prevIsCol = true;
                            amtCol = Vector3Int.zero;
                        }
                    }
                }
            }
        }

        if (prevIsXYZ)
        {
            amount = amtXYZ;
        }
        else if (prevIsSim)
        {
            amount = amtSim;
        }
        else if (prevIsCol)
        {
            amount = amtCol;
        }
    }
}
