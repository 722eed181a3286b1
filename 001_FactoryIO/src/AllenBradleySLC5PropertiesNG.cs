/*
 * Supplies the SLC 5 driver's Allen-Bradley proxy before the shared Allen-Bradley panel setup
 * runs.
 */
using FactoryIO.Scripting;

public sealed class AllenBradleySLC5PropertiesNG : AllenBradleyPropertiesNG
{
	protected override void Awake()
    {
        allenBradleyProxy = new AllenBradleyProxy(DriverManager.Instance.AllenBradleySLC5);
        base.Awake();
    }
}
