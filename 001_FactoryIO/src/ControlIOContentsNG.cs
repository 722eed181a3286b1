/*
 * Creates a control I/O driver proxy and sets awoke before running the base Awake.
 */
using FactoryIO.Scripting;
using UnityEngine;

public class ControlIOContentsNG : GenericDriverContentsNG
{
    public bool awoke = false;
    protected override void Awake()
    {
        driverProxy = new ControlIOProxy(DriverManager.Instance.ControlIODriver);
        awoke = true;
        base.Awake();
    }
}
