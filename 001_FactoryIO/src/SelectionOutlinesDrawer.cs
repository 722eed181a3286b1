using UnityEngine;

/// <summary>
/// Camera effect that draws an outline around the selected parts while it is enabled; Video turns it on and off.
/// The outline is rendering only, so nothing else depends on it.
/// </summary>
public class SelectionOutlinesDrawer : MonoBehaviour
{
}
