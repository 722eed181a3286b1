/*
 * Sidebar window with fifteen driver tabs, paired by position with a page in contents and a
 * DriverManager.Driver in _indexes. Show hides or locks tabs from the license flags, ShowDriver
 * opens the page for an enum value, and picking a tab selects the matching driver name in the
 * DriverWindowNG combo box. The open page's DriverPropertiesNG is cached on each content switch so
 * Hide and DefaultClicked can commit its edits. SetContext must be called before any tab change,
 * since OnIndexChanged dereferences the context.
 */
using System;
using FactoryIO.Scripting;
using UnityEngine;

public sealed class DWPropertiesWindowNG : WindowSidebarContentNG
{
    protected override void Awake()
    {
        base.Awake();
        // Tab selections are forwarded to OnIndexChanged; OnDestroy removes this handler again.
        sidebarRadioGroup.OnSelectedIndexChanged +=
            OnIndexChanged;

        // Requires a GameObject tagged "Scripting" with a License component; FindWithTag returns
        // null when none exists, and the chained GetComponent call then throws.
        _licenseProxy = new LicenseProxy(
            GameObject.FindWithTag("Scripting").GetComponent<License>());

        Transform background = this.background.transform;
        // Paths are relative to the background transform; if a child is renamed or moved, Find
        // returns null and the GetComponent call throws during Awake.
        _grid = background.Find("Sidebar/TabsGridPanel/Grid")
                          .GetComponent<UIGrid>();
        // This order is the contract: entry i is the page for sidebar tab i and must line up with
        // _indexes[i] and the item positions Show uses, e.g. position 7 is the DORRERIX page, tab
        // and enum value.
        contents = new ContentWindowNG[15]
        {
            background.Find("Advantech4750and4704Properties")
                      .GetComponent<Advantech4750and4704PropertiesNG>(),
            background.Find("AllenBradleyLogix5000Properties")
                      .GetComponent<AllenBradleyLogix5000PropertiesNG>(),
            background.Find("AllenBradleyMicro800Properties")
                      .GetComponent<AllenBradleyMicro800PropertiesNG>(),
            background.Find("AllenBradleyMicroLogixProperties")
                      .GetComponent<AllenBradleyMicroLogixPropertiesNG>(),
            background.Find("AllenBradleySLC5Properties")
                      .GetComponent<AllenBradleySLC5PropertiesNG>(),
            background.Find("AutomgenProperties")
                      .GetComponent<AutomgenPropertiesNG>(),
            background.Find("ControlIOProperties")
                      .GetComponent<ControlIOPropertiesNG>(),
            background.Find("DORRERIXProperties").GetComponent<DORRERIXPropertiesNG>(),
            background.Find("ModbusTCPClientProperties")
                      .GetComponent<ModbusTCPClientPropertiesNG>(),
            background.Find("ModbusTCPServerProperties")
                      .GetComponent<ModbusTCPServerPropertiesNG>(),
            background.Find("OPCClientDAProperties")
                      .GetComponent<OPCClientDAPropertiesNG>(),
            background.Find("SiemensLOGOTCPProperties")
                      .GetComponent<SiemensLOGOPropertiesNG>(),
            background.Find("SiemensS7300S7400TCPProperties")
                      .GetComponent<SiemensS7300S7400PropertiesNG>(),
            background.Find("SiemensS71200S71500TCPProperties")
                      .GetComponent<SiemensS71200S71500PropertiesNG>(),
            background.Find("SiemensS7PLCSIMProperties")
                      .GetComponent<S7PLCSIMPropertiesNG>()
        };
        // Maps a sidebar position to its driver enum; GetDriverIndex searches it and
        // GetDriverWithIndex indexes it, so its length of 15 bounds the valid positions.
        _indexes = new DriverManager.Driver[15]
        {
            DriverManager.Driver.Advantech4704and4750,
            DriverManager.Driver.AllenBradleyLogix5000,
            DriverManager.Driver.AllenBradleyMicro800,
            DriverManager.Driver.AllenBradleyMicroLogix,
            DriverManager.Driver.AllenBradleySLC5,
            DriverManager.Driver.Automgen,
            DriverManager.Driver.ControlIO,
            DriverManager.Driver.DORRERIX,
            DriverManager.Driver.ModbusTCPClient,
            DriverManager.Driver.ModbusTCPServer,
            DriverManager.Driver.OPCClientDA,
            DriverManager.Driver.SiemensLOGOTCP,
            DriverManager.Driver.SiemensS7300S7400TCP,
            DriverManager.Driver.SiemensS71200S71500TCP,
            DriverManager.Driver.SiemensS7PLCSIM
        };
    }

    protected override void OnDestroy()
    {
        // Unity's overloaded truth test is false for a destroyed or unassigned object, so teardown
        // skips the unsubscribe instead of touching it.
        if (sidebarRadioGroup)
        {
            sidebarRadioGroup.OnSelectedIndexChanged -=
                OnIndexChanged;
        }

        base.OnDestroy();
    }

    public override void Show()
    {
        // With hide_locked_drivers set, unlicensed tabs are deactivated entirely; otherwise every
        // tab stays visible and only its collider is turned off, so locked drivers show but can't
        // be clicked.
        if (_licenseProxy.hide_locked_drivers)
        {
            for (int i = 0; i < 15; ++i)
            {
                sidebarRadioGroup.items[i].gameObject.SetActive(false);
            }

            // Tab 0 depends on two license flags and shows if either is true; tab 13 follows the
            // same either-flag rule.
            sidebarRadioGroup.items[0].gameObject.SetActive(
                _licenseProxy.lic_advantech_4750_driver ||
                _licenseProxy.lic_advantech_4704_driver);
            sidebarRadioGroup.items[1].gameObject.SetActive(
                _licenseProxy.lic_allenbradley_logix5000_driver);
            sidebarRadioGroup.items[2].gameObject.SetActive(
                _licenseProxy.lic_allenbradley_micro800_driver);
            sidebarRadioGroup.items[3].gameObject.SetActive(
                _licenseProxy.lic_allenbradley_micrologix_driver);
            sidebarRadioGroup.items[4].gameObject.SetActive(
                _licenseProxy.lic_allenbradley_slc5_driver);
            sidebarRadioGroup.items[5].gameObject.SetActive(
                _licenseProxy.lic_automgen_driver);
            sidebarRadioGroup.items[6].gameObject.SetActive(
                _licenseProxy.lic_controlio_driver);
            sidebarRadioGroup.items[7].gameObject.SetActive(
                _licenseProxy.lic_dorrerix_driver);
            sidebarRadioGroup.items[8].gameObject.SetActive(
                _licenseProxy.lic_modbustcp_client_driver);
            sidebarRadioGroup.items[9].gameObject.SetActive(
                _licenseProxy.lic_modbustcp_server_driver);
            sidebarRadioGroup.items[10].gameObject.SetActive(
                _licenseProxy.lic_opc_clientda_driver);
            sidebarRadioGroup.items[11].gameObject.SetActive(
                _licenseProxy.lic_siemens_logo_tcp_driver);
            sidebarRadioGroup.items[12].gameObject.SetActive(
                _licenseProxy.lic_siemens_s7300_s7400_tcp_driver);
            sidebarRadioGroup.items[13].gameObject.SetActive(
                _licenseProxy.lic_siemens_s71200_tcp_driver ||
                _licenseProxy.lic_siemens_s71500_tcp_driver);
            sidebarRadioGroup.items[14].gameObject.SetActive(
                _licenseProxy.lic_siemens_s7plcsim_driver);

            // Colliders follow activeSelf so every shown tab is clickable; a collider turned off
            // by the other branch on an earlier Show would otherwise stay off.
            for (int i = 0; i < 15; ++i)
            {
                sidebarRadioGroup.items[i].GetComponent<Collider>().enabled =
                    sidebarRadioGroup.items[i].gameObject.activeSelf;
            }
        }
        else
        {
            // Reactivates every tab first, undoing any hiding done by an earlier Show in the other
            // mode.
            for (int i = 0; i < 15; ++i)
            {
                sidebarRadioGroup.items[i].gameObject.SetActive(true);
            }

            // Unlicensed tabs keep their place in the grid but lose their collider; tabs 0 and 13
            // use the same either-flag rule as above.
            sidebarRadioGroup.items[0].GetComponent<Collider>().enabled =
                _licenseProxy.lic_advantech_4750_driver ||
                _licenseProxy.lic_advantech_4704_driver;
            sidebarRadioGroup.items[1].GetComponent<Collider>().enabled =
                _licenseProxy.lic_allenbradley_logix5000_driver;
            sidebarRadioGroup.items[2].GetComponent<Collider>().enabled =
                _licenseProxy.lic_allenbradley_micro800_driver;
            sidebarRadioGroup.items[3].GetComponent<Collider>().enabled =
                _licenseProxy.lic_allenbradley_micrologix_driver;
            sidebarRadioGroup.items[4].GetComponent<Collider>().enabled =
                _licenseProxy.lic_allenbradley_slc5_driver;
            sidebarRadioGroup.items[5].GetComponent<Collider>().enabled =
                _licenseProxy.lic_automgen_driver;
            sidebarRadioGroup.items[6].GetComponent<Collider>().enabled =
                _licenseProxy.lic_controlio_driver;
            sidebarRadioGroup.items[7].GetComponent<Collider>().enabled =
                _licenseProxy.lic_dorrerix_driver;
            sidebarRadioGroup.items[8].GetComponent<Collider>().enabled =
                _licenseProxy.lic_modbustcp_client_driver;
            sidebarRadioGroup.items[9].GetComponent<Collider>().enabled =
                _licenseProxy.lic_modbustcp_server_driver;
            sidebarRadioGroup.items[10].GetComponent<Collider>().enabled =
                _licenseProxy.lic_opc_clientda_driver;
            sidebarRadioGroup.items[11].GetComponent<Collider>().enabled =
                _licenseProxy.lic_siemens_logo_tcp_driver;
            sidebarRadioGroup.items[12].GetComponent<Collider>().enabled =
                _licenseProxy.lic_siemens_s7300_s7400_tcp_driver;
            sidebarRadioGroup.items[13].GetComponent<Collider>().enabled =
                _licenseProxy.lic_siemens_s71200_tcp_driver ||
                _licenseProxy.lic_siemens_s71500_tcp_driver;
            sidebarRadioGroup.items[14].GetComponent<Collider>().enabled =
                _licenseProxy.lic_siemens_s7plcsim_driver;
        }

        // The set of active tabs may have changed above, so the grid is told to reposition its
        // children.
        _grid.repositionNow = true;
        base.Show();
    }

    public override void Hide()
    {
        // Writes pending edits on the open page to its driver proxy before hiding; skipped when no
        // page is open.
        if (_currentsPropertiesContents)
        {
            _currentsPropertiesContents.Apply();
        }

        base.Hide();
    }

    /// <summary>
    /// Stores the DriverWindowNG whose combo box OnIndexChanged updates.
    /// </summary>
    public void SetContext(DriverWindowNG context)
    {
        _context = context;
    }

    /// <summary>
    /// Takes the enum value as an int, e.g. (int)DriverManager.Driver.DORRERIX, finds its position
    /// in _indexes (7) and opens that page. Show runs first so tab visibility is current.
    /// </summary>
    public void ShowDriver(int driverIndex)
    {
        Show();
        // A value missing from _indexes, such as Driver.None, makes GetDriverIndex return -1,
        // which is passed to OpenContent unchanged.
        OpenContent(GetDriverIndex((DriverManager.Driver)driverIndex));
    }

    private void OnIndexChanged(int index)
    {
        DriverManager.Driver driver = GetDriverWithIndex(index);
        // The combo entry is found by matching text: tab 7 gives DORRERIX, and the combo item
        // equal to GetDriverName(DORRERIX) is selected. The combo items and GetDriverName must
        // therefore produce identical strings. An out-of-range tab maps to Driver.None.
        _context.ComboBox.SelectedIndex =
            _context.ComboBox.items.IndexOf(_context.GetDriverName(driver));
    }

    protected override void UpdateContents(int contentIndex)
    {
        base.UpdateContents(contentIndex);
        // Runs after the base switches pages. The cached page is null when there is no current
        // content or the page has no DriverPropertiesNG component.
        _currentsPropertiesContents = !currentContents
            ? null
            : currentContents.GetComponent<DriverPropertiesNG>();
    }
    
    public void DefaultClicked()
    {
        if (!_currentsPropertiesContents)
        {
            return;
        }
        
        // Order matters: pending edits are applied first, then Reset runs, then UpdateContents
        // rewrites the inputs from the proxy so the page shows the values left after Reset.
        _currentsPropertiesContents.Apply();
        _currentsPropertiesContents.Reset();
        _currentsPropertiesContents.UpdateContents();
    }

    /// <summary>
    /// Linear search that returns the first matching position, or -1 when the driver isn't listed.
    /// </summary>
    private int GetDriverIndex(DriverManager.Driver driver)
    {
        for (int i = 0; i < _indexes.Length; ++i)
        {
            if (driver == _indexes[i])
            {
                return i;
            }
        }

        return -1;
    }

    private DriverManager.Driver GetDriverWithIndex(int index)
    {
        // Index 15 or -1 both map to Driver.None instead of throwing.
        if (index < 0 || index >= _indexes.Length)
        {
            return DriverManager.Driver.None;
        }

        return _indexes[index];
    }

    /// <summary>
    /// The open page's properties component, refreshed in UpdateContents and used by Hide and
    /// DefaultClicked.
    /// </summary>
    private DriverPropertiesNG _currentsPropertiesContents;
    private LicenseProxy _licenseProxy;
    private DriverWindowNG _context;
    private UIGrid _grid;
    public UIPopupList driverCombo;
    /// <summary>
    /// Parallel to contents and the sidebar items; see the order rule in Awake.
    /// </summary>
    private DriverManager.Driver[] _indexes;
}
