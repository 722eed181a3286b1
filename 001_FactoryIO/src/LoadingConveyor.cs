/// <summary>
/// Gives every loading conveyor one shared instance-number sequence of its own.
/// </summary>
public class LoadingConveyor : RollerConveyor
{
	private static readonly NumberSequence s_instanceNumbers = new NumberSequence();

	protected override NumberSequence InstanceNumbers => s_instanceNumbers;
}
