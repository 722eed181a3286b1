/*
 * Binds the S7-PLCSIM settings panel to an S7PLCSIMProxy wrapped around the driver manager's
 * PLCSIM driver. Awake fills the PLC type and numeric size dropdowns before base.Awake, then
 * applies the initial PLC type. The PLC type dropdown position and the proxy's plc_type code are
 * translated through a label/code table, and the numeric size is a WORD/DWORD flag. Refreshing the
 * panel writes the numeric size back and runs CheckControls, so PLCTypeChanged, UpdateContents,
 * UpdateNumericLabels and CheckControls run as one chain.
 */
using FactoryIO;
using FactoryIO.Scripting;
using UnityEngine;

public sealed class S7PLCSIMPropertiesNG : GenericDriverPropertiesNG
{
    private S7PLCSIMProxy _plcsimProxy;
    private UIPopupList _plcTypeDD;
    private UIPopupList _numericDataTypeDD;

    /// <summary>
    /// The dropdown shows rows in this order, but plc_type stores the second value. For example,
    /// "S7-1500 (V14-19)" is row 4 with code 1, and "S7-1200 G2 (V20+)" is row 3 with code 5.
    /// </summary>
    private readonly (string, int)[] _plcTypeItems = new (string, int)[]
    {
        ("S7-300", 2),
        ("S7-1200 (V14-19)", 0),
        ("S7-1200 (V20+)", 4),
        ("S7-1200 G2 (V20+)", 5),
        ("S7-1500 (V14-19)", 1),
        ("S7-1500 (V20+)", 6),
        ("S7-1500 (S7-PLCSIM Advanced)", 3)
    };

    protected override void Awake()
    {
        _plcsimProxy = new S7PLCSIMProxy(DriverManager.Instance.SiemensS7PLCSIMDriver);
        // The proxy and both dropdown lists are ready before base.Awake runs.
        genericDriverProxy = _plcsimProxy;
        _plcTypeDD = base.transform.Find("PLCTypeDD").GetComponent<UIPopupList>();
        _numericDataTypeDD = base.transform.Find("NumericDataTypeDD").GetComponent<UIPopupList>();

        _numericDataTypeDD.items.Clear();
        // Index 0 is DWORD and index 1 is WORD, matching use_words false and true in
        // NumericDataTypeValue.
        _numericDataTypeDD.items.Add("DWORD");
        _numericDataTypeDD.items.Add("WORD");

        _plcTypeDD.items.Clear();
        foreach ((var plcTypeLabel, _) in _plcTypeItems)
        {
            _plcTypeDD.items.Add(plcTypeLabel);
        }

        base.Awake();

        PLCTypeChanged();
    }

    public void UpdateNumericLabels()
    {
        // Index 1 chooses the WORD localization keys and any other index chooses DWORD. Assigning
        // NumericDataTypeValue then stores the size and runs CheckControls through its setter.
        numericInputLabel.GetComponent<UILocalize>().SetKey(_numericDataTypeDD.SelectedIndex == 1 ? "$DW_WordInput" : "$DW_DWordInput");
        numericOutputLabel.GetComponent<UILocalize>().SetKey(_numericDataTypeDD.SelectedIndex == 1 ? "$DW_WordOutput" : "$DW_DWordOutput");
        NumericDataTypeValue = _numericDataTypeDD.SelectedIndex;
    }

    public override void UpdateContents()
    {
        base.UpdateContents();

        // Reverse lookup from plc_type code to row: code 6 gives row 5, and a code with no row
        // leaves -1, which clears the selection.
        int plcTypeValue = -1;
        foreach ((var _, var plcTypeItem) in _plcTypeItems)
        {
            for (int i = 0; i < _plcTypeItems.Length; i++)
            {
                if (_plcTypeItems[i].Item2 == _plcsimProxy.plc_type)
                {
                    plcTypeValue = i;
                    break;
                }
            }
        }

        _plcTypeDD.SelectedIndex = plcTypeValue;
        _numericDataTypeDD.SelectedIndex = NumericDataTypeValue;

        // Called last, so the labels reflect the selection set just above. This also writes
        // use_words back and runs CheckControls.
        UpdateNumericLabels();
    }

    public override void Apply()
    {
        base.Apply();
        // With no row selected, the proxy's current plc_type is kept.
        if (_plcTypeDD.SelectedIndex != -1)
        {
            _plcsimProxy.plc_type = _plcTypeItems[_plcTypeDD.SelectedIndex].Item2;
        }
        NumericDataTypeValue = _numericDataTypeDD.SelectedIndex;
    }

    public override void CheckControls()
    {
        // Each count and offset field is copied to the proxy when its control exists and its text
        // parses as an int; otherwise the proxy value is left unchanged. The proxy therefore
        // already holds the typed values when base.CheckControls runs.
        if (bitInputCountInput && int.TryParse(bitInputCountInput.value, out int bitInputCount))
        {
            genericDriverProxy.bit_input_count = bitInputCount;
        }

        if (bitOutputCountInput && int.TryParse(bitOutputCountInput.value, out int bitOutputCount))
        {
            genericDriverProxy.bit_output_count = bitOutputCount;
        }

        if (numericInputCountInput && int.TryParse(numericInputCountInput.value, out int numericInputCount))
        {
            genericDriverProxy.numeric_input_count = numericInputCount;
        }

        if (numericOutputCountInput && int.TryParse(numericOutputCountInput.value, out int numericOutputCount))
        {
            genericDriverProxy.numeric_output_count = numericOutputCount;
        }

        if (bitInputOffsetInput && int.TryParse(bitInputOffsetInput.value, out int bitInputOffset))
        {
            genericDriverProxy.bit_input_offset = bitInputOffset;
        }

        if (bitOutputOffsetInput && int.TryParse(bitOutputOffsetInput.value, out int bitOutputOffset))
        {
            genericDriverProxy.bit_output_offset = bitOutputOffset;
        }

        if (numericInputOffsetInput && int.TryParse(numericInputOffsetInput.value, out int numericInputOffset))
        {
            genericDriverProxy.numeric_input_offset = numericInputOffset;
        }

        if (numericOutputOffsetInput && int.TryParse(numericOutputOffsetInput.value, out int numericOutputOffset))
        {
            genericDriverProxy.numeric_output_offset = numericOutputOffset;
        }
        base.CheckControls();
    }

    public void PLCTypeChanged()
    {
        if (_plcTypeDD.SelectedIndex != -1)
        {
            _plcsimProxy.plc_type = _plcTypeItems[_plcTypeDD.SelectedIndex].Item2;
        }
        // Refreshing afterwards re-runs the reverse lookup, the numeric labels and CheckControls
        // for the new type.
        UpdateContents();
    }

    /// <summary>
    /// Maps use_words to a dropdown index (true is 1, otherwise 0; -1 without a proxy). Setting any
    /// value but 1 selects DWORD, and every set also runs CheckControls.
    /// </summary>
    private int NumericDataTypeValue
    {
        get
        {
            if (_plcsimProxy != null)
            {
                return _plcsimProxy.use_words ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (_plcsimProxy == null) return;
            _plcsimProxy.use_words = value == 1 ? true : false;
            CheckControls();
        }
    }
}
