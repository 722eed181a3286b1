/*
 * Makes a list of UIToggle items act as a radio group. Each item joins the same toggle group and
 * reports back through OnChange, which stores the toggle that turned on as the selection.
 * ChangeSelectedIndex is the one place that sets the stored toggle, rewrites every item's value
 * and may raise both events. Update clears the selection once no item is checked.
 */
using UnityEngine;
using System.Collections.Generic;

public class RadioGroupNG : MonoBehaviour
{	
	public delegate void SelectedIndexChanged(int index);
	public SelectedIndexChanged OnSelectedIndexChanged;
	
	public delegate void SelectedToggledChanged(UIToggle toggle);
	public SelectedToggledChanged OnSelectedToggleChanged;

	void Awake()
	{
		for(int i = 0; i < items.Count; i++)
		{
			items[i].group = toggleGroup;
			items[i].onChange.Add(new EventDelegate(this, "OnChange"));
		}
	}
	
	void Update()
	{
		if(!selectedToggle)
			return;
		
		bool isChanged = false;
	
		for(int i = 0; i < items.Count; i++)
		{
			// One checked item is enough to keep the selection; if every item is off, the index
			// becomes -1 and both events fire.
			isChanged |= items[i].value;
		}
		
		if(!isChanged)
			ChangeSelectedIndex(-1, true);
	}
	private void ChangeSelectedIndex(int value, bool dispatchEvent)
	{
		if(value == -1)
			selectedToggle = null;
		else
			selectedToggle = items[value];
		
		for(int i = 0; i < items.Count; i++)
		{
			// Only the item at value stays on, so -1 turns all items off.
			items[i].value = (i == value);
		}
		
		if(dispatchEvent && OnSelectedIndexChanged != null)
		{
			OnSelectedIndexChanged(value);
		}
		
		if(dispatchEvent && OnSelectedToggleChanged != null)
		{
			OnSelectedToggleChanged(selectedToggle);
		}
	}
	public void ForceSelectedIndex(int index, bool dispatchEvent)
	{
		ChangeSelectedIndex(index, dispatchEvent);
	}
	public void AddItem(UIToggle toggle)
	{
		toggle.group = toggleGroup;
		toggle.onChange.Add(new EventDelegate(this, "OnChange"));
		items.Add(toggle);
	}
	public void RemoveItem(UIToggle toggle)
	{
		if(toggle == selectedToggle)
			selectedToggle = null;
		
		items.Remove(toggle);
	}
	
	public void OnChange()
	{
		// Events from a toggle turning off are ignored; only the toggle turning on is stored,
		// through the setter that dispatches events.
		if(UIToggle.current.value) // New toggle selected
			SelectedToggle = UIToggle.current;
	}

	public void SetSelectedToggle(UIToggle value, bool dispatchEvent)
	{
		// Picking the current toggle again does nothing, and a toggle not in items is ignored
		// further down.
		if(value == SelectedToggle)
			return;
		
		if(value == null)
		{
			ChangeSelectedIndex(-1, dispatchEvent);
			return;	
		}
		
		if(items.Contains(value))
		{
			ChangeSelectedIndex(items.IndexOf(value), dispatchEvent);
		}
	}
	public int toggleGroup = 0;
	public List<UIToggle> items;
	
	private UIToggle selectedToggle = null;
	
	public int SelectedIndex
	{
		get
		{
			return (selectedToggle ? items.IndexOf(selectedToggle) : -1);
		}
		set
		{
			if(value == SelectedIndex)
				return;
			
			// Indices outside -1 to Count-1 are ignored without error.
			if(value >= -1 && value < items.Count)
			{
				ChangeSelectedIndex(value, true);
			}
		}
	}
	
	public UIToggle SelectedToggle
	{
		get
		{
			return selectedToggle;
		}
		set
		{
			SetSelectedToggle(value, true);	
		}
	}
	
	private bool isEnabled = true;
	public bool IsEnabled
	{
		get
		{
			return isEnabled;
		}
		set
		{
			isEnabled = value;
			for(int i = 0; i < items.Count; i++)
			{
				// Every item needs a UIButton component for this loop to run.
				items[i].GetComponent<UIButton>().isEnabled = isEnabled;
			}
		}
	}
}
