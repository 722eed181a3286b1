/*
 * Swaps an NGUI button's normal color, and optionally its normal sprite, whenever the toggle
 * changes, restoring the values captured in Awake when it turns off.
 */
using UnityEngine;

public class ToggledButton : MonoBehaviour
{
	public UIButton button;
	public Color toggledColor;
	public string spriteName;

	private Color _cachedDefaultColor;
	private string _cachedDefaultSprite;

	private void Awake()
	{
		EventDelegate.Add(GetComponent<UIToggle>().onChange, Toggle);
		if (button == null)
		{
			button = GetComponent<UIButton>();
		}

		_cachedDefaultColor = button.defaultColor;
		_cachedDefaultSprite = button.normalSprite;
	}

	private void Toggle()
	{
		if (!enabled || button.state == UIButtonColor.State.Disabled) return;

		// Passing through Disabled and back to Normal makes the button re-apply its Normal look
		// with the new values.
		button.state = UIButtonColor.State.Disabled;
		button.defaultColor = UIToggle.current.value ? toggledColor : _cachedDefaultColor;

		if (!string.IsNullOrEmpty(spriteName))
			button.normalSprite = UIToggle.current.value ? spriteName : _cachedDefaultSprite;

		button.state = UIButtonColor.State.Normal;
	}
}
