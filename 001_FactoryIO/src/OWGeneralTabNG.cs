/*
 * General options tab that maps camera and language settings to values the widgets bind to:
 * sensitivity halved for the slider, inversion packed into 0–3, and language as an index into the
 * manager's Keys. Awake creates the proxies, fills the inversion dropdown with four keys and the
 * language dropdown from LanguageKeys, and subscribes to LanguagesLoaded so the language list is
 * rebuilt; OnDestroy unsubscribes. DefaultClicked resets both the camera and the language.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class OWGeneralTabNG : ContentWindowNG
{
    public float LookSensivitySliderValue
    {
        // The slider shows half the camera value. A sensitivity of 3 shows as 1.5, and a slider
        // value of 0.5 stores 1. Without a proxy it reads 0.
        get => _cameraProxy != null ? _cameraProxy.look_sensitivity * 0.5f : 0;
        set
        {
            if (_cameraProxy != null)
                _cameraProxy.look_sensitivity = value * 2f;
        }
    }

    /// <summary>
    /// X inversion adds 1 and Y inversion adds 2, so Y only reads 2 and both read 3. It reads -1
    /// without a proxy.
    /// </summary>
    public int LookInvertedValue
    {
        get
        {
            if (_cameraProxy != null)
            {
                var x = _cameraProxy.look_invert_x ? 1 : 0;
                var y = _cameraProxy.look_invert_y ? 2 : 0;
                return x + y;
            }

            return -1;
        }
        set
        {
            if (_cameraProxy != null)
            {
                // Only 1 and 3 set X, and only 2 and 3 set Y; 0 or any other value clears both.
                _cameraProxy.look_invert_x = (value == 1 || value == 3);
                _cameraProxy.look_invert_y = (value == 2 || value == 3);
            }
        }
    }

    /// <summary>
    /// Reads the position of the current language in Keys, or 0 when it is not found or there is no
    /// proxy. An index outside Keys is stored as "en".
    /// </summary>
    public int LanguageValue
    {
        get
        {
            if (_localizationProxy != null)
            {
                for (int i = 0; i < _localizationManager.Keys.Length; i++)
                {
                    if (_localizationManager.Keys[i] == _localizationProxy.language)
                        return i;
                }

                return 0;
            }

            return 0;
        }
        set
        {
            if (_localizationProxy != null)
            {
                if (value >= 0 && value < _localizationManager.Keys.Length)
                {
                    _localizationProxy.language = _localizationManager.Keys[value];
                }
                else
                {
                    _localizationProxy.language = "en";
                }
            }
        }
    }

    private UIPopupList _lookInvertDD;
    private UIPopupList _languageDD;
    private FactoryIO.Scripting.CameraProxy _cameraProxy;
    private FactoryIO.Scripting.AppProxy _appProxy;
    private LocalizationProxy _localizationProxy;
    private LocalizationManager _localizationManager;

    protected override void Awake()
    {
        base.Awake();

        var scripting = GameObject.FindWithTag("Scripting");
        _localizationManager = scripting.GetComponent<LocalizationManager>();
        _cameraProxy = new FactoryIO.Scripting.CameraProxy(scripting.GetComponent<global::FactoryIO.Scripting.CameraManager>());
        _appProxy = new FactoryIO.Scripting.AppProxy(scripting.GetComponent<FactoryIO.Scripting.App>());
        _localizationProxy = new LocalizationProxy(_localizationManager);
        _localizationManager.LanguagesLoaded += OnLanguagesLoaded;
        _lookInvertDD = transform.Find("LookInvertDD").GetComponent<UIPopupList>();
        _languageDD = transform.Find("LanguageDD").GetComponent<UIPopupList>();
        
        // Set up invert DD
        _lookInvertDD.items.Clear();
        // This order matches the 0–3 encoding of LookInvertedValue: off, X only, Y only, both.
        _lookInvertDD.items.Add("$MM_OptionsWindow_GENERAL_LOOK_INVERT_Off");
        _lookInvertDD.items.Add("$MM_OptionsWindow_GENERAL_LOOK_INVERT_OnlyX");
        _lookInvertDD.items.Add("$MM_OptionsWindow_GENERAL_LOOK_INVERT_OnlyY");
        _lookInvertDD.items.Add("$MM_OptionsWindow_GENERAL_LOOK_INVERT_Both");

        string[] languageKeys = _localizationManager.LanguageKeys;

        _languageDD.items.Clear();
        for (int i = 0; i < languageKeys.Length; i++)
        {
            _languageDD.items.Add(languageKeys[i]);
        }
    }

    /// <summary>
    /// Replaces the dropdown items with the sender's current language keys.
    /// </summary>
    private void OnLanguagesLoaded(LocalizationManager sender)
    {
        _languageDD.items.Clear();
        for (int i = 0; i < sender.LanguageKeys.Length; i++)
        {
            _languageDD.items.Add(sender.LanguageKeys[i]);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Unity's boolean check skips the unsubscription when the manager has already been
        // destroyed.
        if (_localizationManager)
        {
            _localizationManager.LanguagesLoaded -= OnLanguagesLoaded;
        }
    }

    public void DefaultClicked()
    {
        _cameraProxy.set_default();
        _localizationProxy.set_default();
    }
}
