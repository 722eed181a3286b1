/*
 * Drives the welcome window's updater panel. It reads the UI proxy's updater flags and the
 * context's UpdateInfo to pick the status text and the label of its single action button. Button
 * clicks become proxy calls to cancel, install, download or refresh the feed, with a confirmation
 * window before cancel and install. SetContext must run before UpdateContents or any callback,
 * since they all read the context and proxies. Progress and completion callbacks redraw through
 * ConfigUpdateContainer, and completion raises an attention flag that the context is told to show.
 */
using UnityEngine;
using FactoryIO.Scripting;

public class WMUpdaterContentsNG : ContentWindowNG
{
    private WelcomeWindowNG _context;
    private UIProxy _uiProxy;
    private AppProxy _appProxy;
    private ConfirmationWindowNG _confirmationWindow;
    private UILabel _contentLabel;
    private UIButton _updateButton;
    private UIButton _releaseNotesButton;
    private UILabel _updateButtonLabel;
    private bool _gotAttention;
    private bool _needsAttention;

    protected override void Awake()
    {
        base.Awake();
        _contentLabel = transform.Find("ContentLabelWidget/ContentLabel").GetComponent<UILabel>();
        _releaseNotesButton = transform.Find("ReleaseNotesWidget/Button").GetComponent<UIButton>();
        _updateButton = transform.Find("UpdateButton").GetComponent<UIButton>();
        _updateButtonLabel = _updateButton.transform.Find("Label").GetComponent<UILabel>();
    }

    public void SetContext(WelcomeWindowNG context, UIProxy uiProxy, AppProxy appProxy, ConfirmationWindowNG confirmationWindow)
    {
        Initialize();
        _context = context;
        _uiProxy = uiProxy;
        _appProxy = appProxy;
        _confirmationWindow = confirmationWindow;
    }

    public override void UpdateContents()
    {
        base.UpdateContents();
        ConfigUpdateContainer(0);
    }

    /// <summary>
    /// Checks state in priority order: downloading, ready to install, update available, feed
    /// retrieved, then no connection. For example, a progress of 42 while downloading puts "42"
    /// into the progress text. The no-connection branch leaves the button label as it was.
    /// </summary>
    void ConfigUpdateContainer(int progress)
    {
        if (_uiProxy.updater_is_downloading)
        {
            _contentLabel.text = string.Format(Localization.Get("$MM_WelcomeWindow_UPDATER_DownloadProgress"), progress.ToString());
            _updateButtonLabel.text = Localization.Get("$MM_WelcomeWindow_UPDATER_Button_CANCEL");
        }
        else if (_uiProxy.updater_ready_to_install)
        {
            _contentLabel.text = Localization.Get("$MM_WelcomeWindow_UPDATER_DownloadCompleted");
            _updateButtonLabel.text = Localization.Get("$MM_WelcomeWindow_UPDATER_Button_INSTALL");
        }
        else if (_context.UpdateInfo != null)
        {
            _contentLabel.text = string.Format("{0} {1}", _context.UpdateInfo.Description, string.Format(Localization.Get("$MM_WelcomeWindow_UPDATER_CurrentInstalledVersion"), _appProxy.version));
            _updateButtonLabel.text = Localization.Get("$MM_WelcomeWindow_UPDATER_Button_DOWNLOAD");
        }
        else if (_uiProxy.feed_successfully_retrieved)
        {
            _contentLabel.text = string.Format("{0} {1}", Localization.Get("$MM_WelcomeWindow_UPDATER_UpToDate"), string.Format(Localization.Get("$MM_WelcomeWindow_UPDATER_CurrentInstalledVersion"), _appProxy.version));
            _updateButtonLabel.text = Localization.Get("$MM_WelcomeWindow_UPDATER_Button_CHECKUPDATE");
        }
        else
            _contentLabel.text = string.Format(Localization.Get("$MM_WelcomeWindow_UPDATER_NOCONNECTION"));

        // The release notes widget and the update button are both shown only when UpdateInfo
        // exists, so in the up-to-date and no-connection states the button stays hidden whatever
        // its label says.
        _releaseNotesButton.transform.parent.gameObject.SetActive(_context.UpdateInfo != null);
        _updateButton.gameObject.SetActive(_context.UpdateInfo != null);
    }

    public void OnUpdateDownloadProgressChanged(int progress)
    {
        ConfigUpdateContainer(progress);
    }

    public void OnUpdateDownloaded()
    {
        ConfigUpdateContainer(100);
        // The latch is cleared first, so the completion notice can raise attention even after an
        // earlier click set it.
        _gotAttention = false;
        NeedsAttention = true;
        _context.UpdateUIWelcomeNeedsAttention();
    }

    public void UpdateClicked()
    {
        Debug.Log("update clicked");
        if (_uiProxy.updater_is_downloading)
        {
            _confirmationWindow.SetNewWindow(Localization.Get("$MM_WelcomeWindow_UPDATER_CW_CANCEL_TITLE"), Localization.Get("$MM_WelcomeWindow_UPDATER_CW_CANCEL_DESCR"), Localization.Get("$MM_WelcomeWindow_UPDATER_CW_YES"), Localization.Get("$MM_WelcomeWindow_UPDATER_CW_NO"));
            // Assigning with = drops any handlers left from an earlier confirmation before the +=
            // adds the redraw, which resets the panel to progress 0 after cancelling.
            _confirmationWindow.onYes = () => { _uiProxy.cancel_update_download(); };
            _confirmationWindow.onYes += () => { OnUpdateDownloadProgressChanged(0); };
            _confirmationWindow.Show();
        }
        else if (_uiProxy.updater_ready_to_install)
        {
            _confirmationWindow.SetNewWindow(Localization.Get("$MM_WelcomeWindow_UPDATER_CW_INSTALL_TITLE"), Localization.Get("$MM_WelcomeWindow_UPDATER_CW_INSTALL_DESCR"), Localization.Get("$MM_WelcomeWindow_UPDATER_CW_YES"), Localization.Get("$MM_WelcomeWindow_UPDATER_CW_NO"));
            _confirmationWindow.onYes = () => { _uiProxy.run_update_installer(); };
            _confirmationWindow.Show();
        }
        else if (_context.UpdateInfo != null)
        {
            _uiProxy.download_update_installer(_context.UpdateInfo.InstallerUri);
        }
        else
        {
            _uiProxy.update_feed();
        }
        // Clearing the flag here also sets the latch, so later attempts to raise attention are
        // ignored until OnUpdateDownloaded clears it again.
        NeedsAttention = false;
        ((WelcomeWindowNG)_context).UpdateUIWelcomeNeedsAttention();
    }

    public void ReleaseNotesClicked()
    {
        // Reads UpdateInfo without a null check; the button is only visible when UpdateInfo is
        // set.
        Application.OpenURL(_context.UpdateInfo.ReleaseNotesUri.ToString());
    }

    /// <summary>
    /// Works as a latch: once it is set to false, _gotAttention turns true and every later set
    /// returns early, so the value stays false.
    /// </summary>
    public bool NeedsAttention
    {
        get
        {
            return _needsAttention;
        }
        set
        {
            if (_gotAttention)  // Activate only the first time
                return;
            if (value == false)
                _gotAttention = true;
            _needsAttention = value;
        }
    }
}
