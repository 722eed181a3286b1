/*
 * Runs the video options panel. The dropdowns and toggle edit a pending VideoOptions copy. Apply
 * hands that copy, with a snapshot of the live Video settings, to an ActionReverter built around
 * ApplyOptions. The reverter's events drive a confirmation window where Yes keeps and No reverts,
 * and after a revert the pending copy is reloaded from Video. UpdateButtons enables Apply only
 * while pending differs from live, and Default only while pending differs from the defaults.
 * Screen-resize events from Video, subscribed while enabled, resync the pending copy and the
 * resolution list.
 */
using System;
using FactoryIO.Scripting;
using UnityEngine;

public class OWVideoTabNG : ContentWindowNG
{
    #region PrivateVars

    private Video            _video;
    private UIPopupList      _resolutionDD;
    private UIPopupList      _displayModeDD;
    private UIPopupList      _qualityDD;
    private UILabel          _resolutionWarningLabel;
    private UIButton         _applyButton;
    private UIButton         _defaultButton;
    private ConfirmationWindowNG  _confirmationWindow;
    /// <summary>
    /// Given ApplyOptions as its apply action; its countdown and revert events are wired in Awake.
    /// </summary>
    private ActionReverter<VideoOptions> _optionChanger;

    /// <summary>
    /// Pending choices edited by the properties; VideoOptions is a struct, so every assignment
    /// copies it.
    /// </summary>
    private VideoOptions     _options;
    private VideoOptions     _defaultOptions;

    #endregion

    #region Private

    // Returns true if the resolution changed meaning the screen needs to resize.
    private bool ApplyOptions(VideoOptions options)
    {
        // Example: a maximized window, a windowed target and a new resolution give true & (!true
        // || false) = false, so no resize is reported while maximized unless the target is
        // fullscreen.
        bool screenResized = options.Resolution != _video.Resolution || options.Fullscreen != _video.Fullscreen;
        screenResized &= !_video.Maximized || options.Fullscreen;

        _video.Resolution   = options.Resolution;
        _video.Fullscreen   = options.Fullscreen;
        _video.Quality      = options.Quality;
        _video.VSync        = options.VSync;

        return screenResized;
    }

    private VideoOptions GetOptions()
    {
        // Snapshot of the live settings, compared with _options to detect pending changes.
        return new VideoOptions
        {
            Resolution  = _video.Resolution, 
            Fullscreen  = _video.Fullscreen, 
            Quality     = _video.Quality, 
            VSync       = _video.VSync
        };
    }

    #endregion

    #region Inherited

    protected override void Awake()
    {
        base.Awake();

        _confirmationWindow             = GameObject.Find("ConfirmationWindow").GetComponent<ConfirmationWindowNG>();        
        _video                          = GameObject.FindWithTag("Scripting").GetComponent<Video>();
        _optionChanger                  = new ActionReverter<VideoOptions>(this, ApplyOptions);
        _optionChanger.RevertCountdownStarted   += () =>
        {
            _confirmationWindow.SetNewWindow(
                Localization.Get("$MM_ConfirmationWindow_VIDEO_TITLE"),
                Localization.Get("$MM_ConfirmationWindow_VIDEO_DESCR"),
                Localization.Get("$MM_ConfirmationWindow_VIDEO_YES"),
                Localization.Get("$MM_ConfirmationWindow_VIDEO_NO"));
            _confirmationWindow.onYes = _optionChanger.Keep;
            _confirmationWindow.onNo = _optionChanger.Revert;
            _confirmationWindow.Show();
        };
        _optionChanger.RevertSecondsRemaining   += (int s) =>
        {
            // Each countdown tick reformats the description with the number of seconds left.
            _confirmationWindow.ContentText = String.Format(Localization.Get("$MM_ConfirmationWindow_VIDEO_DESCR"), s);
        };
        _optionChanger.RevertExecuted           += () =>
        {
            _confirmationWindow.Hide();
            // After a revert the live settings are back in force, so the pending copy is reloaded
            // to match them.
            _options    = GetOptions();
            UpdateButtons();
        };

        _resolutionDD                   = transform.Find("ResolutionDD").GetComponent<UIPopupList>();
        _displayModeDD                  = transform.Find("DisplayModeDD").GetComponent<UIPopupList>();
        _qualityDD                      = transform.Find("QualityDD").GetComponent<UIPopupList>();
        _resolutionWarningLabel         = transform.Find("ResolutionWarningLabel").GetComponent<UILabel>();
        _applyButton                    = transform.Find("ApplyButton").GetComponent<UIButton>();
        _defaultButton                  = transform.Find("DefaultButton").GetComponent<UIButton>();

        _resolutionDD.items.Clear();
        foreach(var resolution in _video.Resolutions)
        {
            // Each entry's index matches its position in _video.Resolutions, which ResolutionValue
            // relies on.
            _resolutionDD.items.Add($"{resolution.x} x {resolution.y}");
        }

        _displayModeDD.items.Clear();
        // Order matters: index 0 is fullscreen and index 1 is window, as DisplayModeValue maps
        // them.
        _displayModeDD.items.Add("$MM_OptionsWindow_VIDEO_FULLSCREEN");
        _displayModeDD.items.Add("$MM_OptionsWindow_VIDEO_WINDOW");

        _qualityDD.items.Clear();
        // QualityValue stores the selected index of this list unchanged as the quality value.
        _qualityDD.items.Add("$MM_OptionsWindow_VIDEO_QUALITY_VERYLOW");
        _qualityDD.items.Add("$MM_OptionsWindow_VIDEO_QUALITY_LOW");
        _qualityDD.items.Add("$MM_OptionsWindow_VIDEO_QUALITY_MEDIUM");
        _qualityDD.items.Add("$MM_OptionsWindow_VIDEO_QUALITY_HIGH");
        _qualityDD.items.Add("$MM_OptionsWindow_VIDEO_QUALITY_VERYHIGH");
        _defaultOptions = new VideoOptions
        {
            Resolution = new Vector2Int((int)(Display.main.systemWidth * 0.8f), (int)(Display.main.systemHeight * 0.8f)),
            Fullscreen = false,
            Quality    = Array.IndexOf(QualitySettings.names, "Medium"),
            VSync      = 0
        };
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Subscribed while enabled and removed in OnDisable, so resize events update only a
        // visible tab.
        _video.ScreenResized += OnScreenResized;
        _options        = GetOptions();
        ConfigResolutionOption();
        UpdateButtons();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        if(_video != null)
        {
            _video.ScreenResized -= OnScreenResized;
        }
    }

    private void UpdateButtons()
    {
        // VideoOptions does not override Equals, so struct equality compares all four fields.
        _applyButton.isEnabled = !_options.Equals(GetOptions());
        _defaultButton.isEnabled = !_options.Equals(_defaultOptions);
    }

    private void OnScreenResized()
    {
        _options = GetOptions();
        ConfigResolutionOption();
        UpdateButtons();
    }

    private void ConfigResolutionOption()
    {
        // While the window is maximized the resolution cannot be chosen and the warning is shown.
        _resolutionDD.GetComponent<UIButton>().isEnabled = !_video.Maximized;
        _resolutionWarningLabel.gameObject.SetActive(_video.Maximized);
        _video.UpdateResolutions();
        // Only the pending resolution is reset to the live one; the other pending choices stay as
        // they were.
        _options.Resolution = _video.Resolution;
        _resolutionDD.items.Clear();
        foreach(var resolution in _video.Resolutions)
        {
            _resolutionDD.items.Add($"{resolution.x} x {resolution.y}");
        }
    }

    #endregion

    #region Public

    public int ResolutionValue
    {
        get
        {
            // Returns -1 when the pending resolution is not in the list.
            return Array.IndexOf(_video.Resolutions, _options.Resolution);
        }
        set
        {
            // Ignored in the editor and for out-of-range indices, but the buttons are still
            // refreshed.
            if (!Application.isEditor && value >= 0 && value < _video.Resolutions.Length)
            {
                _options.Resolution = _video.Resolutions[value];
            }
            UpdateButtons();
        }
    }

    public int DisplayModeValue
    {        
        get 
        { 
            return !_options.Fullscreen ? 1 : 0; 
        }
        set
        {
            _options.Fullscreen = value == 0;
            UpdateButtons();
        }
    }

    public int QualityValue
    {
        get
        {
            return _options.Quality;
        }
        set
        {
            _options.Quality = value;
            UpdateButtons();
        }
    }

    public bool VSyncValue
    {
        get
        {
            return _options.VSync == 1;
        }
        set
        {
            _options.VSync = value ? 1 : 0;
            UpdateButtons();
        }
    }

    public void ApplyClicked()
    {
        // Passes the pending options together with a snapshot of the live ones.
        _optionChanger.Apply(_options, GetOptions());
        UpdateButtons();
    }

    public void DefaultClicked()
    {
        // Only stages the defaults; nothing changes until Apply is clicked.
        _options = _defaultOptions;
        UpdateButtons();
    }

    #endregion

    private struct VideoOptions
    {
        public Vector2Int Resolution;
        public bool       Fullscreen;
        public int        Quality;
        public int        VSync;
    }
}
