/*
 * Base for driver-window content panels. It sets up a scroll view, anchor widgets and a fade-in
 * tween, then runs a fixed lifecycle through virtual hooks that subclasses fill. On each enable it
 * rebuilds the chunks, binds their memories and refreshes properties before fading in, and it
 * calls UpdateChunks every frame. The Add…ToChunk helpers create one docked tag item and socket
 * from the Context's prefabs, number the tag by its position in the caller's list, and make both
 * scroll with this panel. The connection properties report false until overridden.
 */
using System;
using UnityEngine;

public abstract class DriverContentsNG : MonoBehaviour
{
	[HideInInspector]
	public UIScrollView scrollView;

	protected UIWidget topWidget;

	protected UIWidget bottomWidget;

	private UIPanel _panel;

	private TweenAlpha _showTween;

	private bool _wasEnabled;

	private bool _awake;

	public DriverWindowNG Context { get; set; }

	/// <summary>
	/// Runs setup on demand if Unity has not yet called Awake, for example while the object is
	/// still inactive; _awake keeps the body from running twice.
	/// </summary>
	public void Init()
	{
		if (!_awake)
		{
			Awake();
		}
	}

	protected virtual void Awake()
	{
		// A second call, from Init and then Unity or the reverse, leaves the components, tween and
		// resize subscription alone, so the resize handler is added only once.
		if (!_awake)
		{
			_awake = true;
			scrollView = GetComponent<UIScrollView>();
			_panel = GetComponent<UIPanel>();
			// This subscribes to a static event, which OnDestroy removes.
			UICamera.onScreenResize += ScreenSizeChanged;
			topWidget = transform.Find("TopWidget").GetComponent<UIWidget>();
			bottomWidget = transform.Find("BottomWidget").GetComponent<UIWidget>();
			// This covers only the colliders present now; items added later get their scrollView
			// in the Add helpers.
			SetupMouseScrollInColliders();
			// The tween fades from transparent to opaque over 0.3 s after a 0.3 s delay.
			// ignoreTimeScale keeps it running when the time scale is zero. It stays disabled
			// until OnEnable starts it.
			_showTween = gameObject.AddComponent<TweenAlpha>();
			_showTween.duration = 0.3f;
			_showTween.delay = 0.3f;
			_showTween.from = 0f;
			_showTween.to = 1f;
			_showTween.ignoreTimeScale = true;
			_showTween.style = UITweener.Style.Once;
			_showTween.enabled = false;
		}
	}

	protected virtual void OnEnable()
	{
		// Order matters: the chunks are rebuilt first so ConfigMemories can bind the new tag
		// items, then properties are shown.
		ConfigChunks();
		ConfigMemories();
		UpdateProperties();
		// Defers one scroll reset to the next Update, after the rebuild.
		_wasEnabled = true;
		ScreenSizeChanged();
		// The panel starts hidden, and the tween replays from the beginning on every enable.
		_panel.alpha = 0f;
		_showTween.enabled = true;
		_showTween.ResetToBeginning();
		_showTween.PlayForward();
	}

	protected virtual void Update()
	{
		// This flag is set only by OnEnable, so the reset runs once per enable.
		if (_wasEnabled)
		{
			scrollView.ResetPosition();
			_wasEnabled = false;
		}
		UpdateChunks();
	}

	protected virtual void OnDisable()
	{
		_showTween.enabled = false;
	}

	protected virtual void OnDestroy()
	{
		// Without this, the static event would keep calling ScreenSizeChanged on a destroyed
		// panel.
		UICamera.onScreenResize -= ScreenSizeChanged;
	}

	/// <summary>
	/// Rebinds and refreshes without rebuilding the chunks.
	/// </summary>
	public virtual void Clear()
	{
		ConfigMemories();
		UpdateProperties();
	}

	public virtual void Connect()
	{
	}

	public virtual void Disconnect()
	{
	}

	public virtual void ConfigMemories()
	{
	}

	public virtual void ConfigChunks()
	{
	}

	public virtual void UpdateProperties()
	{
	}

	protected virtual void UpdateChunks()
	{
	}

	/// <summary>
	/// Re-anchors the top and bottom widgets, then resets the scroll position and scrollbars to the
	/// new layout.
	/// </summary>
	protected void ScreenSizeChanged()
	{
		topWidget.UpdateAnchors();
		bottomWidget.UpdateAnchors();
		scrollView.ResetPosition();
		scrollView.UpdateScrollbars();
	}

	/// <summary>
	/// Index is the list count before the add, so a tag's Index equals its position; the third tag
	/// added gets 2. Context must be set first, and both prefabs need a MouseScrollUI component,
	/// because GetComponent's result is used without a check.
	/// </summary>
	protected void AddBitInputToChunk(GenericDriverChunkNG chunk, System.Collections.Generic.List<DWTagItemNG> tagList, System.Collections.Generic.List<DWSocketNG> socketList, Action<DWTagItemNG> tagItemHandler)
	{
		DWTagItemNG tagItem;
		DWBitSocketNG socket;
		chunk.AddInputBitTagItem(Context.inputDockedTagPrefab, Context.inputSocketPrefab, out tagItem, out socket);
		tagItem.Index = tagList.Count;
		tagItem.docked = true;
		tagItem.IOChanged = tagItemHandler;
		((Component)tagItem).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		((Component)socket).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		tagList.Add(tagItem);
		socketList.Add(socket);
	}

	/// <summary>
	/// Same steps as the bit input helper, using the output prefabs.
	/// </summary>
	protected void AddBitOutputToChunk(GenericDriverChunkNG chunk, System.Collections.Generic.List<DWTagItemNG> tagList, System.Collections.Generic.List<DWSocketNG> socketList, Action<DWTagItemNG> tagItemHandler)
	{
		DWTagItemNG tagItem;
		DWBitSocketNG socket;
		chunk.AddOutputBitTagItem(Context.outputDockedTagPrefab, Context.outputSocketPrefab, out tagItem, out socket);
		tagItem.Index = tagList.Count;
		tagItem.docked = true;
		tagItem.IOChanged = tagItemHandler;
		((Component)tagItem).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		((Component)socket).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		tagList.Add(tagItem);
		socketList.Add(socket);
	}

	/// <summary>
	/// Same pattern with a float socket; the int and numeric helpers below differ only in socket
	/// type and prefabs.
	/// </summary>
	protected void AddFloatInputToChunk(GenericDriverChunkNG chunk, System.Collections.Generic.List<DWTagItemNG> tagList, System.Collections.Generic.List<DWSocketNG> socketList, Action<DWTagItemNG> tagItemHandler)
	{
		DWTagItemNG tagItem;
		DWFloatSocketNG socket;
		chunk.AddInputFloatTagItem(Context.inputDockedTagPrefab, Context.inputSocketPrefab, out tagItem, out socket);
		tagItem.Index = tagList.Count;
		tagItem.docked = true;
		tagItem.IOChanged = tagItemHandler;
		((Component)tagItem).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		((Component)socket).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		tagList.Add(tagItem);
		socketList.Add(socket);
	}

	protected void AddFloatOutputToChunk(GenericDriverChunkNG chunk, System.Collections.Generic.List<DWTagItemNG> tagList, System.Collections.Generic.List<DWSocketNG> socketList, Action<DWTagItemNG> tagItemHandler)
	{
		DWTagItemNG tagItem;
		DWFloatSocketNG socket;
		chunk.AddOutputFloatTagItem(Context.outputDockedTagPrefab, Context.outputSocketPrefab, out tagItem, out socket);
		tagItem.Index = tagList.Count;
		tagItem.docked = true;
		tagItem.IOChanged = tagItemHandler;
		((Component)tagItem).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		((Component)socket).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		tagList.Add(tagItem);
		socketList.Add(socket);
	}

	protected void AddIntInputToChunk(GenericDriverChunkNG chunk, System.Collections.Generic.List<DWTagItemNG> tagList, System.Collections.Generic.List<DWSocketNG> socketList, Action<DWTagItemNG> tagItemHandler)
	{
		DWTagItemNG tagItem;
		DWIntSocketNG socket;
		chunk.AddInputIntTagItem(Context.inputDockedTagPrefab, Context.inputSocketPrefab, out tagItem, out socket);
		tagItem.Index = tagList.Count;
		tagItem.docked = true;
		tagItem.IOChanged = tagItemHandler;
		((Component)tagItem).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		((Component)socket).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		tagList.Add(tagItem);
		socketList.Add(socket);
	}

	protected void AddIntOutputToChunk(GenericDriverChunkNG chunk, System.Collections.Generic.List<DWTagItemNG> tagList, System.Collections.Generic.List<DWSocketNG> socketList, Action<DWTagItemNG> tagItemHandler)
	{
		DWTagItemNG tagItem;
		DWIntSocketNG socket;
		chunk.AddOutputIntTagItem(Context.outputDockedTagPrefab, Context.outputSocketPrefab, out tagItem, out socket);
		tagItem.Index = tagList.Count;
		tagItem.docked = true;
		tagItem.IOChanged = tagItemHandler;
		((Component)tagItem).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		((Component)socket).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		tagList.Add(tagItem);
		socketList.Add(socket);
	}

	protected void AddNumericInputToChunk(GenericDriverChunkNG chunk, System.Collections.Generic.List<DWTagItemNG> tagList, System.Collections.Generic.List<DWSocketNG> socketList, Action<DWTagItemNG> tagItemHandler)
	{
		DWTagItemNG tagItem;
		DWNumericSocketNG socket;
		chunk.AddInputNumericTagItem(Context.inputDockedTagPrefab, Context.inputSocketPrefab, out tagItem, out socket);
		tagItem.Index = tagList.Count;
		tagItem.docked = true;
		tagItem.IOChanged = tagItemHandler;
		((Component)tagItem).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		((Component)socket).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		tagList.Add(tagItem);
		socketList.Add(socket);
	}

	protected void AddNumericOutputToChunk(GenericDriverChunkNG chunk, System.Collections.Generic.List<DWTagItemNG> tagList, System.Collections.Generic.List<DWSocketNG> socketList, Action<DWTagItemNG> tagItemHandler)
	{
		DWTagItemNG tagItem;
		DWNumericSocketNG socket;
		chunk.AddOutputNumericTagItem(Context.outputDockedTagPrefab, Context.outputSocketPrefab, out tagItem, out socket);
		tagItem.Index = tagList.Count;
		tagItem.docked = true;
		tagItem.IOChanged = tagItemHandler;
		((Component)tagItem).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		((Component)socket).gameObject.GetComponent<MouseScrollUI>().scrollView = scrollView;
		tagList.Add(tagItem);
		socketList.Add(socket);
	}

	protected void SetupMouseScrollInColliders()
	{
		// Passing true includes inactive children, so hidden parts also scroll once shown.
		BoxCollider[] componentsInChildren = transform.GetComponentsInChildren<BoxCollider>(true);
		foreach (BoxCollider val in componentsInChildren)
		{
			MouseScrollUI mouseScrollUI = ((Component)val).gameObject.GetComponent<MouseScrollUI>();
			// Adds the component only where it is missing, so repeated calls do not stack
			// duplicates.
			if (!mouseScrollUI)
			{
				mouseScrollUI = ((Component)val).gameObject.AddComponent<MouseScrollUI>();
			}
			mouseScrollUI.scrollView = scrollView;
		}
	}

	/// <summary>
	/// These are defaults for a panel without a driver; GenericDriverContentsNG forwards them to
	/// its proxy.
	/// </summary>
	public virtual bool Connected
	{
		get
		{
			return false;
		}
	}

	public virtual bool Started
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsConnecting
	{
		get
		{
			return false;
		}
	}

	public virtual bool EnableConnect
	{
		get
		{
			return false;
		}
	}

	public virtual bool AutoConnect
	{
		get
		{
			return false;
		}
	}

	public virtual bool IsServer
	{
		get
		{
			return false;
		}
	}

	public virtual bool HasError
	{
		get
		{
			return false;
		}
	}
}
