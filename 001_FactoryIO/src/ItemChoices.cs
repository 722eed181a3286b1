/*
 * Builds the part and base choice lists from an EmitterItems asset, keeping only prefabs present
 * in the available list. The key arrays follow the full possible lists, so a key's index is its
 * bit position in an item code. UpdateParts and UpdateBases set each choice's Used flag from such
 * a bitmask.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemChoices
{
    public List<ItemChoice> Bases { get; private set; }
    public List<ItemChoice> Parts { get; private set; }
    public string[] BaseKeys { get; private set; }
    public string[] PartKeys { get; private set; }

    public ItemChoices(EmitterItems possibleItems, List<GameObject> availableItems, bool allowEmpty)
    {
        Parts = new List<ItemChoice>();
        Bases = new List<ItemChoice>();

        // The arrays are sized from all possible items, so bit positions don't shift when some
        // prefabs are unavailable.
        PartKeys = new string[possibleItems.parts.Count];
        BaseKeys = new string[possibleItems.bases.Count];

        BuildChoices(possibleItems.parts, availableItems, Parts, PartKeys, allowEmpty);
        BuildChoices(possibleItems.bases, availableItems, Bases, BaseKeys, allowEmpty);
    }

    void BuildChoices(List<GameObject> possible, List<GameObject> available, List<ItemChoice> choices, string[] keys, bool allowEmpty)
    {
        // The optional empty entry comes first and has a null key.
        if (allowEmpty)
            choices.Add(new ItemChoice(null, null));

        for (int i = 0; i < keys.Length; i++)
        {
            var go = possible[i];
            ComponentIO component = go == null ? null : go.GetComponent<ComponentIO>();
            // The key is null for a null prefab or one without a ComponentIO.
            keys[i] = component == null ? null : component.nameKey;

            // Keys are filled for every prefab, but only available ones become choices.
            if (available.Contains(go))
                choices.Add(new ItemChoice(go, keys[i]));
        }
    }

    public void UpdateParts(int code)
    {
        UpdateItems(code, Parts, PartKeys);
    }

    public void UpdateBases(int code)
    {
        UpdateItems(code, Bases, BaseKeys);
    }

    void UpdateItems(int code, List<ItemChoice> choices, string[] keys)
    {
        // For example, with keys [A,B,C] and code 5 (binary 101), A and C are used and B is not.
        foreach (var part in choices)
            part.Used = ItemCode.IsSet(code, keys, part.Key);
    }
}
