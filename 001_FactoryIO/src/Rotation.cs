/// <summary>
/// A quarter turn of the selection about one axis, or none.
/// </summary>
public enum Rotation
{
    None,
    ClockWiseX,
    ClockWiseY,
    ClockWiseZ,
    CounterClockWiseX,
    CounterClockWiseY,
    CounterClockWiseZ
}
