using System;

using UnityEngine;

using EngineIO;

/// <summary>
/// Base UI socket for one driver tag: shows the on state, the error state and a name with its data
/// type.
/// </summary>
public abstract class DWSocketNG : MonoBehaviour {

	protected static readonly Color OnColor = Color.white;
	/// <summary>
	/// Off grey is RGB 50/50/50 on a 0 to 255 scale, so 50f / 255f is about 0.196.
	/// </summary>
	protected static readonly Color OffColor = new Color(50f / 255f, 50f / 255f, 50f / 255f);

	protected UILabel label;
	protected TooltipTriggerNG labelTooltip;

	private UISprite _iconSprite;

	private UISprite _warningSprite;
	private TooltipTriggerNG _warningTooltip;

	protected bool awoke = false;

	private bool _cachedError;

	private UIRect.AnchorPoint _labelAnchor;

	private int _anchorSign = 1;

	private string _name;

	/// <summary>
	/// Gets or sets the type of the driver's tag.
	/// </summary>
	/// <value> The type of the driver. </value>
	public string DataType { get; set; }

	/// <summary>
	/// Gets the type of the memory.
	/// </summary>
	/// <value> The type of the memory. </value>
	public MemoryType MemoryType { get; protected set; }

	/// <summary>
	/// Gets or sets a value indicating whether this socket is on.
	/// </summary>
	/// <value> Whether the socket is on. </value>
	public bool IsOn { get; set; }
	
	/// <summary>
	/// Gets or sets a value indicating whether this socket has an error.
	/// </summary>
	/// <value> Whether the socket has an error. </value>
	public bool HasError { get; set; }
	
	/// <summary>
	/// Gets or sets the error message.
	/// </summary>
	/// <value>The error.</value>
	public string Error { get; set; }

	/// <summary>
	/// Gets the main rect.
	/// </summary>
	/// <value>The main rect.</value>
	public UIWidget MainRect { get; protected set; }

	/// <summary>
	/// Gets the sprite's name, specific for each sockets' implementation.
	/// </summary>
	/// <value> The sprite name. </value>
	protected abstract string SpriteName { get; }
	
	protected virtual void Awake() {

		if (this.awoke) { return; }
		
		this.MainRect = this.GetComponent<UIWidget>();
		
		this.label			= this.transform.Find("Label").GetComponent<UILabel>();
		
		this.labelTooltip	= this.GetComponent<TooltipTriggerNG>();

		this._iconSprite	= this.transform.Find("Socket/Icon").GetComponent<UISprite>();

		Transform warningTransform = this.transform.Find("Warning");
		if (warningTransform != null) {
			
			this._warningSprite = warningTransform.GetComponent<UISprite>();
			this._warningTooltip = warningTransform.GetComponent<TooltipTriggerNG>();
		}

		// Seeded to the opposite of HasError so the first ConfigSocketColor sees a change whenever
		// it computes the same value as HasError, and lays out the anchor and warning.
		this._cachedError = !this.HasError;

		this.awoke = true;	
		
		this.ConfigSocketColor();
	}
	
	private void Update() {
		
		this.ConfigSocketColor();
	}
	
	/// <summary>
	/// Initialize this instance.
	/// </summary>
	/// <param name="memoryType">Memory type.</param>
	public virtual void Initialize(MemoryType memoryType) {

		if (!this.awoke) { this.Awake(); }

		this.MemoryType = memoryType;
		
		this.UpdateSocket();
	}

	/// <summary>
	/// Configures the socket color based on the Value (IsOn) and if has error.
	/// </summary>
	protected virtual void ConfigSocketColor() {
		
		this._iconSprite.color = this.IsOn ? OnColor : OffColor;

		this.label.color = this.HasError ? OffColor : OnColor;

		// A warning shows only when HasError is set and the message is not empty.
		bool dirty = this.HasError && !string.IsNullOrEmpty(this.Error);
	
		// Anchors and warning visibility change only on a transition, not on every Update.
		if (this._cachedError != dirty) {
			
			this._cachedError = dirty;

			// Null until UpdateSocket runs through Initialize, so no anchor moves before the
			// memory type is known.
			if (this._labelAnchor != null) {
				
				// The label moves 22 units in from its edge when the warning shows and 10 when it
				// doesn't; the sign flips for outputs, which anchor on the right.
				this._labelAnchor.absolute = this._anchorSign * (dirty ? 22 : 10);
				this.label.UpdateAnchors();
			}
			
			if (this._warningSprite != null) {

				this._warningSprite.gameObject.SetActive(dirty);
			}
		}

		if (this._warningTooltip != null) {
			
			this._warningTooltip.tooltipMessage = dirty ? this.Error : string.Empty;
		}
	}

	/// <summary>
	/// Updates the socket sprites and anchors.
	/// </summary>
	protected virtual void UpdateSocket() {

		// Any memory type other than Input or Output leaves the icon and anchor unchanged.
		switch (this.MemoryType) {

		case MemoryType.Input: {

			this._iconSprite.spriteName = this.SpriteName;

			this._labelAnchor = this.label.leftAnchor;
			this._anchorSign = 1;
		}

			break;

		case MemoryType.Output: {

			this._iconSprite.spriteName = this.SpriteName;

			this._labelAnchor = this.label.rightAnchor;
			this._anchorSign = -1;
		}

			break;
		}
	}

	/// <summary>
	/// Gets or sets the socket's Name.
	/// </summary>
	/// <value> The socket's name. </value>
	public virtual string Name {
		
		get {

			if (!this.awoke) { this.Awake(); }

			return this._name;
		}

		set {

			if (!this.awoke) { this.Awake(); }

			this._name = value;

			string text = this.GetDisplayName(this._name, this.DataType);
			
			// The tooltip repeats the label, since a long name may not fit the label.
			this.label.text = this.labelTooltip.tooltipMessage = text;
		}
	}

	/// <summary>
	/// Gets the name of the display string.
	/// </summary>
	/// <returns>The display name.</returns>
	/// <param name="name">Displayed name.</param>
	/// <param name="type">Data type.</param>
	private string GetDisplayName(string name, string type) {

		// With no data type, the bare name is shown.
		if (type == null) {
			
			return name;
		}

		switch (this.MemoryType) {

		case MemoryType.Input: {

				// Inputs append the type and outputs prefix it, so the type sits on the side away
				// from the icon.
				return (name + " (" + type.ToUpper() + ")");
			}

		case MemoryType.Output: {

				return ("(" + type.ToUpper() + ") " + name);
			}

		default:
			return name;
		}
	}
}
