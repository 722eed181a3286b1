using UnityEngine;

/// <summary>
/// Base tab controller
/// </summary>
public abstract class MMTabNG : MonoBehaviour
{
    /// <summary>
    /// Called with the current mode so a tab can adjust its items; the base tab does nothing.
    /// </summary>
    public virtual void Initialize(bool runMode)
    {

    }
}
