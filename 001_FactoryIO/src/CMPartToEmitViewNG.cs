/*
 * Fills a submenu with one checkbox per ItemChoice and binds each checkbox to that choice's Used
 * flag.
 */
using UnityEngine;

public class CMPartToEmitViewNG : CMConfigurableViewNG
{
    public GameObject itemPrefab;
    private ItemChoice[] _choices;

    public void ConfigView(ItemChoice[] choices)
    {
        _choices = choices;
        
        // With a null array BuildItems is not called.
        if (_choices == null)
            return;

        string[] items = new string[choices.Length];
        
        for (int i = 0; i < items.Length; i++)
        {
            // Choices without a GameObject show the none entry; the others show their
            // ComponentIO's name key.
            items[i] = choices[i].GameObject == null ? "$CM_EmitterView_NoneItem" : choices[i].GameObject.GetComponent<ComponentIO>().nameKey;
        }
        
        BuildItems(items, itemPrefab);
    }

    protected override void ConfigItem(GameObject itemGO, int index)
    {
        UIToggle toggle = itemGO.GetComponent<UIToggle>();
        // Group 0 makes the toggles independent checkboxes, so several choices can be used at
        // once.
        toggle.group = 0;
        
        CMEmitterItemNG scriptToToggle = itemGO.AddComponent<CMEmitterItemNG>();
        scriptToToggle.Initialize(_choices[index]);

        PropertyBinding binding = itemGO.AddComponent<PropertyBinding>();
        binding.source = new PropertyReference(scriptToToggle, "ToUseValue");
        binding.target = new PropertyReference(toggle, "value");
        // Both ways: ticking sets Used, and a change to Used updates the tick.
        binding.direction = PropertyBinding.Direction.BiDirectional;
    }
}
