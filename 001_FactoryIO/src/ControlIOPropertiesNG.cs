/// <summary>
/// Hands the Control I/O driver proxy to the generic panel before base setup.
/// </summary>
public sealed class ControlIOPropertiesNG : GenericDriverPropertiesNG
{
    protected override void Awake()
    {
        genericDriverProxy = new FactoryIO.Scripting.ControlIOProxy(DriverManager.Instance.ControlIODriver);
        base.Awake();
    }
}
