/// <summary>
/// Sensor using only the base detection, with its own per-class instance number sequence.
/// </summary>
public class DiffusePhotoelectricSensor : Sensor
{
    static readonly NumberSequence s_instanceNumbers = new NumberSequence();

    protected override NumberSequence InstanceNumbers => s_instanceNumbers;
}
