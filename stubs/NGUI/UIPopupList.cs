// Stand-in for NGUI's UIPopupList (with the members the project's own copy added: SelectedIndex,
// IsEnabled, DisableItem). Keeps its items and the selected index and fires onChange on each real change
// of the selection. No list is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    List<int> _disabledItems = new List<int>();
    int _selectedIndex = -1;
    bool _isEnabled = true;

    // The selected item's text, or null when nothing is selected.
    public string value => _selectedIndex >= 0 && _selectedIndex < items.Count ? items[_selectedIndex] : null;

    public int SelectedIndex
    {
        get => _selectedIndex;
        set
        {
            if (value < -1 || value >= items.Count) value = -1;
            if (_selectedIndex == value) return;
            _selectedIndex = value;
            EventDelegate.Execute(onChange);
        }
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            _isEnabled = value;
            Collider collider = GetComponent<Collider>();
            if (collider != null) collider.enabled = value;
        }
    }

    // Greys an item out so the user cannot pick it; the selection by code is not affected.
    public void DisableItem(int index, bool disabled)
    {
        _disabledItems.Remove(index);
        if (disabled) _disabledItems.Add(index);
    }
}
