/*
 * Shared settings panel logic for Siemens LOGO drivers, built on a SiemensLOGOProxy that a derived
 * class must create before calling this Awake. Awake fills the PLC type dropdown from the driver's
 * PLCType enum and two output-area dropdowns, then applies the initial PLC type. Each change
 * handler writes one setting to the proxy and then refreshes the whole panel. UpdateContents also
 * enables the bit and numeric output offset fields only when the matching write-to-variable-memory
 * flag is on.
 */
using System;
using FactoryIO;
using FactoryIO.Scripting;
using UnityEngine;

public abstract class SiemensLOGOBasePropertiesNG : SiemensPropertiesNG
{
    protected SiemensLOGOProxy siemensLOGOProxy;
    private UIPopupList _plcTypeDD;
    private UIPopupList _writeDiscreteToVMDD;
    private UIPopupList _writeNumericToVMDD;
    private UIInput _scaleInput;

    protected override void Awake()
    {
        // Assigning copies the reference held at this moment, so a derived Awake must create
        // siemensLOGOProxy before calling base.Awake, or siemensProxy stays null.
        siemensProxy = siemensLOGOProxy;

        base.Awake();

        _plcTypeDD = base.transform.Find("PLCTypeDD").GetComponent<UIPopupList>();
        _writeDiscreteToVMDD = base.transform.Find("WriteDiscreteToVMDD").GetComponent<UIPopupList>();
        _writeNumericToVMDD = base.transform.Find("WriteNumericToVMDD").GetComponent<UIPopupList>();
        _scaleInput = base.transform.Find("ScaleInput").GetComponent<UIInput>();

        // Index 1, Variable Memory, sets the matching write_*_to_variable_memory flag to true.
        _writeDiscreteToVMDD.items.Clear();
        _writeDiscreteToVMDD.items.Add("Outputs");
        _writeDiscreteToVMDD.items.Add("Variable Memory");

        _writeNumericToVMDD.items.Clear();
        _writeNumericToVMDD.items.Add("Outputs");
        _writeNumericToVMDD.items.Add("Variable Memory");

        _plcTypeDD.items.Clear();
        Array enumTypes = Enum.GetValues(typeof(SiemensLOGODriver.PLCType));
        for (int i = 0; i < enumTypes.Length; i++)
        {
            // The loop index is cast directly to the enum, and plc_type stores the dropdown index,
            // so each label's position equals its enum value only if every earlier enum value also
            // added a label. Values other than 0BA7 and 0BA8 add no item.
            switch ((SiemensLOGODriver.PLCType)i)
            {
                case SiemensLOGODriver.PLCType.LOGO_0BA7:
                    _plcTypeDD.items.Add("0BA7"); break;
                case SiemensLOGODriver.PLCType.LOGO_0BA8:
                    _plcTypeDD.items.Add("0BA8"); break;
            }
        }

        PLCTypeChanged();
    }

    public override void UpdateContents()
    {
        base.UpdateContents();
        _plcTypeDD.SelectedIndex = siemensLOGOProxy.plc_type;
        _writeDiscreteToVMDD.SelectedIndex = WriteDiscreteToVM;
        _writeNumericToVMDD.SelectedIndex = WriteNumericToVM;
        _scaleInput.value = ScaleValue;
        ConfigWindowContents();
    }

    private void ConfigWindowContents()
    {
        // The output offset fields are editable only while outputs go to variable memory.
        bitOutputOffsetInput.IsEnabled = siemensLOGOProxy.write_discrete_to_variable_memory;
        numericOutputOffsetInput.IsEnabled = siemensLOGOProxy.write_numeric_to_variable_memory;
    }

    public override void Apply()
    {
        base.Apply();
        siemensLOGOProxy.plc_type = _plcTypeDD.SelectedIndex;
        WriteDiscreteToVM = _writeDiscreteToVMDD.SelectedIndex;
        WriteNumericToVM = _writeNumericToVMDD.SelectedIndex;

        if (float.TryParse(_scaleInput.value, out float scale))
        {
            siemensLOGOProxy.scale_factor = scale;
        }
    }

    public void PLCTypeChanged()
    {
        if (_plcTypeDD.SelectedIndex != -1)
        {
            siemensLOGOProxy.plc_type = _plcTypeDD.SelectedIndex;
        }
        UpdateContents();
    }

    public void WriteDiscreteToVMChanged()
    {
        if (_writeDiscreteToVMDD.SelectedIndex != -1)
        {
            // Changing a write target refreshes the panel at once, so the matching offset field is
            // enabled or disabled without waiting for Apply.
            siemensLOGOProxy.write_discrete_to_variable_memory = _writeDiscreteToVMDD.SelectedIndex == 1;
        }
        UpdateContents();
    }

    public void WriteNumericToVMChanged()
    {
        if (_writeNumericToVMDD.SelectedIndex != -1)
        {
            siemensLOGOProxy.write_numeric_to_variable_memory = _writeNumericToVMDD.SelectedIndex == 1;
        }
        UpdateContents();
    }

    private int WriteDiscreteToVM
    {
        get
        {
            if (siemensLOGOProxy != null)
            {
                return siemensLOGOProxy.write_discrete_to_variable_memory ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (siemensLOGOProxy != null)
            {
                siemensLOGOProxy.write_discrete_to_variable_memory = value == 1;
            }
        }
    }

    private int WriteNumericToVM
    {
        get
        {
            if (siemensLOGOProxy != null)
            {
                return siemensLOGOProxy.write_numeric_to_variable_memory ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (siemensLOGOProxy != null)
            {
                siemensLOGOProxy.write_numeric_to_variable_memory = value == 1;
            }
        }
    }

    /// <summary>
    /// Scale text for the input, or "1" when no proxy is set.
    /// </summary>
    private string ScaleValue
    {
        get
        {
            if (siemensLOGOProxy != null)
            {
                return siemensLOGOProxy.scale_factor.ToString();
            }
            return "1";
        }
    }
}
