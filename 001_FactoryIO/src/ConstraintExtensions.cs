/// <summary>
/// Bit-flag helpers for Constraint: IsSet tests for any shared bit, and Set and Clear edit the
/// variable through ref.
/// </summary>
internal static class ConstraintExtensions
{
    public static bool IsSet(this Constraint c, Constraint t)
    {
        return (c & t) != 0;
    }

    public static void Set(this ref Constraint c, Constraint t)
    {
        c |= t;
    }

    public static void Clear(this ref Constraint c, Constraint t)
    {
        c &= ~t;
    }
}
