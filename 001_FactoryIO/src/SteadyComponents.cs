/*
 * Component without behaviour of its own; it has no instance number sequence and returns null.
 */
using UnityEngine;
using Object = UnityEngine.Object;

#region Class Documentation
/// <summary>
/// Static components
/// </summary>
#endregion

public class SteadyComponents : ComponentIO 
{
    protected override NumberSequence InstanceNumbers { get { return null; } }
}
