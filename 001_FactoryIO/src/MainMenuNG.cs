/*
 * Runs the top menu bar: pressing a tab button opens its tab, hovering other buttons while a tab
 * is open switches to theirs, and releasing a mouse button anywhere closes all tabs.
 * _currentActiveButton marks the open tab, and _tabButtonPressed keeps the release that ends a
 * tab-button press from closing it at once. CloseColdTabs runs each frame and closes every tab
 * that is no longer current.
 */
using UnityEngine;

public class MainMenuNG : MonoBehaviour
{
    public MainMenuTabButtonNG[] tabButtons;

    private MainMenuTabButtonNG _currentActiveButton;
    private FactoryIO.Scripting.UI _ui;
    private ContextMediator _contextMediator;
    private bool _tabButtonPressed;
    
    private void Awake()
    {
        GameObject scripting = GameObject.FindWithTag("Scripting");
        _ui = scripting.GetComponent<FactoryIO.Scripting.UI>();
        _contextMediator = scripting.GetComponent<ContextMediator>();
    }

    private void Update()
    {
        if (cInput.GetMouseButtonUp(0) || cInput.GetMouseButtonUp(1))
        {
            // HideAllTabs sees the flag before it is cleared here, so only the release ending a
            // tab-button press leaves the tab open; the next release closes it.
            HideAllTabs();
            _tabButtonPressed = false;
        }

        CloseColdTabs();
    }

    private bool AnyTabActive()
    {
        return _currentActiveButton != null;
    }

    public void HideAllTabs()
    {
        if (_tabButtonPressed)
            return;

        for (int i = 0; i < tabButtons.Length; i++)
        {
            NGUITools.SetActive(tabButtons[i].tab.gameObject, false);
            tabButtons[i].Toggle.value = false;
        }

        _currentActiveButton = null;
    }

    public void CloseColdTabs()
    {
        for (int i = 0; i < tabButtons.Length; i++)
        {
            if (tabButtons[i] != _currentActiveButton)
            {
                if (tabButtons[i].tab.gameObject.activeSelf)
                {
                    NGUITools.SetActive(tabButtons[i].tab.gameObject, false);
                    tabButtons[i].Toggle.value = false;
                }
            }
        }
    }

    public void TabButtonPressed()
    {
        // Ignores the release half of the click.
        if (!UIButton.current.isPressed)
            return;

        _tabButtonPressed = true;
        _ui.CloseMainContextMenu();

        _currentActiveButton = UIButton.current.GetComponent<MainMenuTabButtonNG>();
        NGUITools.SetActive(_currentActiveButton.tab.gameObject, true);
        _currentActiveButton.Toggle.value = true;
        // Tabs are initialized for run or edit according to the current context.
        _currentActiveButton.tab.Initialize(_contextMediator.Current == Contexts.Run);
    }

    public void TabButtonHovered()
    {
        // Hover only switches tabs while one is already open; the previous tab is closed by
        // CloseColdTabs on the next Update.
        if (!AnyTabActive() || !UIButton.current.isHover)
            return;
        
        _ui.CloseMainContextMenu();

        _currentActiveButton = UIButton.current.GetComponent<MainMenuTabButtonNG>();
        NGUITools.SetActive(_currentActiveButton.tab.gameObject, true);
        _currentActiveButton.Toggle.value = true;
        _currentActiveButton.tab.Initialize(_contextMediator.Current == Contexts.Run);
    }
    
    public void SwitchToEdit()
    {
        // The second tab button is enabled only in edit mode.
        tabButtons[1].IsEnabled = true;
        HideAllTabs();
    }

    public void SwitchToRun()
    {
        tabButtons[1].IsEnabled = false;
        HideAllTabs();
    }
}
