/*
 * Shows one numeric value on a UI Text in at most six characters, as an integer, a float rounded
 * to two decimals, BCD or hexadecimal. An operating mode picks the format once with
 * SetFormatDataType, then pushes values each frame through IntInputValue or FloatInputValue. Both
 * setters accept a value only in the Run context and redraw only when it changes. ResetState
 * zeroes both values and redraws; it runs on Start and on the switch to Edit.
 */
using UnityEngine;
using UnityEngine.UI;

public class DigitalDisplay : ComponentIO {

    public enum FormatDataType {
        Integer,
        Float,
        BCD,
        Hexadecimal
    }

    public Text label;
    public Text display;

    private float _floatInputValue = 0;
    private int _intInputValue = 0;
    private FormatDataType _formatDataType;

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    #region Messages

    private void Start() {
        ResetState();
    }

    #endregion

    #region Private Methods

    private void UpdateText() {
        string formatedString = null;
        switch (_formatDataType) {
            case FormatDataType.Integer: formatedString = string.Format("{0}", IntInputValue); break;
            // The value is rounded to two decimals before "N" formatting, e.g. 12.345 becomes
            // "12.35". Grouping separators count toward the six-character limit, so 1234.5 gives
            // "1,234.50" in an English culture and shows "inv".
            case FormatDataType.Float: formatedString = string.Format("{0:N}", Mathf.Round(FloatInputValue * 100) / 100); break;
            case FormatDataType.BCD: formatedString = BinaryToBCD(IntInputValue); break;
            // "X16" pads to sixteen hex digits and Substring(10, 6) keeps the last six, e.g. 255
            // gives "00000000000000FF" and then "0000FF".
            case FormatDataType.Hexadecimal: formatedString = IntInputValue.ToString("X16").Substring(10, 6); break;
            default: break;
        }
        // Any text longer than six characters becomes "inv", e.g. the integer 1234567.
        display.text = formatedString.Length > 6 ? "inv" : formatedString.Substring(0, Mathf.Min(6, formatedString.Length));
    }

    /// <summary>
    /// A BCD value holds one decimal digit per nibble, so its hex text reads as the decimal number,
    /// e.g. 0x1234 gives "1234". Any letter digit A to F makes it "inv", e.g. 0x1A.
    /// </summary>
    private string BinaryToBCD(int value) {
        var binaryString = value.ToString("X");
        foreach (var single in binaryString) {
            if (single >= '0' && single <= '9') continue;
            return "inv";
        }
        return binaryString;
    }

    protected override void ResetState() {
        _floatInputValue = 0;
        _intInputValue = 0;
        UpdateText();
    }

    protected override void OnChangeToEdit() {
        ResetState();
    }

    #endregion

    #region Public Interface

    public void SetFormatDataType(FormatDataType fdt) {
        _formatDataType = fdt;
        UpdateText();
    }

    public float FloatInputValue {
        get { return _floatInputValue; }
        set {
            if (_floatInputValue == value || mediator.Current != Contexts.Run) return;
            _floatInputValue = value;
            UpdateText();
        }
    }

    public int IntInputValue {
        get { return _intInputValue; }
        set {
            if (_intInputValue == value || mediator.Current != Contexts.Run) return;
            _intInputValue = value;
            UpdateText();
        }
    }

    public string LabelText {
        get { return label.text; }
        set { label.text = value; }
    }

    #endregion

    #region Private Data

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    #endregion
}
