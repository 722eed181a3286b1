/*
 * Wraps a menu entry's button, caching its UIButton and shortcut label and showing the key bound
 * to the configured input action. The enabled flag is forwarded to the UIButton and can be set
 * before Unity has woken the component.
 */
using UnityEngine;

/// <summary>
/// Menu item controller
/// </summary>
public class MMItemButtonNG : MonoBehaviour
{
    // Variables
    public string shortcutInputAction;

    UIButton _button;
    UILabel _shortcut;
    bool _isEnabled;
    bool _awoke = false;

    private void Awake()
    {
        if (_awoke)
            return;

        // Caching components
        _button = GetComponent<UIButton>();
        _shortcut = transform.Find("ShortcutLabel").gameObject.GetComponent<UILabel>();

        _awoke = true;
    }

    private void OnEnable()
    {
        string text = cInput.GetKeyText(shortcutInputAction);
        // Falls back to the action name itself when cInput returns no key text, so the label is
        // never blank when an action name is set.
        _shortcut.text = string.IsNullOrEmpty(text) ? shortcutInputAction : text;
    }

    // Properties

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // Owners such as the tab scripts may set this before this component's own Awake, so
            // setup is run on demand to make sure the button is cached.
            if (!_awoke)
                Awake();

            _isEnabled = value;
            _button.isEnabled = _isEnabled;
        }
    }
}
