/*
 * Settings panel for the Automgen driver, editing host address, port and scale factor as text
 * fields over the driver proxy.
 */
using FactoryIO.Scripting;

public sealed class AutomgenPropertiesNG : GenericDriverPropertiesNG
{
	AutomgenProxy _automgenProxy;

    UIInput _hostnameInput;
    UIInput _portInput;
    UIInput _scaleInput;

	protected override void Awake()
	{
		_automgenProxy = new AutomgenProxy(DriverManager.Instance.AutomgenDriver);
		genericDriverProxy = _automgenProxy;
		
		base.Awake();

        _hostnameInput = transform.Find("HostnameInput").GetComponent<UIInput>();
        _portInput = transform.Find("PortInput").GetComponent<UIInput>();
        _scaleInput = transform.Find("ScaleInput").GetComponent<UIInput>();
    }

	public override void UpdateContents()
	{
        base.UpdateContents();

        _hostnameInput.value = _automgenProxy.local_ip;
        _portInput.value = _automgenProxy.port.ToString();
        _scaleInput.value = _automgenProxy.scale_factor.ToString();
    }

	public override void CheckControls()
    {
        base.CheckControls();

        // Runs on input submit. A port or scale that parses is replaced with the proxy's clamped
        // value, while text that does not parse is left as typed.
        if (int.TryParse(_portInput.value, out var port))
            _portInput.value = _automgenProxy.clamp_port(port).ToString();
        if (float.TryParse(_scaleInput.value, out var scale))
            _scaleInput.value = _automgenProxy.clamp_scale(scale).ToString();
    }

    public override void Apply()
	{
		base.Apply();

        // Text that does not parse is skipped, so the proxy keeps its previous value; for example,
        // "abc" as the port leaves the old port in place.
        if (int.TryParse(_portInput.value, out var port))
            _automgenProxy.port = port;
        if (float.TryParse(_scaleInput.value, out var scale))
            _automgenProxy.scale_factor = scale;
    }
}
