/*
 * Pairs a menu tab with its button, passing enabled state through to the UIButton and exposing the
 * UIToggle that marks the tab as open.
 */
using UnityEngine;

public class MainMenuTabButtonNG : MonoBehaviour
{
    public MMTabNG tab;

    private UIButton _button;
    
    private void Awake()
    {
        _button = GetComponent<UIButton>();
        Toggle = GetComponent<UIToggle>();
    }
    
    public bool IsEnabled
    {
        get
        {
            return _button.isEnabled;
        }

        set
        {
            _button.isEnabled = value;
        }
    }
    
    public UIToggle Toggle { get; private set; }
}
