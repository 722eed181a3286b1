using UnityEngine;

/// <summary>
/// Reset the position of an object to its initial one when it is enabled.
/// </summary>
public class ResetPositionOnEnableNG : MonoBehaviour
{
    // Fields
    Vector3 _cachedPostion;

    private void Start()
    {
        // Captured in Start, so an OnEnable that runs before Start writes the default zero
        // position.
        _cachedPostion = transform.localPosition;
    }

    private void OnEnable()
    {
        transform.localPosition = _cachedPostion;
    }
}
