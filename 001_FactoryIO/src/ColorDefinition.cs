using System;
using UnityEngine;

/// <summary>
/// One colour a part can take: the primary colour (the body, a lamp that is on) and the secondary one (a lamp
/// that is off).
/// </summary>
[Serializable]
public class ColorDefinition
{
    public Color Primary;
    public Color Secondary;
}
