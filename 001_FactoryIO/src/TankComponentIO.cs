using UnityEngine;

/// <summary>
/// The tank: its fill valve, discharge valve and level meter, which the tank's modes map to points. The liquid is
/// emptied on a reset and on going back to edit.
/// </summary>
public class TankComponentIO : ComponentIO
{
    public TopValve topValve;
    public BottomValve bottomValve;
    public CapacitanceLevelMeter capacitanceLevelMeter;

    private LiquidHeightField _liquid;

    private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;

    protected override void Awake()
    {
        base.Awake();

        _liquid = topValve.GetComponent<LiquidHeightField>();
    }

    protected override void OnChangeToEdit()
    {
        ResetState();
    }

    /// <summary>
    /// Also resets the valves, which sit beside the liquid.
    /// </summary>
    protected override void ResetState()
    {
        base.ResetState();

        _liquid.Reset();
    }
}
