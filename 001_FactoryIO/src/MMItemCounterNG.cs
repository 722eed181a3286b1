/*
 * Drives a menu entry that holds a numeric value with plus and minus buttons. Awake caches the
 * entry's own button, its shortcut label, the counter label and the two step buttons; OnEnable
 * shows the shortcut key text. Each step adds or subtracts the public increment and rewrites the
 * counter text with the public format string, and IsEnabled toggles the entry and both step
 * buttons together.
 */
using UnityEngine;

/// <summary>
/// A generic item controller with counter, used with some values that
/// increase and dicrease according to some event
/// </summary>
public class MMItemCounterNG : MonoBehaviour
{
    // Variables
    public string shortcutInputAction;
    /// <summary>
    /// Step size for each click; there is no limit, so repeated minus clicks from 0 with an
    /// increment of 1 give -1, -2 and so on.
    /// </summary>
    public float increment = 1f;
    /// <summary>
    /// Numeric format string used for the counter label; with "0", a value of 2 is shown as "2".
    /// </summary>
    public string format = "0";

    UILabel _shortcut;
    UILabel _counter;
    UIButton _moreButton;
    UIButton _lessButton;
    UIButton _thisButton;
    float _val;
    bool _isEnabled = true;

    private void Awake()
    {
        // Caching components
        _thisButton = GetComponent<UIButton>();
        _shortcut = transform.Find("ShortcutLabel").gameObject.GetComponent<UILabel>();
        _counter = transform.Find("Display").Find("CounterLabel").gameObject.GetComponent<UILabel>();
        _moreButton = transform.Find("MoreButton").gameObject.GetComponent<UIButton>();
        _lessButton = transform.Find("LessButton").gameObject.GetComponent<UIButton>();
    }

    private void OnEnable()
    {
        // Shortcut value
        string text = cInput.GetKeyText(shortcutInputAction);
        _shortcut.text = string.IsNullOrEmpty(text) ? shortcutInputAction : text;
    }

    public void MoreClicked()
    {
        Value += increment;
    }

    public void LessClicked()
    {
        Value -= increment;
    }

    // Properties
    public float Value
    {
        get => _val;
        set
        {
            _val = value;
            // Checked because the value may be assigned before Awake has found the counter label;
            // in that case only the stored value changes and the text is written on the next
            // assignment.
            if (_counter)
                _counter.text = _val.ToString(format);
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            // All three buttons share one flag, so the value cannot be stepped while the entry
            // itself is disabled.
            _isEnabled = value;
            _thisButton.isEnabled = _isEnabled;
            _moreButton.isEnabled = _isEnabled;
            _lessButton.isEnabled = _isEnabled;
        }
    }
}
