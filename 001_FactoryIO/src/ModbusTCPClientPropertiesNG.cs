/*
 * Binds a Modbus TCP client settings panel to a ModbusTCPClientProxy wrapped around the driver
 * manager's client driver. Awake finds the child controls by name and fills the two area
 * dropdowns. UpdateContents copies proxy values into the controls, CheckControls rewrites typed
 * text to its normalized form, and Apply writes the controls back to the proxy. Each dropdown maps
 * to one boolean proxy flag through a private index property, so the item order set in Awake
 * decides what each flag means.
 */
using UnityEngine;
using FactoryIO;
using FactoryIO.Scripting;

public sealed class ModbusTCPClientPropertiesNG : GenericDriverPropertiesNG
{
    private ModbusTCPClientProxy _modbusProxy;
    private UIInput _hostnameInput;
    private UIInput _portInput;
    private UIInput _slaveIDInput;
    private UIPopupList _readDiscreteDD;
    private UIPopupList _readRegisterDD;
    private UIInput _scaleInput;

    protected override void Awake()
    {
        _modbusProxy = new ModbusTCPClientProxy(DriverManager.Instance.ModbusTCPClientDriver);
        // The proxy is handed to the base field before base.Awake so the base class already has it
        // when its own Awake runs.
        genericDriverProxy = _modbusProxy;
        base.Awake();

        _hostnameInput = base.transform.Find("HostnameInput").GetComponent<UIInput>();
        _portInput = base.transform.Find("PortInput").GetComponent<UIInput>();
        _slaveIDInput = base.transform.Find("SlaveIDInput").GetComponent<UIInput>();
        _readDiscreteDD = base.transform.Find("ReadDiscreteDD").GetComponent<UIPopupList>();
        _readRegisterDD = base.transform.Find("ReadRegisterDD").GetComponent<UIPopupList>();
        _scaleInput = base.transform.Find("ScaleInput").GetComponent<UIInput>();

        // Item positions must match the ReadDiscreteValue mapping: index 0 is Inputs (read_coils
        // false) and index 1 is Coils (read_coils true).
        _readDiscreteDD.items.Clear();
        _readDiscreteDD.items.Add("Inputs");
        _readDiscreteDD.items.Add("Coils");

        _readRegisterDD.items.Clear();
        _readRegisterDD.items.Add("Input Registers");
        _readRegisterDD.items.Add("Holding Registers");
    }

    public override void UpdateContents()
    {
        base.UpdateContents();

        _hostnameInput.value = _modbusProxy.ip_address;
        _portInput.value = _modbusProxy.port.ToString();
        _slaveIDInput.value = _modbusProxy.slave_id.ToString();
        _readDiscreteDD.SelectedIndex = ReadDiscreteValue;
        _readRegisterDD.SelectedIndex = ReadRegisterValue;
        _scaleInput.value = _modbusProxy.scale_factor.ToString();
    }

    public override void Apply()
    {
        base.Apply();

        _modbusProxy.ip_address = _hostnameInput.value;
        // Text that fails to parse leaves the proxy's current port, slave ID or scale unchanged
        // rather than resetting it.
        if (int.TryParse(_portInput.value, out int port))
        {
            _modbusProxy.port = port;
        }
        if (int.TryParse(_slaveIDInput.value, out int slaveID))
        {
            _modbusProxy.slave_id = slaveID;
        }
        if (float.TryParse(_scaleInput.value, out float scale))
        {
            _modbusProxy.scale_factor = scale;
        }
        ReadDiscreteValue = _readDiscreteDD.SelectedIndex;
        ReadRegisterValue = _readRegisterDD.SelectedIndex;
    }

    public override void CheckControls()
    {
        base.CheckControls();

        if (int.TryParse(_portInput.value, out int port))
        {
            _portInput.value = _modbusProxy.clamp_port(port).ToString();
        }
        // byte.TryParse accepts only 0 to 255, so text such as "300" or "abc" is left as typed;
        // accepted text is rewritten in canonical form, e.g. "007" becomes "7".
        if (byte.TryParse(_slaveIDInput.value, out byte slaveID))
        {
            _slaveIDInput.value = slaveID.ToString();
        }
        if (float.TryParse(_scaleInput.value, out float scale))
        {
            _scaleInput.value = _modbusProxy.clamp_scale(scale).ToString();
        }
    }

    /// <summary>
    /// Converts read_coils to a dropdown index (true is 1, false is 0), or -1 with no proxy; the
    /// setter stores true only for 1, so -1 or any other value stores false.
    /// </summary>
    private int ReadDiscreteValue
    {
        get
        {
            if (_modbusProxy != null)
            {
                return _modbusProxy.read_coils ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (_modbusProxy == null) return;
            _modbusProxy.read_coils = value == 1 ? true : false;
        }
    }

    private int ReadRegisterValue
    {
        get
        {
            if (_modbusProxy != null)
            {
                return _modbusProxy.read_holding_registers ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (_modbusProxy == null) return;
            _modbusProxy.read_holding_registers = value == 1 ? true : false;
        }
    }
}
