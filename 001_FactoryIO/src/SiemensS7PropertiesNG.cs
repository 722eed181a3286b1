/*
 * Adds the numeric width choice to the S7 property windows: index 0 is DWORD and index 1 is WORD,
 * mapped to the proxy's use_words flag by NumericDataTypeValue.
 */
using UnityEngine;
using FactoryIO.Scripting;

public abstract class SiemensS7PropertiesNG : SiemensPropertiesNG
{
    protected SiemensS7Proxy siemensS7Proxy;
    UIPopupList _numericDataTypeDD;

    protected override void Awake()
    {
    	siemensProxy = siemensS7Proxy;
    	base.Awake();

		_numericDataTypeDD = transform.Find("NumericDataTypeDD").GetComponent<UIPopupList>();

        _numericDataTypeDD.items.Clear();
        _numericDataTypeDD.items.Add("DWORD");
        _numericDataTypeDD.items.Add("WORD");
    }

    public override void UpdateContents()
    {
        // Set before base.UpdateContents, because its final UpdateNumericLabels call reads this
        // selection to pick the label keys.
        _numericDataTypeDD.SelectedIndex = NumericDataTypeValue;
        base.UpdateContents();
    }

    public override void UpdateNumericLabels()
    {
        numericInputLabel.GetComponent<UILocalize>().SetKey(
            _numericDataTypeDD.SelectedIndex == 1 ? "$DW_WordInput" : "$DW_DWordInput"
        );

        numericOutputLabel.GetComponent<UILocalize>().SetKey(
            _numericDataTypeDD.SelectedIndex == 1 ? "$DW_WordOutput" : "$DW_DWordOutput"
        );
    }

    public override void Apply()
    {
        base.Apply();

        NumericDataTypeValue = _numericDataTypeDD.SelectedIndex;
    }

    int NumericDataTypeValue
    {
        get {
        	// Returns 1 for words, 0 for double words and -1 when there is no proxy; the setter
        	// stores true only for 1.
        	return siemensS7Proxy != null ? (siemensS7Proxy.use_words ? 1 : 0) : -1;
        }

        set {
            if (siemensS7Proxy != null) {
                siemensS7Proxy.use_words = value == 1;
            }
        }
    }
}
