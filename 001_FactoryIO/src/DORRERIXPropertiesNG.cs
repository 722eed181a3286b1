/*
 * Wraps DriverManager's DORRERIX driver in a proxy, storing it as genericDriverProxy before base
 * Awake reads it.
 */
using FactoryIO.Scripting;

public sealed class DORRERIXPropertiesNG : GenericDriverPropertiesNG
{
    protected override void Awake()
    {
        _dorrerixProxy = new DORRERIXProxy(DriverManager.Instance.DORRERIXDriver);
        genericDriverProxy = _dorrerixProxy;
        base.Awake();
    }

    private DORRERIXProxy _dorrerixProxy;
}
