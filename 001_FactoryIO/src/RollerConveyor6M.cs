/// <summary>
/// Gives every 6M roller conveyor one shared instance-number sequence of its own.
/// </summary>
public class RollerConveyor6M : RollerConveyor
{
	private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

	protected override NumberSequence InstanceNumbers => s_instanceNumbers;
}
