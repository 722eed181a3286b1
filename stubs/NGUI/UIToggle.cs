// Stand-in for NGUI's UIToggle: an on/off value that fires onChange on each real change; toggles sharing a
// non-zero group are exclusive. A click (the event system's OnClick message) flips it.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    static readonly List<UIToggle> All = new List<UIToggle>();

    public static UIToggle current;

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    bool _value;

    public UIToggle()
    {
        lock (All) All.Add(this);
    }

    public bool value
    {
        get => _value;
        set
        {
            if (_value == value) return;
            _value = value;
            if (value && group != 0)
            {
                UIToggle[] others;
                lock (All)
                {
                    All.RemoveAll(t => !t);
                    others = All.ToArray();
                }
                foreach (UIToggle other in others)
                    if (other != this && other.group == group && other._value) other.value = false;
            }
            UIToggle previous = current;
            current = this;
            try
            {
                EventDelegate.Execute(onChange);
            }
            finally
            {
                current = previous;
            }
        }
    }

    void OnClick()
    {
        if (!enabled) return;
        // A toggle in a group stays on when clicked again; a lone one flips.
        value = group != 0 || !_value;
    }
}
