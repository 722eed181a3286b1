using System;

/// <summary>
/// One column of the liquid height field as it is built from the liquid mesh and saved with the tank: its cell,
/// whether it can hold liquid, and the mesh vertices above it.
/// </summary>
[Serializable]
public struct LiquidColumnData
{
    public int X;
    public int Z;
    public bool Liquid;
    public int[] Vertices;
}
