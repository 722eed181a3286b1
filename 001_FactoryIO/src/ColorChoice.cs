using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The colour of a part, chosen from the part's colour list by index; the part's renderers and lamps follow
/// Changed.
/// </summary>
public class ColorChoice : MonoBehaviour
{
    [SerializeField] ColorDefinitions _colors;
    [SerializeField] int _choiceIndex;

    public event Action<ColorDefinition> Changed;

    /// <summary>
    /// The list asset itself, so parts that share a list give the same reference.
    /// </summary>
    public IReadOnlyList<ColorDefinition> Colors => _colors;

    public ColorDefinition Current => _colors[_choiceIndex];

    public int ChoiceIndex
    {
        get { return _choiceIndex; }
        set
        {
            if (value == _choiceIndex)
                return;

            _choiceIndex = value;
            Changed?.Invoke(Current);
        }
    }
}
