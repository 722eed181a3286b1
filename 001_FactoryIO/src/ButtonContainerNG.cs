/*
 * Sets this widget's left anchor so the row stays clear of the centered run button, shrinking the
 * offset on narrow screens. Reposition runs on enable and on every screen resize, then calls
 * onReposition.
 */
using UnityEngine;

public class ButtonContainerNG : UIWidget
{
	public delegate void OnReposition();

	public OnReposition onReposition;
	private int playButtonSize = 90;
	private int initialLeftAnchorAbsolute = -543;
	private float maxRelativeSize;
	private bool awoke;

	private void Awake()
	{
		if (!awoke)
		{
			playButtonSize = GameObject.Find("RunButton").GetComponent<UIWidget>().width;
			// Nine palette buttons plus 3 units. For a width of 60 this gives 543, the same as the
			// field's default.
			initialLeftAnchorAbsolute = GameObject.Find("PaletteButton").GetComponent<UIWidget>().width * 9 + 3;
			UICamera.onScreenResize += OnScreenResize;
			awoke = true;
		}
	}

	private void OnEnable()
	{
		Reposition();
	}

	private void OnDestroy()
	{
		UICamera.onScreenResize -= OnScreenResize;
	}

	private void OnScreenResize()
	{
		Reposition();
	}

	public void Reposition()
	{
		if (!Application.isPlaying)
		{
			return;
		}
		// Reposition is public and may be called before Awake has run, so the lookups are done
		// here on first use.
		if (!awoke)
		{
			Awake();
		}
		// With playButtonSize 90 and 543, the full offset fits once half the screen is at least
		// 678 (a width of 1356). At width 1200 the offset is rounded from 600 - 135 = 465, giving
		// leftAnchor -465.
		if ((float)Screen.width * 0.5f >= (float)playButtonSize * 1.5f + Mathf.Abs(initialLeftAnchorAbsolute))
		{
			leftAnchor.absolute = -initialLeftAnchorAbsolute;
		}
		else
		{
			int leftOffset = Mathf.RoundToInt((float)Screen.width * 0.5f - (float)playButtonSize * 1.5f);
			leftAnchor.absolute = -leftOffset;
		}
		UpdateAnchors();
		if (onReposition != null)
		{
			onReposition();
		}
	}
}
