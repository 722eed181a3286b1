/*
 * Settings panel for the MicroLogix driver, adding model and firmware dropdowns to the
 * Allen-Bradley settings. UpdateContents and Apply map these dropdowns to the MicroLogix proxy.
 * ConfigWindowContents then shows or hides the firmware row for the chosen model and re-anchors
 * the hostname label.
 */
using System;
using UnityEngine;
using FactoryIO.Scripting;

public sealed class AllenBradleyMicroLogixPropertiesNG : AllenBradleyPropertiesNG
{
	private AllenBradleyMicroLogixProxy _allenBradleyMicroLogixProxy;
	
	private UIPopupList _modelDD;
	private UILabel _firmwareLabel;
	private UIPopupList _firmwareDD;
	private UILabel _hostnameLabel;

	protected override void Awake()
	{
		_allenBradleyMicroLogixProxy = new AllenBradleyMicroLogixProxy(DriverManager.Instance.AllenBradleyMicroLogix);
		// This is the same object as the MicroLogix proxy, set before base.Awake so the base
		// classes pick it up.
		allenBradleyProxy = _allenBradleyMicroLogixProxy;
		
		base.Awake();
		
		_modelDD = transform.Find("ModelDD").GetComponent<UIPopupList>();
		_firmwareLabel = transform.Find("FirmwareLabel").GetComponent<UILabel>();
		_firmwareDD = transform.Find("FirmwareDD").GetComponent<UIPopupList>();
		_hostnameLabel = transform.Find("HostnameLabel").GetComponent<UILabel>();
		
		var values = Enum.GetValues(typeof(AllenBradleyMicroLogixDriver.Model));
		_modelDD.items.Clear();
		// Dropdown index i is the Model enum value i, shown through the localization key
		// "$DW_AllenBradley_" plus the enum name.
		for (int i = 0; i < values.Length; i++)
			_modelDD.items.Add("$DW_AllenBradley_" + (AllenBradleyMicroLogixDriver.Model)i);
		
		_firmwareDD.items.Clear();
		// Index 0 means firmware later than 3 and index 1 means 3 or earlier, matching the bool
		// mapping in UpdateContents and Apply.
		_firmwareDD.items.Add("$DW_AllenBradley_Firmware_LaterThan3");
		_firmwareDD.items.Add("$DW_AllenBradley_Firmware_3");
	}

	public override void UpdateContents()
	{
		base.UpdateContents();

		_modelDD.SelectedIndex = _allenBradleyMicroLogixProxy.plc_model;
		_firmwareDD.SelectedIndex = _allenBradleyMicroLogixProxy.firmware_3_or_earlier ? 1 : 0;

		ConfigWindowContents();
	}

	public override void Apply()
	{
		base.Apply();
		
		_allenBradleyMicroLogixProxy.plc_model = _modelDD.SelectedIndex;
		_allenBradleyMicroLogixProxy.firmware_3_or_earlier = _firmwareDD.SelectedIndex == 1;
	}

	public void ModelChanged()
	{
		ConfigWindowContents();
	}
	
	private void ConfigWindowContents()
	{
		if (!awoke)
			return;
		
		Transform hostnameLabelTransform = _modelDD.transform;
		// Model 0 keeps the firmware row and anchors the hostname label to the firmware dropdown.
		// Model 1 hides the row and anchors the label to the model dropdown. Any other index
		// anchors it to the model dropdown and leaves the row as it was.
		switch (_modelDD.SelectedIndex)
		{
			case 0:
				_firmwareLabel.gameObject.SetActive(true);
				_firmwareDD.gameObject.SetActive(true);
				hostnameLabelTransform = _firmwareDD.transform;
				break;
			case 1:
				_firmwareLabel.gameObject.SetActive(false);
				_firmwareDD.gameObject.SetActive(false);
				hostnameLabelTransform = _modelDD.transform;
				break;
		}

		_hostnameLabel.SetAnchor(hostnameLabelTransform);
		_hostnameLabel.topAnchor.absolute = -20;
		_hostnameLabel.bottomAnchor.absolute = -34;
		_hostnameLabel.UpdateAnchors();
		
		UpdateAllAnchors();
	}

	private void UpdateAllAnchors()
	{
		var uiRects = GetComponentsInChildren<UIRect>();
		foreach (var uiRect in uiRects)
			uiRect.UpdateAnchors();
		// Repeating the pass lets rects anchored to rects that update later in the list pick up
		// their final positions.
		foreach (var uiRect in uiRects)
			uiRect.UpdateAnchors();
		foreach (var uiRect in uiRects)
			uiRect.UpdateAnchors();
	}
}
