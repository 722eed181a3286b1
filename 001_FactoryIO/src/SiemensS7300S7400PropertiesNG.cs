/*
 * Drives the S7-200/300/400 property window. The PLC type picked in its popup decides which
 * controls are visible: S7-200 hides rack and slot and shows the two variable-memory popups,
 * S7-300 shows rack and slot read-only, and S7-400 makes them editable. In each case the section
 * titles are re-anchored under the control that comes last. The type and variable-memory popups
 * write to the proxy as soon as they change and then reload the controls. CheckControls writes
 * parsed counts and offsets straight to the proxy and clamps the slot and rack text, which Apply
 * later stores.
 */
using UnityEngine;
using FactoryIO.Scripting;

public sealed class SiemensS7300S7400PropertiesNG : SiemensS7PropertiesNG
{
	SiemensS7300S7400Proxy _siemensS7300S7400Proxy;
    UIPopupList _plcTypeDD;
    /// <summary>
    /// These are the same children the base classes also look up; those fields are private there,
    /// so this class keeps its own references for anchoring.
    /// </summary>
    UIPopupList _networkAdapterDD2;
    UILabel _slotLabel;
    UIInput _slotInput;
    UILabel _rackLabel;
    UIInput _rackInput;
    UIPopupList _numericDataTypeDD2;
    UILabel _writeDiscreteToVMLabel;
    UIPopupList _writeDiscreteToVMDD;
    UILabel _writeNumericToVMLabel;
    UIPopupList _writeNumericToVMDD;
    UILabel _ioConfigLabel;
    UILabel _ioPointsLabel;

    protected override void Awake()
    {
        // Created before base.Awake, which passes it up as siemensProxy and genericDriverProxy.
        _siemensS7300S7400Proxy = new SiemensS7300S7400Proxy(DriverManager.Instance.SiemensS7300S7400TCPDriver);
        siemensS7Proxy = _siemensS7300S7400Proxy;

        _plcTypeDD = transform.Find("PLCTypeDD").GetComponent<UIPopupList>();
        _networkAdapterDD2 = transform.Find("NetworkAdapterDD").GetComponent<UIPopupList>();
        _numericDataTypeDD2 = transform.Find("NumericDataTypeDD").GetComponent<UIPopupList>();
        _writeDiscreteToVMLabel = transform.Find("WriteDiscreteToVMLabel").GetComponent<UILabel>();
        _writeDiscreteToVMDD = transform.Find("WriteDiscreteToVMDD").GetComponent<UIPopupList>();
        _writeNumericToVMLabel = transform.Find("WriteNumericToVMLabel").GetComponent<UILabel>();
        _writeNumericToVMDD = transform.Find("WriteNumericToVMDD").GetComponent<UIPopupList>();
        _slotLabel = transform.Find("SlotLabel").GetComponent<UILabel>();
        _slotInput = transform.Find("SlotInput").GetComponent<UIInput>();
        _rackLabel = transform.Find("RackLabel").GetComponent<UILabel>();
        _rackInput = transform.Find("RackInput").GetComponent<UIInput>();
        _ioConfigLabel = transform.Find("IOConfigTitleLabel").GetComponent<UILabel>();
        _ioPointsLabel = transform.Find("PointIOTitleLabel").GetComponent<UILabel>();

        _writeDiscreteToVMDD.items.Clear();
        // Index 0 means outputs and index 1 means variable memory, matching the 0/1 values of
        // WriteDiscreteToVM and WriteNumericToVM.
        _writeDiscreteToVMDD.items.Add("Outputs");
        _writeDiscreteToVMDD.items.Add("Variable Memory");

        _writeNumericToVMDD.items.Clear();
        _writeNumericToVMDD.items.Add("Outputs");
        _writeNumericToVMDD.items.Add("Variable Memory");

        _plcTypeDD.items.Clear();
		System.Array enums = System.Enum.GetValues(typeof(SiemensS7300S7400Driver.PLCType));
		// Entries follow enum values from 0, so a list index equals the plc_type it represents and
		// can be copied to and from SelectedIndex.
		for(int i = 0; i < enums.Length; i++)
		{
			switch((SiemensS7300S7400Driver.PLCType)i)
			{
			    case SiemensS7300S7400Driver.PLCType.S7200:
			    	_plcTypeDD.items.Add("S7-200");
			        break;
			    case SiemensS7300S7400Driver.PLCType.S7300:
			    	_plcTypeDD.items.Add("S7-300");
			        break;
			    case SiemensS7300S7400Driver.PLCType.S7400:
			    	_plcTypeDD.items.Add("S7-400");
			        break; 
			}
		}

        base.Awake();

        // Runs once after setup so that the visible controls and title anchors already match the
        // PLC type.
        PLCTypeChanged();
    }

    public override void UpdateContents()
    {
    	// base.UpdateContents refreshes the host, adapter and numeric type first; this method then
    	// loads this window's own fields from the proxy.
    	base.UpdateContents();

        _slotInput.value = _siemensS7300S7400Proxy.slot.ToString(); 
        _rackInput.value = _siemensS7300S7400Proxy.rack.ToString(); 

        _plcTypeDD.SelectedIndex = _siemensS7300S7400Proxy.plc_type;

        _writeDiscreteToVMDD.SelectedIndex = WriteDiscreteToVM;
        _writeNumericToVMDD.SelectedIndex = WriteNumericToVM;
    }

	void RearrangeWindowContents()
	{
        // A plc_type outside the three cases below leaves both transforms null when they reach
        // SetAnchor.
        Transform firstAnchorTransform = null, secondAnchorTransform = null;

		switch ((SiemensS7300S7400Driver.PLCType)_siemensS7300S7400Proxy.plc_type)
		{
		    case SiemensS7300S7400Driver.PLCType.S7200: 
                // With rack and slot hidden for S7-200, the first title anchors under the network
                // adapter popup instead of the slot input.
                _slotLabel.gameObject.SetActive(false);
                _slotInput.gameObject.SetActive(false);
                _rackLabel.gameObject.SetActive(false);
                _rackInput.gameObject.SetActive(false);
                firstAnchorTransform = _networkAdapterDD2.transform;
                _writeDiscreteToVMLabel.gameObject.SetActive(true);
                _writeDiscreteToVMDD.gameObject.SetActive(true);
                _writeNumericToVMLabel.gameObject.SetActive(true);
                _writeNumericToVMDD.gameObject.SetActive(true);
                secondAnchorTransform = _writeNumericToVMDD.transform;
		    	break;

		    case SiemensS7300S7400Driver.PLCType.S7300:
                // S7-300 shows rack and slot but disables editing them.
                _slotInput.IsEnabled = false;
                _rackInput.IsEnabled = false;
                _slotLabel.gameObject.SetActive(true);
                _slotInput.gameObject.SetActive(true);
                _rackLabel.gameObject.SetActive(true);
                _rackInput.gameObject.SetActive(true);
                firstAnchorTransform = _slotInput.transform;
                _writeDiscreteToVMLabel.gameObject.SetActive(false);
                _writeDiscreteToVMDD.gameObject.SetActive(false);
                _writeNumericToVMLabel.gameObject.SetActive(false);
                _writeNumericToVMDD.gameObject.SetActive(false);
                secondAnchorTransform = _numericDataTypeDD2.transform;
		    	break;

            case SiemensS7300S7400Driver.PLCType.S7400:
                // S7-400 is the only type whose rack and slot can be edited.
                _slotInput.IsEnabled = true;
                _rackInput.IsEnabled = true;
                _slotLabel.gameObject.SetActive(true);
                _slotInput.gameObject.SetActive(true);
                _rackLabel.gameObject.SetActive(true);
                _rackInput.gameObject.SetActive(true);
                firstAnchorTransform = _slotInput.transform;
                _writeDiscreteToVMLabel.gameObject.SetActive(false);
                _writeDiscreteToVMDD.gameObject.SetActive(false);
                _writeNumericToVMLabel.gameObject.SetActive(false);
                _writeNumericToVMDD.gameObject.SetActive(false);                
                secondAnchorTransform = _numericDataTypeDD2.transform;
		    	break;
		}

        _ioConfigLabel.SetAnchor(firstAnchorTransform);
        _ioConfigLabel.UpdateAnchors();
        _ioPointsLabel.SetAnchor(secondAnchorTransform);
        _ioPointsLabel.UpdateAnchors();
        UpdateAllAnchors();
	}

    void UpdateAllAnchors()
    {
        // Each pass updates every UIRect on this object and its children in one fixed order.
        // Repeating the pass three times lets a rect anchored to one that comes later in that
        // order pick up that rect's new position.
        UIRect[] arr = GetComponentsInChildren<UIRect>();

        foreach(UIRect r in arr) {
            r.UpdateAnchors();
        }

        foreach(UIRect r in arr) {
            r.UpdateAnchors();
        }

        foreach(UIRect r in arr) {
            r.UpdateAnchors();
        }
    }

    public override void Apply()
    {
        // base.Apply stores the hostname, adapter and numeric type before the fields specific to
        // this window.
        base.Apply();
        int slotValue = 0, rackValue = 0;

        // Text that does not parse leaves the stored slot or rack unchanged.
        if (int.TryParse(_slotInput.value, out slotValue)) {
        	_siemensS7300S7400Proxy.slot = slotValue;
        }

        if (int.TryParse(_rackInput.value, out rackValue)) {
        	_siemensS7300S7400Proxy.rack = rackValue;
        }

        _siemensS7300S7400Proxy.plc_type = _plcTypeDD.SelectedIndex;

        // Any index other than 1, including -1 for no selection, stores false.
        WriteDiscreteToVM = _writeDiscreteToVMDD.SelectedIndex;
        WriteNumericToVM = _writeNumericToVMDD.SelectedIndex;
    }

    public override void CheckControls()
    {
    	int result;
        // Each parsed count or offset is written to the proxy at once; a missing control or
        // unparseable text leaves that setting as it was.
        if ((bitInputCountInput != null) 
            && int.TryParse(bitInputCountInput.value, out result)) {
            genericDriverProxy.bit_input_count = result;
        }

        if ((bitOutputCountInput != null) 
            && int.TryParse(bitOutputCountInput.value, out result)) {
            genericDriverProxy.bit_output_count = result;
        }

        if ((numericInputCountInput != null) 
            && int.TryParse(numericInputCountInput.value, out result)) {
            genericDriverProxy.numeric_input_count = result;
        }

        if ((numericOutputCountInput != null) 
            && int.TryParse(numericOutputCountInput.value, out result)) {
            genericDriverProxy.numeric_output_count = result;
        }

        if ((bitInputOffsetInput != null) 
            && int.TryParse(bitInputOffsetInput.value, out result)) {
            genericDriverProxy.bit_input_offset = result;
        }

        if ((bitOutputOffsetInput != null) 
            && int.TryParse(bitOutputOffsetInput.value, out result)) {
            genericDriverProxy.bit_output_offset = result;
        }

        if ((numericInputOffsetInput != null) 
            && int.TryParse(numericInputOffsetInput.value, out result)) {
            genericDriverProxy.numeric_input_offset = result;
        }
            
        if ((numericOutputOffsetInput != null) 
            && int.TryParse(numericOutputOffsetInput.value, out result)) {
            genericDriverProxy.numeric_output_offset = result;
        }

        if (int.TryParse(_slotInput.value, out result)) {
            // The clamped value is written back into the text field only; Apply later stores it in
            // the proxy.
            _slotInput.value = _siemensS7300S7400Proxy.clamp_slot(result).ToString();
        }

        if (int.TryParse(_rackInput.value, out result)) {
            _rackInput.value = _siemensS7300S7400Proxy.clamp_rack(result).ToString();
        }
        base.CheckControls();
    }

    public void PLCTypeChanged()
    {
        // -1 means nothing is selected, so the stored type is kept.
        if (_plcTypeDD.SelectedIndex != -1) {
            _siemensS7300S7400Proxy.plc_type = _plcTypeDD.SelectedIndex;
        }
        // UpdateContents reloads every control from the proxy, so unapplied text in the host, slot
        // and rack fields is replaced before the layout is rearranged.
        UpdateContents();
        RearrangeWindowContents();
    }

    public void WriteDiscreteToVMChanged()
    {
        if (_writeDiscreteToVMDD.SelectedIndex != -1) {
            // Index 1 is Variable Memory; the proxy is updated immediately rather than on Apply.
            _siemensS7300S7400Proxy.write_discrete_to_variable_memory = _writeDiscreteToVMDD.SelectedIndex == 1;
        }
        UpdateContents();
    }

    public void WriteNumericToVMChanged()
    {
        if (_writeNumericToVMDD.SelectedIndex != -1) {
            _siemensS7300S7400Proxy.write_numeric_to_variable_memory = _writeNumericToVMDD.SelectedIndex == 1;
        }
        UpdateContents();
    }

    int WriteDiscreteToVM
    {
        get {
            // Maps the proxy flag to the popup index, 1 for variable memory and 0 for outputs, or
            // -1 when there is no proxy, so no item is selected.
            return _siemensS7300S7400Proxy != null ? (_siemensS7300S7400Proxy.write_discrete_to_variable_memory ? 1 : 0) : -1;
        }

        set {
            if (_siemensS7300S7400Proxy != null) {
                // Only a value of 1 sets the flag; without a proxy the value is dropped.
                _siemensS7300S7400Proxy.write_discrete_to_variable_memory = value == 1;
            }
        }
    }

    int WriteNumericToVM
    {
        get {
            return _siemensS7300S7400Proxy != null ? (_siemensS7300S7400Proxy.write_numeric_to_variable_memory ? 1 : 0) : -1;
        }

        set {
            if (_siemensS7300S7400Proxy != null) {
                _siemensS7300S7400Proxy.write_numeric_to_variable_memory = value == 1;
            }
        }
    }
}
