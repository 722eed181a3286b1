/*
 * Adapts one ItemChoice to a bool property that a toggle can bind to; with no choice it reads
 * false and ignores writes.
 */
using UnityEngine;

public class CMEmitterItemNG : MonoBehaviour
{
    private ItemChoice _choice;

    public void Initialize(ItemChoice choice)
    {
        _choice = choice;
    }

    public bool ToUseValue
    {
        get
        {
            return _choice is { Used: true };
        }

        set
        {
            if (_choice != null)
                _choice.Used = value;
        }
    }
}
