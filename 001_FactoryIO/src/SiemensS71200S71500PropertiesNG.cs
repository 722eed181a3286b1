/*
 * Adds PLC type selection to the S7-1200/1500 property window. The popup lists one entry per
 * matched PLCType value, UpdateContents selects the stored plc_type, and Apply stores the selected
 * index back.
 */
using UnityEngine;
using FactoryIO.Scripting;

public sealed class SiemensS71200S71500PropertiesNG : SiemensS7PropertiesNG
{
    SiemensS71200S71500Proxy _siemensS71200S71500Proxy;
    UIPopupList _plcTypeDD;

    protected override void Awake()
    {
        _siemensS71200S71500Proxy = new SiemensS71200S71500Proxy(DriverManager.Instance.SiemensS71200S71500TCPDriver);
        // Set before base.Awake so that the shared property classes receive this proxy.
        siemensS7Proxy = _siemensS71200S71500Proxy;
        _plcTypeDD = transform.Find("PLCTypeDD").GetComponent<UIPopupList>();

        var enums = System.Enum.GetValues(typeof(SiemensS71200S71500Driver.PLCType));
        _plcTypeDD.items.Clear();
        // Entries are added in enum value order starting at 0, so a list index equals the plc_type
        // value it stands for.
        for (int i = 0; i < enums.Length; i++) {
            switch ((SiemensS71200S71500Driver.PLCType)i) {
                case SiemensS71200S71500Driver.PLCType.S71200:
                    _plcTypeDD.items.Add("S7-1200");
                    break;
                case SiemensS71200S71500Driver.PLCType.S71500:
                    _plcTypeDD.items.Add("S7-1500");
                    break;
            }
        }

        base.Awake();
    }

    public override void UpdateContents()
    {
        base.UpdateContents();
        _plcTypeDD.SelectedIndex = _siemensS71200S71500Proxy.plc_type;
    }

    public override void Apply()
    {
        base.Apply();
        _siemensS71200S71500Proxy.plc_type = _plcTypeDD.SelectedIndex;
    }
}
