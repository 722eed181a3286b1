/*
 * Abstract settings panel that layers a hostname field and a network adapter dropdown onto the
 * generic driver panel, both bound to one Siemens proxy. UpdateContents copies proxy values into
 * the widgets and Apply writes them back.
 */
using UnityEngine;
using FactoryIO.Scripting;

public abstract class SiemensPropertiesNG : GenericDriverPropertiesNG
{
    protected SiemensProxy siemensProxy;
    UIInput _hostnameInput;
    UIPopupList _networkAdapterDD;

    protected override void Awake()
    {
        // Set before base.Awake so the base class works with the Siemens proxy as its generic
        // proxy.
        genericDriverProxy = siemensProxy;
        base.Awake();

        _hostnameInput = transform.Find("HostnameInput").GetComponent<UIInput>();
        _networkAdapterDD = transform.Find("NetworkAdapterDD").GetComponent<UIPopupList>();
    }

    public virtual void UpdateNumericLabels() {}

    public override void UpdateContents()
    {
        base.UpdateContents();

        _hostnameInput.value = siemensProxy.ip_address;
        _networkAdapterDD.items = siemensProxy.get_all_active_network_adapter();
        _networkAdapterDD.SelectedIndex = _networkAdapterDD.items.IndexOf(siemensProxy.network_adapter);
        // If the saved adapter is no longer active, IndexOf returns -1 and the first adapter is
        // picked; an empty list stays at -1.
        if(_networkAdapterDD.SelectedIndex < 0 && _networkAdapterDD.items.Count > 0) {
            _networkAdapterDD.SelectedIndex = 0;
        }
        UpdateNumericLabels();
    }

    public override void Apply()
    {
        base.Apply();

        siemensProxy.ip_address = _hostnameInput.value;
        // A -1 selection keeps the stored adapter.
        if(_networkAdapterDD.SelectedIndex >= 0) siemensProxy.network_adapter = _networkAdapterDD.items[_networkAdapterDD.SelectedIndex];
    }
}
