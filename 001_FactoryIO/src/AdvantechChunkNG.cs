/*
 * Builds the Advantech board panel. It lets the user pick a device number, connect or disconnect,
 * and invert inputs or outputs, all through a board proxy. Initialize stores the proxy and an
 * in-use predicate, fills the device dropdown and subscribes to device-list changes. OnDestroy
 * drops that subscription. Dropdown entry 0 is a "-" placeholder, so a dropdown index is always
 * the proxy's device index plus one.
 */
using System;
using UnityEngine;

public class AdvantechChunkNG : GenericDriverChunkNG {

	private FactoryIO.Scripting.AdvantechBoardProxy _boardProxy;
	
	/// <summary>
	/// Caller-supplied test that returns true when a device number is already taken. It disables
	/// dropdown items and can block the connect button.
	/// </summary>
	private Func<int, bool> _isDeviceNumberInUse;

	private UIPopupList _deviceNumberDD;
	
	private UIButton _connectButton;
	private UILabel _connectButtonLabel;
	
	private UISprite _connectedIcon;
	private UISprite _warningIcon;

	protected override void Awake() {
		
		// Initialize can call Awake before Unity does, so this guard stops the lookups from
		// running twice.
		if (this.awoke) { return; }

		base.Awake();
			
		this._deviceNumberDD = this.transform.Find("DeviceNumberDD").GetComponent<UIPopupList>();
		
		this._connectButton = this.transform.Find("ConnectButton").GetComponent<UIButton>();
		this._connectButtonLabel = this._connectButton.transform.Find("Label").GetComponent<UILabel>();
		
		this._connectedIcon = this.transform.Find("ConnectedIcon").GetComponent<UISprite>();
		this._warningIcon = this.transform.Find("WarningIcon").GetComponent<UISprite>();
	}
	
	protected void OnDestroy() {
		
		// Removes the handler added in Initialize. The null-conditional covers a chunk that was
		// destroyed without ever being initialized.
		this._boardProxy?.unregister_from_device_list_changed(this.OnDevicesListChanged);
	}

	public void Initialize(FactoryIO.Scripting.AdvantechBoardProxy boardProxy,
	                       Func<int, bool> isDeviceNumberInUse,
	                       string chunkName,
	                       UIPanel container) {
		
		if (!this.awoke) { this.Awake(); }
		
		this._container = container;
		
		this._boardProxy = boardProxy;
		this._isDeviceNumberInUse = isDeviceNumberInUse;
		
		// This is an exact type comparison, so any other board type, subclasses included, gets the
		// 4704 tooltips.
		if (boardProxy.AdvantechBoard.GetType() == typeof(Advantech4750Board)) {
			
			this.transform.Find("InvertLabel").GetComponent<TooltipTriggerNG>().tooltipMessage = "$TT_DriverWindow_InvertIO4750";
			this.transform.Find("InvertInputsCB").GetComponent<TooltipTriggerNG>().tooltipMessage = "$TT_DriverWindow_InvertIOInputs4750";
			this.transform.Find("InvertOutputsCB").GetComponent<TooltipTriggerNG>().tooltipMessage = "$TT_DriverWindow_InvertIOOutputs4750";
		} else {

			this.transform.Find("InvertLabel").GetComponent<TooltipTriggerNG>().tooltipMessage = "$TT_DriverWindow_InvertIO4704";
			this.transform.Find("InvertInputsCB").GetComponent<TooltipTriggerNG>().tooltipMessage = "$TT_DriverWindow_InvertIOInputs4704";
			this.transform.Find("InvertOutputsCB").GetComponent<TooltipTriggerNG>().tooltipMessage = "$TT_DriverWindow_InvertIOOutputs4704";
		}

		// The dropdown is filled first because UpdateProperties walks its items to disable the
		// numbers that are in use.
		this.UpdateDeviceNumberDD();
		
		this.UpdateProperties();

		this._boardProxy.register_in_device_list_changed(this.OnDevicesListChanged);
		
		this.Description = chunkName;
	}

	protected override void Update () {

		base.Update();
		
		// Re-evaluated every frame, so the device number cannot change while a connection is open.
		this._deviceNumberDD.IsEnabled = !this._boardProxy.is_connected;
	}

	private void OnDevicesListChanged(AdvantechBoard sender) {

		this.UpdateDeviceNumberDD();
		
		this.UpdateProperties();
	}
	
	public void UpdateProperties() {

		this.UpdateDeviceNumberDDAvailableItems();
		
		this.UpdateControls();
	}

	protected void UpdateDeviceNumberDD() {
		
		this._deviceNumberDD.items.Clear();
	
		// Placeholder meaning "no device". For example, proxy index 2 shows as dropdown index 3,
		// and proxy index -1 selects this "-".
		this._deviceNumberDD.items.Add("-");

		var deviceNumbers = this._boardProxy.get_available_devices_device_numbers();

		foreach (var deviceNumber in deviceNumbers) {
			
			this._deviceNumberDD.items.Add(deviceNumber.ToString());
		}

		this._deviceNumberDD.SelectedIndex = this._boardProxy.get_device_number_index() + 1;
	}
	
	protected void UpdateDeviceNumberDDAvailableItems() {
	
		// Starts at 1 to skip the "-" placeholder, which int.Parse could not read.
		for (int i = 1; i < this._deviceNumberDD.items.Count; ++i) {
			
			this._deviceNumberDD.DisableItem(i, this._isDeviceNumberInUse(int.Parse(this._deviceNumberDD.items[i])));
		}
	}

	protected void UpdateControls() {

		if (this._boardProxy == null) { return; }

		// Enabled when already connected (so the user can disconnect) or when the chosen number is
		// free and non-negative. It also needs at least one available device and a real selection,
		// so a "-" selection always disables it.
		this._connectButton.isEnabled = (this._boardProxy.is_connected ||
		                                 (!this._isDeviceNumberInUse(this._boardProxy.device_number) &&
		                                  this._boardProxy.device_number >= 0)) &&
		                                this._boardProxy.get_available_devices_device_numbers().Length != 0 &&
		                                this._deviceNumberDD.SelectedIndex > 0;

		this._connectButtonLabel.text = Localization.Get(this._boardProxy.is_connected ? "$DW_DISCONNECT" : "$DW_CONNECT");

		this._warningIcon.gameObject.SetActive(this._boardProxy.has_error);
		// Shown only when there is no error, so it never appears together with the warning icon.
		this._connectedIcon.gameObject.SetActive(this._boardProxy.is_connected && !this._boardProxy.has_error);
	}
	
	public void ConnectClicked() {
		
		if (this._boardProxy != null) {
			
			// A single button toggles between disconnect and connect according to the current
			// state.
			if (this._boardProxy.is_connected) {
				
				this._boardProxy.disconnect();
			
			} else { 
				
				this._boardProxy.connect();
			}
		}
	}
	
	public void DeviceNumberSubmited() {
		
		if (this._boardProxy != null) {
			
			// Removes the placeholder offset. Selecting "-" (index 0) gives -1, and Max keeps the
			// result from going below -1.
			this._boardProxy.set_device_number_index(Mathf.Max(this._deviceNumberDD.SelectedIndex - 1, -1));
		
			// Refreshes the button at once, because the connect rules depend on the new device
			// number.
			this.UpdateControls();
		}
	}

	public bool InvertBitInputsValue {
		
		get {
			
			// Reads false when no proxy is set, and the setter then ignores writes.
			return this._boardProxy != null ? this._boardProxy.invert_bit_inputs : false;
		}

		set {
			
			if (this._boardProxy != null) {
				
				this._boardProxy.invert_bit_inputs = value;
			}
		}
	}
	
	public bool InvertBitOutputsValue {
		
		get {
			
			return this._boardProxy != null ? this._boardProxy.invert_bit_outputs : false;
		}

		set {
			
			if (this._boardProxy != null) {
				
				this._boardProxy.invert_bit_outputs = value;
			}
		}
	}

}
