/*
 * Curved roller conveyor that takes all its behaviour from CurvedConveyor and adds its own
 * instance-number sequence.
 */
using UnityEngine;

public class CurvedRollerConveyor : CurvedConveyor
{
    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;
}
