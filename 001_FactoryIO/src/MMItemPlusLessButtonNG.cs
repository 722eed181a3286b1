using UnityEngine;

/// <summary>
/// A generic item controller with buttons, used with some values that
/// increase and dicrease according to some event
/// </summary>
public class MMItemPlusLessButtonNG : MonoBehaviour
{
    // Variables
    public string shortcutInputAction;

    /// <summary>
    /// Same as the counter item but without a value; only the shortcut label and the three buttons
    /// are driven.
    /// </summary>
    UILabel _shortcut;
    UIButton _moreButton;
    UIButton _lessButton;
    UIButton _thisButton;
    bool _isEnabled = true;

    private void Awake()
    {
        // Caching components
        _thisButton = GetComponent<UIButton>();
        _shortcut = transform.Find("ShortcutLabel").gameObject.GetComponent<UILabel>();
        _moreButton = transform.Find("MoreButton").gameObject.GetComponent<UIButton>();
        _lessButton = transform.Find("LessButton").gameObject.GetComponent<UIButton>();
    }

    private void OnEnable()
    {
        // Shortcut value
        string text = cInput.GetKeyText(shortcutInputAction);
        _shortcut.text = string.IsNullOrEmpty(text) ? shortcutInputAction : text;
    }

    // Properties

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            // The item and both arrow buttons are always enabled or disabled together.
            _thisButton.isEnabled = _isEnabled;
            _moreButton.isEnabled = _isEnabled;
            _lessButton.isEnabled = _isEnabled;
        }
    }
}
