using System;

/// <summary>
/// The palette's part categories; All (no bit) matches every part.
/// </summary>
[Flags]
public enum ComponentType
{
    All = 0,
    Items = 1,
    Conveyors = 2,
    Sensors = 4,
    Actuators = 8,
    Handling = 16,
    OperatorDevices = 32,
    Tanks = 64
}
