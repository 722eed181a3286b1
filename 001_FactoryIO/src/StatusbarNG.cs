/*
 * Builds the status bar line that shows the application name, version, a license suffix and the
 * current scene name, next to the current driver's name with connected and warning icons. Awake
 * collects the proxies, the two windows and the child widgets, then subscribes to scene, driver,
 * license and language events. Every handler ends in UpdateProperties or
 * UpdateCurrentDriverlLabel, which rewrite the labels from the proxies' current state. A
 * driver-label change only raises _updateUiRects, and the next Update re-fits the colliders and
 * anchors of the driver container. OnDestroy removes the same subscriptions.
 */
using System;
using FactoryIO.Scripting;
using UnityEngine;

public class StatusbarNG : MonoBehaviour {

	/// <summary>
	/// Hex colour codes placed inside the NGUI "[code]...[-]" colour markup that wraps the license
	/// suffix built in UpdateSceneLabel.
	/// </summary>
	private const string noLicenseColorFormat = "FFFFFF";
	private const string trialLicenseColorFormat = "FFFFFF";
	private const string demoLicenseColorFormat = "7B9E00";
	private const string betaLicenseColorFormat = "7B9E00";

	public float lowPerformanceUpTime = 5;

	private SceneProxy _sceneProxy = null;
	private AppProxy _appProxy = null;
	private LicenseProxy _licenseProxy = null;
	private LocalizationProxy _localizationProxy = null;
	private DriversProxy _driversProxy = null;
	private GenericDriverProxy _currentDriverProxy = null;
	private DriverWindowNG _driverWindow = null;
	private OptionsWindowNG _optionsWindow = null;

	private Transform _currentDriverContainer = null;
	private UILabel _sceneNameLabel = null;
	private UIButton _sceneNameButton = null;
	private UILabel _currentDriverLabel = null;
	private UISprite _driverConnectedSprite = null;
	private UISprite _driverWarningSprite = null;
	private Color[] _performanceColors;

	private bool _updateUiRects = false;

	/// <summary>
	/// Every lookup below dereferences its result right away, so a missing "Scripting" tag, window
	/// or child name throws here. Start's first UpdateProperties needs all of these fields filled
	/// first.
	/// </summary>
	void Awake() {
		GameObject scripting = GameObject.FindWithTag( "Scripting" );
		this._sceneProxy = new SceneProxy(scripting.GetComponent<Scene>());
		this._appProxy = new AppProxy(scripting.GetComponent<App>());
		this._localizationProxy = new LocalizationProxy(scripting.GetComponent<LocalizationManager>());
		this._licenseProxy = new LicenseProxy(scripting.GetComponent<License>());
		this._driversProxy = new DriversProxy(DriverManager.Instance);

		this._driverWindow = GameObject.Find("DriverWindow").GetComponent<DriverWindowNG>();
		this._optionsWindow = GameObject.Find("OptionsWindow").GetComponent<OptionsWindowNG>();

		Transform SceneNameContainer = this.transform.Find("SceneNameContainer");
		this._sceneNameLabel = SceneNameContainer.Find("SceneNameLabel").GetComponent<UILabel>();
		this._sceneNameButton = SceneNameContainer.Find("Button").GetComponent<UIButton>();

		this._currentDriverContainer = this.transform.Find("CurrentDriverContainer");
		this._currentDriverLabel = this._currentDriverContainer.Find("CurrentDriverLabel").GetComponent<UILabel>();
		this._driverConnectedSprite = this._currentDriverContainer.Find("ConnectedSprite").GetComponent<UISprite>();
		this._driverWarningSprite = this._currentDriverContainer.Find("WarningSprite").GetComponent<UISprite>();

		// Driver selection and driver status both go to the same refresh. Scene, license and
		// language changes refresh both labels, because the scene label text depends on the
		// license and the driver, and localization touches both.
		this._sceneProxy.register_in_current_savedscene_changed(UpdateSceneLabel);
		DriverManager.Instance.DriverChanged += UpdateCurrentDriverlLabel;
		DriverManager.Instance.DriverStatusChanged += UpdateCurrentDriverlLabel;
		this._licenseProxy.register_on_license_changed(OnLicenseChanged);
		this._localizationProxy.register_in_language_changed(OnLanguageChanged);
	}

	void Start() {
		this.UpdateProperties();
		this._updateUiRects = true;
	}

	void Update() {
		// The flag is raised by UpdateCurrentDriverlLabel and by Start, so several changes in one
		// frame cost a single relayout. Passing true includes the connected and warning sprites
		// while they are inactive, so their colliders and anchors are correct when they are next
		// shown.
		if(this._updateUiRects) {
			foreach(var widget in this._currentDriverContainer.GetComponentsInChildren<UIWidget>(true)) {
				widget.ResizeCollider();
				widget.UpdateAnchors();
			}
			_updateUiRects = false;
		}
	}

	/// <summary>
	/// Each subscription made in Awake is removed here. The DriverManager ones are skipped when
	/// Instance tests false, since both lines dereference it.
	/// </summary>
	void OnDestroy() {
		this._sceneProxy.unregister_from_current_savedscene_changed(UpdateSceneLabel);
		this._licenseProxy.unregister_on_license_changed(OnLicenseChanged);
		this._localizationProxy.unregister_from_language_changed(OnLanguageChanged);
		if(DriverManager.Instance) {
			DriverManager.Instance.DriverChanged -= UpdateCurrentDriverlLabel;
			DriverManager.Instance.DriverStatusChanged -= UpdateCurrentDriverlLabel;
		}
	}

	/// <summary>
	/// Builds the suffix from the license state, then passes the app name, version, suffix and
	/// scene name to the "$SB_SCENENAME" localized format.
	/// </summary>
	public void UpdateSceneLabel() {
		string suffix = String.Empty;

		// Example: with a license whose lic_type is not "Trial" and whose edition is "X", the
		// suffix is " - X Edition". With no license, the suffix is the coloured no-license text.
		if(this._licenseProxy.has_license) {
			if(this._licenseProxy.lic_type == "Trial") {
				suffix = String.Format(" [{0}]Ultimate Edition ({1})[-] ",trialLicenseColorFormat,Localization.Get("$SB_TRIALLICENSE"));
			} else if(this._licenseProxy.edition == "-") {
				// An edition of "-" gives a suffix only while the current driver index is 1. In
				// every other case it leaves the suffix empty.
				if(this._driversProxy.current_index == 1)
					suffix = String.Format(" - {0} Edition",Localization.Get("$DW_DRIVER_Open"));
			} else {
				suffix = String.Format(" - {0} Edition",this._licenseProxy.edition);
			}
		} else {
			suffix = String.Format(" [{0}]({1})[-] ",noLicenseColorFormat,Localization.Get("$SB_NOLICENSE"));
		}

		// When there is no current scene info, the localized new-scene text is shown instead of a
		// name.
		string sceneName = this._sceneProxy.get_current_scene_info()?.Name ?? Localization.Get("$SB_NEWSCENE");

		this._sceneNameLabel.text = Localization.Format("$SB_SCENENAME",this._appProxy.name,this._appProxy.version,suffix,sceneName);
		// The button is clickable under the same condition that SceneNameClicked checks. Anchors
		// are refreshed because the label text, and so its width, has just changed.
		this._sceneNameButton.isEnabled = !this._licenseProxy.has_license || this._licenseProxy.lic_type == "Trial";
		this._sceneNameButton.GetComponent<UIRect>().UpdateAnchors();
	}

	/// <summary>
	/// Takes a Scene argument so it can serve as the scene-changed handler. It ignores the argument
	/// and refreshes both labels.
	/// </summary>
	private void UpdateSceneLabel(Scene scene) {
		UpdateProperties();
	}

	private void OnLicenseChanged(object sender, LicenseEventArgs e) {
		UpdateProperties();
	}

	private void OnLanguageChanged(LocalizationManager sender) {
		UpdateProperties();
	}

	private void UpdateProperties() {
		UpdateSceneLabel();
		UpdateCurrentDriverlLabel();
	}

	/// <summary>
	/// Starts from the localized "None" name with no connection and no error. An index that matches
	/// no case keeps those defaults and hides both icons.
	/// </summary>
	private void UpdateCurrentDriverlLabel() {
		string driverName = Localization.Get("$DW_DRIVER_None");
		bool isConnected = false, hasError = false;

		switch(this._driversProxy.current_index) {
			// This case reads two devices: it counts as connected if either one is connected, and
			// as failing if either one reports an error.
			case 6:
				driverName = Localization.Get("$DW_DRIVER_Advantech4704and4750");
				isConnected = this._driversProxy.advantech_4750.connected || this._driversProxy.advantech_4704.connected;
				hasError = this._driversProxy.advantech_4750.has_error || this._driversProxy.advantech_4704.has_error;
				break;
			case 32768:
				driverName = Localization.Get("$DW_DRIVER_AllenBradleyLogix5000");
				isConnected = this._driversProxy.allen_bradley_logix5000.connected;
				hasError = this._driversProxy.allen_bradley_logix5000.has_error;
				break;
			case 65536:
				driverName = Localization.Get("$DW_DRIVER_AllenBradleyMicro800");
				isConnected = this._driversProxy.allen_bradley_micro800.connected;
				hasError = this._driversProxy.allen_bradley_micro800.has_error;
				break;
			case 131072:
				driverName = Localization.Get("$DW_DRIVER_AllenBradleyMicroLogix");
				isConnected = this._driversProxy.allen_bradley_micrologix.connected;
				hasError = this._driversProxy.allen_bradley_micrologix.has_error;
				break;
			case 262144:
				driverName = Localization.Get("$DW_DRIVER_AllenBradleySLC5");
				isConnected = this._driversProxy.allen_bradley_slc5.connected;
				hasError = this._driversProxy.allen_bradley_slc5.has_error;
				break;
			// For the two server-style entries (16 and 32), the name is put into a format together
			// with a localized started or not-started word taken from the driver's started flag.
			case 16:
				driverName = String.Format(Localization.Get("$SB_SERVERDRIVER_FORMAT"),Localization.Get("$DW_DRIVER_Automgen"),this._driversProxy.automgen.started?Localization.Get("$SB_SERVERDRIVER_STARTED"):Localization.Get("$SB_SERVERDRIVER_NOTSTARTED"));
				isConnected = this._driversProxy.automgen.connected;
				hasError = this._driversProxy.automgen.has_error;
				break;
			case 524288:
				driverName = Localization.Get("$DW_DRIVER_ControlIO");
				isConnected = this._driversProxy.controlio.connected;
				hasError = this._driversProxy.controlio.has_error;
				break;
			case 8:
				driverName = Localization.Get("$DW_DRIVER_DORRERIX");
				isConnected = this._driversProxy.dorrerix.connected;
				hasError = this._driversProxy.dorrerix.has_error;
				break;
			case 64:
				driverName = Localization.Get("$DW_DRIVER_ModbusTCPClient");
				isConnected = this._driversProxy.modbustcp_client.connected;
				hasError = this._driversProxy.modbustcp_client.has_error;
				break;
			case 32:
				driverName = String.Format(Localization.Get("$SB_SERVERDRIVER_FORMAT"),Localization.Get("$DW_DRIVER_ModbusTCPServer"),this._driversProxy.modbustcp_server.started?Localization.Get("$SB_SERVERDRIVER_STARTED"):Localization.Get("$SB_SERVERDRIVER_NOTSTARTED"));
				isConnected = this._driversProxy.modbustcp_server.connected;
				hasError = this._driversProxy.modbustcp_server.has_error;
				break;
			case 16384:
				driverName = Localization.Get("$DW_DRIVER_OPCClientDA");
				isConnected = this._driversProxy.opc_client.connected;
				hasError = this._driversProxy.opc_client.has_error;
				break;
			case 384:
				driverName = Localization.Get("$DW_DRIVER_SiemensLOGOTCP");
				isConnected = this._driversProxy.siemens_logo.connected;
				hasError = this._driversProxy.siemens_logo.has_error;
				break;
			case 1536:
				driverName = Localization.Get("$DW_DRIVER_SiemensS7300S7400TCP");
				isConnected = this._driversProxy.siemens_s7300_s7400.connected;
				hasError = this._driversProxy.siemens_s7300_s7400.has_error;
				break;
			case 6144:
				driverName = Localization.Get("$DW_DRIVER_SiemensS71200S71500TCP");
				isConnected = this._driversProxy.siemens_s71200_s71500.connected;
				hasError = this._driversProxy.siemens_s71200_s71500.has_error;
				break;
			case 8192:
				driverName = Localization.Get("$DW_DRIVER_SiemensS7PLCSIM");
				isConnected = this._driversProxy.siemens_s7plcsim.connected;
				hasError = this._driversProxy.siemens_s7plcsim.has_error;
				break;
		}

		this._currentDriverLabel.text = driverName;

		this._driverConnectedSprite.gameObject.SetActive(isConnected);
		// The warning icon shows only for an error without a connection, so a connected driver
		// shows the connected icon even when has_error is set.
		this._driverWarningSprite.gameObject.SetActive(!isConnected & hasError);
		this._updateUiRects = true;
	}

	public void CurrentDriverClicked() {
		this._driverWindow.Show();
	}

	/// <summary>
	/// Opens the options window at content 5. Like the scene-name button's enabled state, it acts
	/// only without a license or with a "Trial" license.
	/// </summary>
	public void SceneNameClicked() {
		// Only for demo mode
		if(!this._licenseProxy.has_license || this._licenseProxy.lic_type == "Trial") {
			this._optionsWindow.Show();
			this._optionsWindow.OpenContent(5);
		}
	}

}
