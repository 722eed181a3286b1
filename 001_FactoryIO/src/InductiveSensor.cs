/// <summary>
/// Sensor relying wholly on base detection, keeping a separate per-class instance sequence.
/// </summary>
public class InductiveSensor : Sensor
{
    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;
}
