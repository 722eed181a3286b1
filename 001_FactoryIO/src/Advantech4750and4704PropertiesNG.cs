/*
 * Builds the settings panel for the two Advantech board drivers, with one board-count dropdown per
 * driver. Awake looks up the license, both driver proxies and both dropdowns. UpdateContents fills
 * the dropdowns and selects each proxy's current count, and Apply writes the selected indexes
 * back. Reset and the auto-connect value act on both proxies together, not on the single base
 * driverProxy.
 */
using FactoryIO.Scripting;
using UnityEngine;

public sealed class Advantech4750and4704PropertiesNG : DriverPropertiesNG
{
    private LicenseProxy _licenseProxy;
    private AdvantechProxy _advantech4750Proxy;
    private AdvantechProxy _advantech4704Proxy;

    private UIPopupList _advantech4750BoardCountDD;
    private UIPopupList _advantech4704BoardCountDD;

    protected override void Awake()
    {
        base.Awake();
        DriverName = Localization.Get("$DW_DRIVER_Advantech4704and4750");

        _licenseProxy = new LicenseProxy(GameObject.FindWithTag("Scripting").GetComponent<FactoryIO.Scripting.License>());
        _advantech4750Proxy = new AdvantechProxy(DriverManager.Instance.Advantech4750Driver);
        _advantech4704Proxy = new AdvantechProxy(DriverManager.Instance.Advantech4704Driver);
        _advantech4750BoardCountDD = transform.Find("Advantech4750BoardCountDD").GetComponent<UIPopupList>();
        _advantech4704BoardCountDD = transform.Find("Advantech4704BoardCountDD").GetComponent<UIPopupList>();
    }

    public override void UpdateContents()
    {
        base.UpdateContents();

        // Either license flag enables both dropdowns. Without one, both stay disabled and are
        // forced to index 0 below.
        _advantech4750BoardCountDD.IsEnabled = _licenseProxy.lic_advantech_4750_driver || _licenseProxy.lic_advantech_4704_driver;
        _advantech4704BoardCountDD.IsEnabled = _licenseProxy.lic_advantech_4750_driver || _licenseProxy.lic_advantech_4704_driver;
        _advantech4750BoardCountDD.items.Clear();
        _advantech4704BoardCountDD.items.Clear();
        // Item i stands for i boards and item 0 ("-") for none, so a dropdown index is the board
        // count itself; with a maximum of 4 the list would be "-", "1", "2", "3", "4".
        for (int i = 0; i < AdvantechDriver.maxBoardCount + 1; i++)
        {
            var item = i == 0 ? "-" : i.ToString();
            _advantech4750BoardCountDD.items.Add(item);
            _advantech4704BoardCountDD.items.Add(item);
        }

        _advantech4750BoardCountDD.SelectedIndex =
            _licenseProxy.lic_advantech_4750_driver || _licenseProxy.lic_advantech_4704_driver
                ? _advantech4750Proxy.board_count
                : 0;
        _advantech4704BoardCountDD.SelectedIndex =
            _licenseProxy.lic_advantech_4750_driver || _licenseProxy.lic_advantech_4704_driver
                ? _advantech4704Proxy.board_count
                : 0;
    }

    public override void Apply()
    {
        base.Apply();

        // Storing the raw index works because each index equals its board count, as built in
        // UpdateContents.
        _advantech4750Proxy.board_count = _advantech4750BoardCountDD.SelectedIndex;
        _advantech4704Proxy.board_count = _advantech4704BoardCountDD.SelectedIndex;
    }

    public override void Reset()
    {
		_advantech4750Proxy.reset();
		_advantech4704Proxy.reset();
    }
    
    protected override bool AutoConnectValue {
        // Reads true only when both drivers auto-connect; a proxy that is still null before Awake
        // counts as false.
        get { return (_advantech4750Proxy?.auto_connect ?? false) && (_advantech4704Proxy?.auto_connect ?? false); }
        set { if (_advantech4750Proxy != null && _advantech4704Proxy != null) _advantech4750Proxy.auto_connect = _advantech4704Proxy.auto_connect = value; }
    }
}
