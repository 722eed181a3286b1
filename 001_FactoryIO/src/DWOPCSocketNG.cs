using UnityEngine;

/// <summary>
/// Socket with both an input and an output icon, each with its own warning sprite and tooltip, for
/// tags that can be either.
/// </summary>
public class DWOPCSocketNG : DWSocketNG {

	private UISprite _inputIconSprite;
	private UISprite _outputIconSprite;
	
	private UISprite _inputWarningSprite;
	private UISprite _outputWarningSprite;
	
	private TooltipTriggerNG _tooltipInput;
	private TooltipTriggerNG _tooltipOutput;
	
	/// <summary>
	/// The Input's Widget.
	/// </summary>
	public UIWidget InputWidget { get; private set; }

	/// <summary>
	/// The Output's Widget.
	/// </summary>
	public UIWidget OutputWidget { get; private set; }
	
	/// <summary>
	/// Gets or sets if the Input is on.
	/// </summary>
	/// <value> Whether the Input is on. </value>
	public bool IsInputOn { get; set; }
	
	/// <summary>
	/// Gets or sets if the Output is on.
	/// </summary>
	/// <value> Whether the Output is on. </value>
	public bool IsOutputOn { get; set; }

	/// <summary>
	/// Gets the sprite's name for a socket of any type.
	/// </summary>
	/// <value> The sprite name. </value>
	protected override string SpriteName {

		get {

			return "dwtag_any";
		}
	}

	/// <summary>
	/// Replaces the base Awake entirely, because this prefab has no "Socket/Icon" child for the
	/// base lookup to find.
	/// </summary>
	protected override void Awake() {

		if (this.awoke) { return; }
		
		this.MainRect = this.GetComponent<UIWidget>();
		
		this.label	= this.transform.Find("Label").GetComponent<UILabel>();
		this.labelTooltip = this.GetComponent<TooltipTriggerNG>();

		this.InputWidget = this.transform.Find("Input").GetComponent<UIWidget>();
		this.OutputWidget = this.transform.Find("Output").GetComponent<UIWidget>();

		this._inputIconSprite = this.InputWidget.transform.Find("Icon").GetComponent<UISprite>();
		this._outputIconSprite = this.OutputWidget.transform.Find("Icon").GetComponent<UISprite>();

		this._inputWarningSprite = this.transform.Find("InputWarning").GetComponent<UISprite>();
		this._outputWarningSprite = this.transform.Find("OutputWarning").GetComponent<UISprite>();
		
		this._tooltipInput = this._inputWarningSprite.GetComponent<TooltipTriggerNG>();
		this._tooltipOutput = this._outputWarningSprite.GetComponent<TooltipTriggerNG>();

		// Set before ConfigSocketColor, whose own awake check would otherwise call Awake again.
		this.awoke = true;

		// sets the initial state of the error icons to inactive...
		this._inputWarningSprite.gameObject.SetActive(false);
		this._outputWarningSprite.gameObject.SetActive(false);

		// need to call Update on both sprites before adjusting the initial color
		this._inputWarningSprite.Update();
		this._outputWarningSprite.Update();
		
		this.ConfigSocketColor();
	}

	/// <summary>
	/// Configures the socket color based on the Input and Output are on.
	/// </summary>
	protected override void ConfigSocketColor() {

		// Colors may be set before Unity has called Awake, so the sprite lookups are forced first.
		if (!this.awoke) { this.Awake(); }

		this._inputIconSprite.color = this.IsInputOn ? OnColor : OffColor;
		this._outputIconSprite.color = this.IsOutputOn ? OnColor : OffColor;
	}

	/// <summary>
	/// Updates the socket sprites and anchors.
	/// </summary>
	protected override void UpdateSocket() {

		if (!this.awoke) { this.Awake(); }

		this._inputIconSprite.spriteName = this.SpriteName;
		this._outputIconSprite.spriteName = this.SpriteName;
	}
	
	public void SetInputError(string text) {
		
		// Active state is changed only on a real transition, and an empty or null text hides the
		// warning.
		if (string.IsNullOrEmpty(text) && this._inputWarningSprite.gameObject.activeSelf) {
			 
			this._inputWarningSprite.gameObject.SetActive(false);
			
		} else	if(!string.IsNullOrEmpty(text) && !this._inputWarningSprite.gameObject.activeSelf) {

			this._inputWarningSprite.gameObject.SetActive(true);
		}
		
		this._tooltipInput.tooltipMessage = text;
	}
	
	/// <summary>
	/// Same rule as SetInputError, applied to the output warning.
	/// </summary>
	public void SetOutputError(string text) {
		
		if (string.IsNullOrEmpty(text) && this._outputWarningSprite.gameObject.activeSelf) {
			 
			this._outputWarningSprite.gameObject.SetActive(false);
			
		} else if(!string.IsNullOrEmpty(text) && !this._outputWarningSprite.gameObject.activeSelf) {

			this._outputWarningSprite.gameObject.SetActive(true);
		}
		
		this._tooltipOutput.tooltipMessage = text;
	}
	
	public void SetStatus(string text) {
		
		this.labelTooltip.tooltipMessage = text;
	}
}
