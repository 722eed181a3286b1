/*
 * Lists the operating modes of the selected components as a radio group and turns a chosen index
 * into change-mode commands. CMMainViewNG calls ConfigView, which builds one toggle per mode
 * description of the first component. ConfigItem and UnConfigItem keep the radio group's members
 * in step with those items, and SelectedIndex reads and writes the mode through the main view's
 * context.
 */
using UnityEngine;

public class CMConfigurationViewNG : CMConfigurableViewNG
{
    public GameObject itemPrefab;
    private CMMainViewNG _mainView;
    private RadioGroupNG _radioGroup;

    protected override void Awake()
    {
        base.Awake();
        _radioGroup = GetComponent<RadioGroupNG>();
    }

    public void ConfigView(CMMainViewNG mainView)
    {
        _mainView = mainView;
        BuildItems(mainView.Context.ComponentIOs[0].GetOperatingModesDescription(), itemPrefab);
        // -1 leaves no toggle selected when the selected components are in different modes.
        _radioGroup.SelectedIndex = _mainView.Context.EditContext.SelectionHasSameCurrentOperatingModes() ? mainView.Context.ComponentIOs[0].CurrentOperatingMode : -1;
    }

    protected override void ConfigItem(GameObject item, int index)
    {
        _radioGroup.AddItem(item.GetComponent<UIToggle>());
    }

    protected override void UnConfigItem(GameObject item)
    {
        // Unity's object test also skips items that were already destroyed.
        if (!item)
            return;

        _radioGroup.RemoveItem(item.GetComponent<UIToggle>());
    }

    public int SelectedIndex
    {
        get
        {
            if (_mainView == null || !_mainView.Context.EditContext.SelectionHasSameCurrentOperatingModes())
                return -1;

            return _mainView.Context.ComponentIOs[0].CurrentOperatingMode;
        }

        set
        {
            // Negative values, such as the -1 of mixed modes, send nothing; otherwise each
            // selected component gets its own command, not only the first.
            if (_mainView == null || value < 0)
                return;

            ContextMenuNG context = _mainView.Context;

            for (int i = 0; i < context.ComponentIOs.Length; i++)
                context.UI.AddChangeOperatingModeCommand(context.ComponentIOs[i], value);
        }
    }
}
