/*
 * Settings panel for the Logix5000 driver, adding a CIP path field to the shared Allen-Bradley
 * settings.
 */
using UnityEngine;
using FactoryIO.Scripting;

public sealed class AllenBradleyLogix5000PropertiesNG : AllenBradleyPropertiesNG
{
	private UIInput _pathInput;

	protected override void Awake()
	{
		// The proxy must exist before base.Awake, which hands it on as genericDriverProxy.
		allenBradleyProxy = new AllenBradleyProxy(DriverManager.Instance.AllenBradleyLogix5000);
		_pathInput = transform.Find("CIPPathInput").GetComponent<UIInput>();

		base.Awake();
	}

	public override void UpdateContents()
	{
		base.UpdateContents();

        _pathInput.value = allenBradleyProxy.cip_path;
    }

	public override void Apply()
	{
		base.Apply();

        allenBradleyProxy.cip_path = _pathInput.value;
    }
}
