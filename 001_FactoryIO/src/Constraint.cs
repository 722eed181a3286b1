using System;

/// <summary>
/// What a part may not do in Edit mode; a set flag forbids it (Floored: placed on the floor only).
/// </summary>
[Flags]
public enum Constraint
{
    Default = 0,
    Floored = 1,
    FineRotation = 2,
    FinePosition = 4,
    RotationX = 8,
    RotationY = 16,
    RotationZ = 32,
    Static = 64
}
