using System;

/// <summary>
/// The groups (<see cref="BtCollisionFilterGroups"/>) a body or a ray collides with, as Bullet's short bit flags.
/// </summary>
[Flags]
public enum BtCollisionFilterMasks : short
{
    AllFilter = -1,
    // What the bodies of parts in edit mode (group StaticFilter) collide with.
    Static = AllFilter ^ (short)BtCollisionFilterGroups.StaticFilter,
    IgnoreCamerasAndGizmos = AllFilter ^ (short)BtCollisionFilterGroups.Cameras,
    Pickable = (short)(BtCollisionFilterGroups.DefaultFilter | BtCollisionFilterGroups.StaticFilter | BtCollisionFilterGroups.Floor),
    Selectable = (short)(BtCollisionFilterGroups.DefaultFilter | BtCollisionFilterGroups.StaticFilter)
}
