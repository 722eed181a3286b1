/*
 * Backs a settings panel for a Modbus TCP server driver. It wraps the driver from DriverManager in
 * a proxy, finds its text inputs and dropdowns under its transform, and moves values between them
 * and the proxy. UpdateContents copies proxy values into the controls, CheckControls rewrites
 * typed text in place, and Apply writes the controls back to the proxy, keeping a value unchanged
 * when its text does not parse. Four dropdowns each choose between two Modbus data areas, and
 * their item order ties index 1 to a true flag. Awake must run first, because every other method
 * uses the fields it fills.
 */
using System;
using FactoryIO;
using FactoryIO.Scripting;
using UnityEngine;

public sealed class ModbusTCPServerPropertiesNG : GenericDriverPropertiesNG
{
    private ModbusTCPServerProxy _modbusProxy;
    private UIInput _hostnameInput;
    private UIInput _portInput;
    private UIInput _slaveIDInput;
    private UIPopupList _networkAdapterDD;
    private UIPopupList _writeDiscreteDD;
    private UIPopupList _readDiscreteDD;
    private UIPopupList _writeRegisterDD;
    private UIPopupList _readRegisterDD;
    private UIInput _scaleInput;

    protected override void Awake()
    {
        _modbusProxy = new ModbusTCPServerProxy(DriverManager.Instance.ModbusTCPServerDriver);
        // The proxy is handed to the base class before base.Awake runs, so it is in place when the
        // base setup executes.
        genericDriverProxy = _modbusProxy;
        base.Awake();

        _hostnameInput = base.transform.Find("HostnameInput").GetComponent<UIInput>();
        _portInput = base.transform.Find("PortInput").GetComponent<UIInput>();
        _slaveIDInput = base.transform.Find("SlaveIDInput").GetComponent<UIInput>();
        _networkAdapterDD = base.transform.Find("NetworkAdapterDD").GetComponent<UIPopupList>();
        _writeDiscreteDD = base.transform.Find("WriteDiscreteDD").GetComponent<UIPopupList>();
        _readDiscreteDD = base.transform.Find("ReadDiscreteDD").GetComponent<UIPopupList>();
        _writeRegisterDD = base.transform.Find("WriteRegisterDD").GetComponent<UIPopupList>();
        _readRegisterDD = base.transform.Find("ReadRegisterDD").GetComponent<UIPopupList>();
        _scaleInput = base.transform.Find("ScaleInput").GetComponent<UIInput>();

        // Item order matters: the Value properties map index 1 to true, so "Coils" at index 1 sets
        // write_coils.
        _writeDiscreteDD.items.Clear();
        _writeDiscreteDD.items.Add("Inputs");
        _writeDiscreteDD.items.Add("Coils");

        _readDiscreteDD.items.Clear();
        // Order is reversed here: index 1 is "Inputs", which matches read_input_discretes being
        // true.
        _readDiscreteDD.items.Add("Coils");
        _readDiscreteDD.items.Add("Inputs");

        _writeRegisterDD.items.Clear();
        _writeRegisterDD.items.Add("Input Registers");
        _writeRegisterDD.items.Add("Holding Registers");

        _readRegisterDD.items.Clear();
        _readRegisterDD.items.Add("Holding Registers");
        _readRegisterDD.items.Add("Input Registers");
    }

    public override void UpdateContents()
    {
        base.UpdateContents();

        _hostnameInput.value = _modbusProxy.local_ip;
        _portInput.value = _modbusProxy.port.ToString();
        _slaveIDInput.value = _modbusProxy.slave_id.ToString();
        _networkAdapterDD.items = _modbusProxy.get_all_active_network_adapter();
        // If the saved adapter is not in the current active list, IndexOf gives -1 and the next
        // check falls back to the first adapter.
        _networkAdapterDD.SelectedIndex = _networkAdapterDD.items.IndexOf(_modbusProxy.network_adapter);
        if (_networkAdapterDD.SelectedIndex < 0 && _networkAdapterDD.items.Count > 0)
        {
            _networkAdapterDD.SelectedIndex = 0;
        }
        _writeDiscreteDD.SelectedIndex = WriteDiscreteValue;
        _readDiscreteDD.SelectedIndex = ReadDiscreteValue;
        _writeRegisterDD.SelectedIndex = WriteRegisterValue;
        _readRegisterDD.SelectedIndex = ReadRegisterValue;
        _scaleInput.value = _modbusProxy.scale_factor.ToString();
    }

    /// <summary>
    /// The hostname field is refreshed from local_ip right after the adapter is set, so it shows
    /// the address for the newly chosen adapter.
    /// </summary>
    public void NetworkAdapterChanged()
    {
        _modbusProxy.network_adapter = _networkAdapterDD.items[_networkAdapterDD.SelectedIndex];
        _hostnameInput.value = _modbusProxy.local_ip;
    }

    public override void Apply()
    {
        base.Apply();

        // Text that does not parse, such as an empty field, leaves the proxy's port as it was.
        if (int.TryParse(_portInput.value, out int port))
        {
            _modbusProxy.port = port;
        }
        if (int.TryParse(_slaveIDInput.value, out int slaveID))
        {
            _modbusProxy.slave_id = slaveID;
        }
        // UpdateContents picks index 0 whenever the list is not empty; with no active adapter the
        // index stays -1 and the adapter is left as it is.
        if(_networkAdapterDD.SelectedIndex >= 0) _modbusProxy.network_adapter = _networkAdapterDD.items[_networkAdapterDD.SelectedIndex];
        // A dropdown index of 1 turns the matching flag on, and any other index, including -1,
        // turns it off.
        WriteDiscreteValue = _writeDiscreteDD.SelectedIndex;
        ReadDiscreteValue = _readDiscreteDD.SelectedIndex;
        WriteRegisterValue = _writeRegisterDD.SelectedIndex;
        ReadRegisterValue = _readRegisterDD.SelectedIndex;
        if (float.TryParse(_scaleInput.value, out float scale))
        {
            _modbusProxy.scale_factor = scale;
        }
    }

    public override void CheckControls()
    {
        base.CheckControls();

        // Values are only rewritten when they parse; unparseable text stays in the field exactly
        // as typed.
        if (int.TryParse(_portInput.value, out int port))
        {
            _portInput.value = _modbusProxy.clamp_port(port).ToString();
        }
        // Slave ID text must fit a byte (0 to 255): "007" becomes "7", while "300" fails to parse
        // and is left untouched.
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
    /// Reads -1 when no proxy exists; otherwise 1 if write_coils is set, else 0. Setting any value
    /// other than 1 clears the flag, and setting has no effect without a proxy.
    /// </summary>
    private int WriteDiscreteValue
    {
        get
        {
            if (_modbusProxy != null)
            {
                return _modbusProxy.write_coils ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (_modbusProxy == null) return;
            _modbusProxy.write_coils = value == 1 ? true : false;
        }
    }

    private int ReadDiscreteValue
    {
        get
        {
            if (_modbusProxy != null)
            {
                return _modbusProxy.read_input_discretes ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (_modbusProxy == null) return;
            _modbusProxy.read_input_discretes = value == 1 ? true : false;
        }
    }

    private int WriteRegisterValue
    {
        get
        {
            if (_modbusProxy != null)
            {
                return _modbusProxy.write_holding_registers ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (_modbusProxy == null) return;
            _modbusProxy.write_holding_registers = value == 1 ? true : false;
        }
    }

    private int ReadRegisterValue
    {
        get
        {
            if (_modbusProxy != null)
            {
                return _modbusProxy.read_input_registers ? 1 : 0;
            }
            return -1;
        }
        set
        {
            if (_modbusProxy == null) return;
            _modbusProxy.read_input_registers = value == 1 ? true : false;
        }
    }
}
