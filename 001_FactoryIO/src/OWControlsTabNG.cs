/*
 * Lets the player rebind a control key. Clicking a key button opens a modal prompt over that
 * button and locks the rest of the options UI; OnGUI then binds the next accepted key release
 * through the input proxy and closes the prompt. Show and Hide switch the waiting flag together
 * with the modal, and each returns early unless both are in the expected state. Hiding the tab
 * during a wait closes the prompt, and the default button resets every binding and refreshes all
 * labels.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class OWControlsTabNG : ContentWindowNG, IWindowNG
{
    /// <summary>
    /// Hex color placed in NGUI color markup around the key name in the prompt text.
    /// </summary>
    public string messageKeyColor = "A57618";
    public RadioGroupNG optionsTabRadioGroup;

    private InputProxy _inputProxy;
    private UI _ui;
    private GameObject _messageModal;
    private UILabel _messageContentLabel;
    private OWInputKeyNG[] _inputKeyButtons;
    private OWInputKeyNG _currentInputKey;
    private UIButton _closeButton;
    private UIButton _defaultButton;
    private bool _waitingForInput;

    protected override void Awake()
    {
        base.Awake();

        GameObject scripting = GameObject.FindWithTag("Scripting");
        _inputProxy = new InputProxy(scripting.GetComponent<FactoryIO.Scripting.Input>());
        _ui = scripting.GetComponent<UI>();

        _messageModal = transform.Find("MessageWindow").gameObject;
        _messageContentLabel = _messageModal.transform.Find("ContentLabel").GetComponent<UILabel>();
        NGUITools.SetActive(_messageModal, false);

        _inputKeyButtons = GetComponentsInChildren<OWInputKeyNG>();
        _defaultButton = transform.Find("DefaultButton").GetComponent<UIButton>();
        _closeButton = transform.parent.Find("Sidebar").Find("CloseButton").GetComponent<UIButton>();
        useGUILayout = false;
    }

    /// <summary>
    /// On every GUI event with no rebinding pending, the close button is enabled again, which
    /// undoes KeyButtonClicked. Only KeyUp events count: Escape, the arrow keys and the page keys
    /// are ignored and leave the prompt open, and any other key is bound by its KeyCode name.
    /// </summary>
    private void OnGUI()
    {
        // Stop input checking if not waiting for input
        if (!_waitingForInput || _currentInputKey == null)
        {
            _closeButton.enabled = true;
            return;
        }

        // Filter out input that we dont care about
        if (Event.current.type == EventType.KeyUp &&
            Event.current.keyCode != KeyCode.Escape &&
            Event.current.keyCode != KeyCode.UpArrow &&
            Event.current.keyCode != KeyCode.DownArrow &&
            Event.current.keyCode != KeyCode.RightArrow &&
            Event.current.keyCode != KeyCode.LeftArrow &&
            Event.current.keyCode != KeyCode.PageUp && 
            Event.current.keyCode != KeyCode.PageDown)
        {
            // Do all the things
            _inputProxy.int_bind_key(_currentInputKey.inputAction, Event.current.keyCode.ToString(), false);
            _currentInputKey.UpdateLabel();
            Hide();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // If we are waiting while this window is hidden, restore the controls
        if (_waitingForInput)
        {
            Hide();
        }
    }

    /// <summary>
    /// Expects _currentInputKey to be set already, as KeyButtonClicked does. The label's bottom
    /// anchor (relative 0) and top anchor (relative 1) both target the key button, so the message
    /// spans that button's height.
    /// </summary>
    public void Show()
    {
        if (_waitingForInput || _messageModal.activeSelf)
            return;

        _waitingForInput = true;
        _messageContentLabel.text = string.Format(Localization.Get("$MM_OptionsWindow_CONTROLS_MESSAGE_PRESS"),
            string.Format("[{0}]{1}[-]", messageKeyColor, _currentInputKey.inputLabel.text));
        // Align to current panel
        _messageContentLabel.bottomAnchor.target = _currentInputKey.transform;
        _messageContentLabel.bottomAnchor.relative = 0;
        _messageContentLabel.bottomAnchor.absolute = 0;
        _messageContentLabel.topAnchor.target = _currentInputKey.transform;
        _messageContentLabel.topAnchor.relative = 1;
        _messageContentLabel.topAnchor.absolute = 0;
        _messageContentLabel.UpdateAnchors();

        // Show wait for input modal
        NGUITools.SetActive(_messageModal, true);
        _ui.AddToWindowList(this);

        // Try to stop text editing for any key binding
        SetInputKeyCollider(false);
        _defaultButton.GetComponent<Collider>().enabled = false;

        // Disable interaction with other tabs and scroll view
        optionsTabRadioGroup.IsEnabled = false;
        scrollView.Lock = true;
    }

    public void Hide()
    {
        if (!_waitingForInput || !_messageModal.activeSelf)
            return;
        
        _waitingForInput = false;

        NGUITools.SetActive(_messageModal, false);
        _ui.RemoveFromWindowList(this);

        // Reset all input key colliders
        SetInputKeyCollider(true);
        _defaultButton.GetComponent<Collider>().enabled = true;

        // Enable interaction with other tabs and scroll view
        optionsTabRadioGroup.IsEnabled = true;
        scrollView.Lock = false;
    }
    
    /// <summary>
    /// With true, it enables every key button, unchecks its toggle, enables its collider and
    /// refreshes its label. With false, it disables every other button and turns off only the
    /// collider of the button being rebound.
    /// </summary>
    private void SetInputKeyCollider(bool val)
    {
        if (val)
        {
            // If setting true, we are restoring interaction with all buttons
            foreach (OWInputKeyNG item in _inputKeyButtons)
            {
                item.IsEnabled = true;
                item.GetComponent<UIToggle>().value = false;
                item.GetComponent<Collider>().enabled = true;
                item.UpdateLabel();
            }
            return;
        }

        // Disable interaction with all inactive buttons
        foreach (OWInputKeyNG item in _inputKeyButtons)
        {
            // _currentInputKey disables its own collider when clicked (making it not interactable)
            if (_currentInputKey == item)
                item.GetComponent<Collider>().enabled = false;
            else
                item.IsEnabled = false;
        }
    }

    /// <summary>
    /// Ignored while a rebinding is pending; the button that raised the click becomes the key to
    /// rebind.
    /// </summary>
    public void KeyButtonClicked()
    {
        if (_waitingForInput)
            return;

        _closeButton.enabled = false;
        _currentInputKey = UIButton.current.GetComponent<OWInputKeyNG>();
        Show();
    }
    
    public void DefaultClicked()
    {
        if (_waitingForInput)
            return;

        // The labels are refreshed afterwards so they show the restored bindings.
        _inputProxy.reset();

        foreach (OWInputKeyNG inputKey in _inputKeyButtons)
        {
            inputKey.UpdateLabel();
        }
    }
}
