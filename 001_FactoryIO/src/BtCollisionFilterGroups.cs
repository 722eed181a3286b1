using System;

/// <summary>
/// The collision groups a body or a ray belongs to, as Bullet's short bit flags: a pair is tested only when each one's
/// group is in the other's mask (<see cref="BtCollisionFilterMasks"/>).
/// </summary>
[Flags]
public enum BtCollisionFilterGroups : short
{
    DefaultFilter = 1,
    StaticFilter = 2,
    Floor = 4,
    Cameras = 8,
    RayCast = 16
}
