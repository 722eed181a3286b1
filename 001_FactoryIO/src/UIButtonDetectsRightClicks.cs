using UnityEngine;

// Button that also reacts to right clicks
[AddComponentMenu("NGUI/Interaction/Button (detects right click)")]
public class UIButtonDetectsRightClicks : UIButton
{
 	/// <summary>
 	/// Lets NGUI send right mouse touches to this button as well.
 	/// </summary>
 	protected override bool DetectRightMouseTouch { get { return true; } }
}
