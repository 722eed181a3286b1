/*
 * Supplies the Micro800 driver's Allen-Bradley proxy before the shared Allen-Bradley panel setup
 * runs.
 */
using FactoryIO.Scripting;

public sealed class AllenBradleyMicro800PropertiesNG : AllenBradleyPropertiesNG
{
	protected override void Awake()
    {
        allenBradleyProxy = new AllenBradleyProxy(DriverManager.Instance.AllenBradleyMicro800);
        base.Awake();
    }
}
