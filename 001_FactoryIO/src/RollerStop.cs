/// <summary>
/// Gives every roller stop one shared instance-number sequence of its own.
/// </summary>
public class RollerStop : Stopper
{
	private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

	protected override NumberSequence InstanceNumbers => s_instanceNumbers;
}
