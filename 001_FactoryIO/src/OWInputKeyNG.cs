/*
 * One key-binding row. The button label shows the cInput key text for inputAction, or stays blank
 * when the key is KeyCode.None, and it refreshes on enable. IsEnabled toggles both buttons and
 * swaps the second one's sprite between its normal and disabled names.
 */
using UnityEngine;

public class OWInputKeyNG : MonoBehaviour
{
    public string inputAction;
    public UILabel inputLabel;
    public UILabel buttonLabel;
    public UIButton[] buttons;

    private bool _isEnabled = true;

    private void OnEnable()
    {
        UpdateLabel();
    }

    public void UpdateLabel()
    {
        buttonLabel.text = cInput.GetKeyText(inputAction) == KeyCode.None.ToString() ? string.Empty : cInput.GetKeyText(inputAction);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (_isEnabled == value)
                return;

            _isEnabled = value;
            // Expects at least two buttons; the setter does nothing when the value is unchanged.
            buttons[0].isEnabled = _isEnabled;
            buttons[1].isEnabled = _isEnabled;
            buttons[1].GetComponent<UISprite>().spriteName =
                _isEnabled ? buttons[1].normalSprite : buttons[1].disabledSprite;
        }
    }
}
