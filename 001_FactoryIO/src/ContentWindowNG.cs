/*
 * Base class for scrollable panel contents. Awake runs its setup once, guarded by awoke. On enable
 * the panel fades from alpha 0 to 1 over 0.3 s after a 0.3 s delay, the contents are refreshed,
 * and the scroll position is reset again on the first Update. SetupMouseScrollInColliders gives
 * every BoxCollider below this object, inactive ones included, a MouseScrollUI that points at this
 * scroll view.
 */
using UnityEngine;

public abstract class ContentWindowNG : MonoBehaviour
{
	[HideInInspector]
	public UIScrollView scrollView;
	private UIPanel _panel;
	protected bool awoke;
	private bool _wasEnabled;
	protected TweenAlpha showTween;

	protected virtual void Awake()
	{
		if (!awoke)
		{
			scrollView = GetComponent<UIScrollView>();
			_panel = GetComponent<UIPanel>();
			UICamera.onScreenResize += ScreenSizeChanged;
			SetupMouseScrollInColliders();
			showTween = gameObject.AddComponent<TweenAlpha>();
			showTween.duration = 0.3f;
			showTween.delay = 0.3f;
			showTween.from = 0f;
			showTween.to = 1f;
			showTween.ignoreTimeScale = true;
			showTween.style = UITweener.Style.Once;
			showTween.enabled = false;
			awoke = true;
		}
	}

	protected virtual void OnEnable()
	{
		_wasEnabled = true;
		ScreenSizeChanged();
		UpdateContents();
		// Alpha is forced to 0 before the tween restarts, so the content stays invisible during
		// the delay.
		_panel.alpha = 0f;
		showTween.enabled = true;
		showTween.ResetToBeginning();
		showTween.PlayForward();
		UITooltip.ShowText((string)null);
	}

	protected virtual void Update()
	{
		// The extra reset is deferred one frame after enabling, presumably so the content laid out
		// in OnEnable is measured.
		if (_wasEnabled)
		{
			scrollView.ResetPosition();
			_wasEnabled = false;
		}
		scrollView.UpdateScrollbars();
	}

	protected virtual void OnDisable()
	{
		showTween.enabled = false;
		UITooltip.ShowText((string)null);
	}

	protected virtual void OnDestroy()
	{
		UICamera.onScreenResize -= ScreenSizeChanged;
	}

	public virtual void Initialize()
	{
		if (!awoke)
		{
			Awake();
		}
		ScreenSizeChanged();
	}

	public virtual void UpdateContents()
	{
	}

	public virtual void OnContextWindowShow()
	{
	}

	public virtual void OnScreenResize()
	{
	}

	protected void ScreenSizeChanged()
	{
		scrollView.ResetPosition();
	}

	protected void SetupMouseScrollInColliders()
	{
		BoxCollider[] colliders = transform.GetComponentsInChildren<BoxCollider>(true);
		foreach (BoxCollider boxCollider in colliders)
		{
			// An existing MouseScrollUI is reused, so calling this again after a rebuild does not
			// stack duplicates.
			if (!boxCollider.gameObject.TryGetComponent<MouseScrollUI>(out var mouseScroll))
			{
				mouseScroll = boxCollider.gameObject.AddComponent<MouseScrollUI>();
			}
			mouseScroll.scrollView = scrollView;
		}
	}
}
