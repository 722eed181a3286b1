/*
 * Treats an int as a set of items, where bit i stands for keys[i]. Set ORs that bit in. IsSet
 * tests it. A key not in the array leaves the code unchanged and reads as false.
 */
using System;
using UnityEngine;

public static class ItemCode
{
    public static void Set(ref int code, string[] keys, string key)
    {
        int index = Array.IndexOf(keys, key);
        code |= index < 0 ? 0 : 1 << index;
    }

    public static bool IsSet(int code, string[] keys, string key)
    {
        int index = Array.IndexOf(keys, key);
        return index >= 0 && (code & (1 << index)) != 0;
    }
}
