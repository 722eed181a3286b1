/// <summary>
/// Rising-edge detector: CLK is true only on a false-to-true change, so the inputs false, true,
/// true give false, true, false.
/// </summary>
public class RTRIG
{
    private bool previousValue;

    public bool CLK(bool val)
    {
        bool result = !previousValue && val;
        previousValue = val;
        return result;
    }
}
