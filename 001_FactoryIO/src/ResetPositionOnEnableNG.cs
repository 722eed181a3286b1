using UnityEngine;

/// <summary>
/// Reset the position of an object to its initial one when it is enabled.
/// </summary>
public class ResetPositionOnEnableNG : MonoBehaviour
{
    // Fields
    Vector3 _cachedPostion;
    bool _hasCachedPosition;

    private void Start()
    {
        // Captured in Start unless the first OnEnable has already captured it.
        if (!_hasCachedPosition)
        {
            _cachedPostion = transform.localPosition;
            _hasCachedPosition = true;
        }
    }

    private void OnEnable()
    {
        if (!_hasCachedPosition)
        {
            _cachedPostion = transform.localPosition;
            _hasCachedPosition = true;
            return;
        }
        transform.localPosition = _cachedPostion;
    }
}
