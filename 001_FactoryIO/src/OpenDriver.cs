using EngineIO;
using UnityEngine;

/// <summary>
/// The SDK driver: external programs read and write the simulator's points in the EngineIO memory map, where every
/// point keeps its value and name. Each frame it looks at the map so that the names and values an external program
/// changed raise the map's events. Runs only with a valid licence that unlocks it.
/// </summary>
public class OpenDriver : DriverBase
{
    public override string DriverName => "Open";

    public override bool IsServer => true;

    protected override void Update()
    {
        base.Update();

        if (!_license.Data.Valid || !Application.genuine || !_license.OpenDriverUnlocked)
            return;

        MemoryMap.Instance.Update();
    }
}
