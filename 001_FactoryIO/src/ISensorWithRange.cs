using UnityEngine;

/// <summary>
/// A part whose detection range the user can drag in Edit mode (sensors and the RFID reader).
/// </summary>
public interface ISensorWithRange
{
    float Range { get; set; }
    Ray RangeRay { get; }
    bool IsRangeEditable { get; }
    bool HideDetectionLine { set; }
}
