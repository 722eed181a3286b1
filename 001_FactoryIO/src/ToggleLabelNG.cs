/*
 * Recolors a label when its toggle changes: toggledColor while on, the label's starting color
 * while off; a disabled component leaves the color unchanged.
 */
using UnityEngine;

public class ToggleLabelNG : MonoBehaviour
{
	public Color toggledColor;
	public UILabel label;

	private Color _cachedDefaultColor;

	private void Awake()
	{
		EventDelegate.Add(GetComponent<UIToggle>().onChange, Toggle);
		if (label == null)
		{
			label = GetComponent<UILabel>();
		}

		_cachedDefaultColor = label.color;
	}

	private void Toggle()
	{
		if (!enabled) return;

		label.color = UIToggle.current.value ? toggledColor : _cachedDefaultColor;
	}
}
