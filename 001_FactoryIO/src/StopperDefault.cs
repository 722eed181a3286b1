/// <summary>
/// Drives a stopper blade every frame, in any context: StopperSpeed while the bit is on,
/// -StopperSpeed while it is off.
/// </summary>
public class StopperDefault : OperatingMode
{
	private Stopper _blade;

	private BitOutput _stop = new BitOutput("$C_Stopper_OM_Default_T_OnOff_NAME");

	protected override void Awake()
	{
		base.Awake();
		_blade = component as Stopper;
		CreateGroupIO("Default", anchor, _stop);
	}

	private void Update()
	{
		_blade.TargetSpeed = _blade.StopperSpeed * (_stop.Value ? 1f : (-1f));
	}
}
