/*
 * Drives the welcome window, a sidebar whose tabs either show content panes (learning resources at
 * tab 0, updater at tab 4) or act as shortcuts. The shortcuts close this window to clear the scene
 * or to open the open window or the options window. The window receives feed results from outside,
 * forwards them to the panes and stores the social links. It combines the documentation, updater
 * and trial states into sidebar badges and a single flag on the UI proxy. Badges are refreshed
 * every two seconds, on Show, and after feed and click events, and the trial tab is reconfigured
 * whenever the license changes.
 */
using FactoryIO.Scripting;
using System;
using UnityEngine;

public class WelcomeWindowNG : WindowSidebarContentNG
{
    /// <summary>
    /// Fallback links used by the social buttons when the feed supplied none.
    /// </summary>
    public static readonly Uri FacebookDefaultUri = new Uri("https://www.facebook.com/examplestudio");
    public static readonly Uri YoutubeDefaultUri = new Uri("https://www.youtube.com/user/ExampleStudio");
    public static readonly Uri TwitterDefaultUri = new Uri("https://twitter.com/ExampleStudio");

    private UIProxy _uiProxy;
    private LicenseProxy _licenseProxy;
    private AppProxy _appProxy;
    private SceneProxy _sceneProxy;
    private NotificationManager _notificationManager;

    public GameObject sidebarDocumentationAttention;
    public GameObject sidebarUpdaterAttention;
    public GameObject sidebarTrialAttention;
    private AnimateNG _sidebarDocumentationAttentionAnimate;
    private AnimateNG _sidebarUpdaterAttentionAnimate;
    private AnimateNG _sidebarTrialAttentionAnimate;
    public GameObject sidebarTrialTab;
    public UILocalize sidebarTrialTabLocalize;
    private GameObject _sidebarUpdaterTab;
    private WMDocumentationContentsNG _documentationContents;
    private WMUpdaterContentsNG _updaterContents;

    private ConfirmationWindowNG _confirmationWindow;
    private OptionsWindowNG _optionsWindow;
    private OpenWindowNG _openWindow;

    /// <summary>
    /// _trialGotAttention latches once the trial flag is set to false; after that,
    /// TrialNeedsAttention ignores new values.
    /// </summary>
    private bool _trialNeedsAttention;
    private bool _trialGotAttention;

    private FeedReader _feedReader;

    protected override void Awake()
    {
        base.Awake();

        GameObject scriptingGO = GameObject.FindWithTag("Scripting");
        UI uiComponent = scriptingGO.GetComponent<UI>();
        License licenseComponent = scriptingGO.GetComponent<License>();
        App appComponent = scriptingGO.GetComponent<App>();
        Scene sceneComponent = scriptingGO.GetComponent<Scene>();

        _uiProxy = new UIProxy(uiComponent);
        _licenseProxy = new LicenseProxy(licenseComponent);
        _appProxy = new AppProxy(appComponent);
        _sceneProxy = new SceneProxy(sceneComponent);
        _notificationManager = scriptingGO.GetComponent<NotificationManager>();
        _feedReader = scriptingGO.GetComponent<FeedReader>();

        _documentationContents = background.transform.Find("DocumentationContents").GetComponent<WMDocumentationContentsNG>();
        _updaterContents = background.transform.Find("UpdaterContents").GetComponent<WMUpdaterContentsNG>();

        Transform uiBaseGO = GameObject.FindWithTag("UiBase").transform;
        _confirmationWindow = uiBaseGO.Find("ConfirmationWindow").GetComponent<ConfirmationWindowNG>();
        _optionsWindow = uiBaseGO.Find("OptionsWindow").GetComponent<OptionsWindowNG>();
        _openWindow = uiBaseGO.Find("OpenWindow").GetComponent<OpenWindowNG>();

        // Tab positions are fixed: item 4 is the updater tab, item 5 the trial tab and item 0 the
        // documentation tab. The inspector value of sidebarTrialTab is replaced here.
        _sidebarUpdaterTab = Sidebar.GetComponent<RadioGroupNG>().items[4].gameObject;
        sidebarTrialTab = Sidebar.GetComponent<RadioGroupNG>().items[5].gameObject;

        _sidebarDocumentationAttentionAnimate = Sidebar.GetComponent<RadioGroupNG>().items[0].GetComponent<AnimateNG>();
        _sidebarUpdaterAttentionAnimate = _sidebarUpdaterTab.GetComponent<AnimateNG>();
        _sidebarTrialAttentionAnimate = sidebarTrialTab.GetComponent<AnimateNG>();

        // Both panes get this window as their context before any feed callback can reach them.
        _documentationContents.SetContext(this, _notificationManager);
        _updaterContents.SetContext(this, _uiProxy, _appProxy, _confirmationWindow);

        // Slots follow the sidebar indices; the null slots 1, 2, 3 and 5 are tabs handled as
        // actions in UpdateContents rather than as panes.
        contents = new ContentWindowNG[]
        {
            _documentationContents,
            null,
            null,
            null,
            _updaterContents,
            null
        };

        _licenseProxy.register_on_license_changed(OnSearchingForLicensesEnd);
        // Refreshes the badges every 2 seconds, starting immediately.
        InvokeRepeating("UpdateNotifications", 0, 2);
    }
    private void UpdateNotifications()
    {
        UpdateUIWelcomeNeedsAttention();
    }
    public override void Show()
    {
        base.Show();

        // The feed is requested only until learning resources have arrived; after a failed fetch
        // the flag stays false, so the next Show tries again.
        if (!_documentationContents.ResourcesLoaded)
        {
            _feedReader.GetFeed();
        }

        UpdateUIWelcomeNeedsAttention();
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // _licenseProxy is set only in Awake, so it is null if the object is destroyed before
        // Awake has run.
        _licenseProxy?.unregister_on_license_changed(OnSearchingForLicensesEnd);
    }

    private void OnSearchingForLicensesEnd(object sender, LicenseEventArgs e)
    {
        ConfigTrialTab();
    }
    protected override void UpdateContents(int contentIndex)
    {
        if (contentIndex == 1)
        {
            // Tab 1 hides this window and clears the scene, asking for confirmation first when the
            // scene has unsaved changes.
            Hide();
            if (_sceneProxy.check_changes())
            {
                ui.ConfirmUnsavedScene(_sceneProxy.clear);
            }
            else
            {
                _sceneProxy.clear();
            }
        }
        else if (contentIndex == 2)
        {
            Hide();
            _openWindow.Show();
            _openWindow.OpenContent(0);
            // Setting PrevWindow makes the open window show this one again when it is hidden,
            // through WindowBaseNG.Hide.
            _openWindow.PrevWindow = this;
        }
        else if (contentIndex == 3)
        {
            Hide();
            _openWindow.Show();
            _openWindow.OpenContent(1);
            _openWindow.PrevWindow = this;
            // Tab 3 opens the second pane of the open window and refreshes its contents
            // explicitly.
            _openWindow.contents[1].UpdateContents();
        }
        else if (contentIndex == 5)
        {
            Hide();
            _optionsWindow.Show();
            _optionsWindow.OpenContent(5);
            _optionsWindow.PrevWindow = this;

            // Visiting the trial tab clears and latches its attention flag, so the badge stays off
            // for as long as this window exists.
            TrialNeedsAttention = false;
            UpdateUIWelcomeNeedsAttention();
        }
        else
        {
            base.UpdateContents(contentIndex);
        }
    }

    private void ConfigTrialTab()
    {
        int maxDaysToExpirationWhenTrial = 15;
        int maxDaysToExpirationWhenNotTrial = 30;

        // Without a license the tab is shown and needs attention. Otherwise it is shown only when
        // the remaining days are above 0 and below 15 for a trial, or below 30 for a full license.
        // A trial at 10 days or a license at 20 days shows it; a trial at 20 days or any license
        // at 0 days hides it.
        if (!_licenseProxy.has_license)
        {
            sidebarTrialTabLocalize.SetKey("$MM_WelcomeWindow_TRIAL_TAB_NOLICENSE");
            sidebarTrialTab.SetActive(true);
            TrialNeedsAttention = true;
        }
        else if ((_licenseProxy.is_trial && _licenseProxy.expiration_days > 0 && _licenseProxy.expiration_days < maxDaysToExpirationWhenTrial) 
            || (!_licenseProxy.is_trial && _licenseProxy.expiration_days > 0 && _licenseProxy.expiration_days < maxDaysToExpirationWhenNotTrial))
        {
            sidebarTrialTabLocalize.SetKey("$MM_WelcomeWindow_TRIAL_TAB_EXPIRING");
            sidebarTrialTab.SetActive(true);
            TrialNeedsAttention = true;
        }
        else
        {
            sidebarTrialTab.SetActive(false);
            TrialNeedsAttention = false;
        }
    }
    #region Feed
    public UpdateInfo UpdateInfo
    {
        get;
        private set;
    }
    public ResourceLink YoutubeResourceLink
    {
        get;
        private set;
    }
    public ResourceLink FacebookResourceLink
    {
        get;
        private set;
    }
    public ResourceLink TwitterResourceLink
    {
        get;
        private set;
    }

    public void OnUpdateFeedLoaded(UpdateInfo info)
    {
        // A newly loaded update always turns the updater badge on, and then all badges are
        // refreshed.
        UpdateInfo = info;
        _updaterContents.UpdateContents();
        _updaterContents.NeedsAttention = true;
        UpdateUIWelcomeNeedsAttention();
    }
    public void OnResourcesLinksLoaded(ResourceLink[] resourceLinks)
    {
        // Only YouTube and Facebook links are kept; other types are ignored, and a later link of
        // the same type replaces an earlier one.
        foreach (ResourceLink link in resourceLinks)
        {
            switch (link.Type)
            {
                case ResourceType.Youtube: YoutubeResourceLink = link; break;
                case ResourceType.Facebook: FacebookResourceLink = link; break;
            }
        }

        UpdateUIWelcomeNeedsAttention();
    }
    public void OnLearnResourcesLoaded(LearnResourceInfo[] resourcesInfo)
    {
        _documentationContents.OnLearnResourcesLoaded(resourcesInfo);
    }
    #endregion

    public void OnUpdateDownloadProgressChanged(int progress)
    {
        _updaterContents.OnUpdateDownloadProgressChanged(progress);
    }
    public void OnUpdateDownloaded()
    {
        _updaterContents.OnUpdateDownloaded();
    }
    public void UpdateUIWelcomeNeedsAttention()
    {
        // Each badge object and its tab animation follow the same flag, and the UI proxy is told
        // whether any of the three needs attention.
        sidebarDocumentationAttention.SetActive(DocumentationNeedsAttention);
        sidebarUpdaterAttention.SetActive(UpdaterNeedsAttention);
        sidebarTrialAttention.SetActive(TrialNeedsAttention);

        _sidebarDocumentationAttentionAnimate.IsEnabled = DocumentationNeedsAttention;
        _sidebarUpdaterAttentionAnimate.IsEnabled = UpdaterNeedsAttention;
        _sidebarTrialAttentionAnimate.IsEnabled = TrialNeedsAttention;

        _uiProxy.welcome_window_needs_attention = DocumentationNeedsAttention || UpdaterNeedsAttention || TrialNeedsAttention;
    }
    public void OnFailedToRetrieveFeed()
    {
        _documentationContents.OnFailedToRetrieveFeed();
    }

    private bool DocumentationNeedsAttention
    {
        get
        {
            return _documentationContents.NeedsAttention;
        }
    }
    private bool UpdaterNeedsAttention
    {
        get
        {
            return _updaterContents.NeedsAttention;
        }
    }
    private bool TrialNeedsAttention
    {
        get
        {
            return _trialNeedsAttention;
        }

        set
        {
            // The same latch as the learn cards: after the first false, later writes are ignored,
            // so ConfigTrialTab cannot turn the badge back on.
            if (_trialGotAttention)
            {
                return;
            }

            _trialGotAttention |= !value;
            _trialNeedsAttention = value;
        }
    }
    public bool ShowValue
    {
        // Reads false and ignores writes when Awake has not yet created the UI proxy.
        get { return _uiProxy?.show_welcome_window ?? false; }
        set
        {
            if (_uiProxy != null)
            {
                _uiProxy.show_welcome_window = value;
            }
        }
    }

    public void YoutubeClicked()
    {
        // Uses the feed's link when one was loaded, otherwise the default address.
        Application.OpenURL((YoutubeResourceLink?.ResourceUri ?? YoutubeDefaultUri).ToString());
    }
    public void FacebookClicked()
    {
        Application.OpenURL((FacebookResourceLink?.ResourceUri ?? FacebookDefaultUri).ToString());
    }
    public void TwitterClicked()
    {
        Application.OpenURL((TwitterResourceLink?.ResourceUri ?? TwitterDefaultUri).ToString());
    }
}
