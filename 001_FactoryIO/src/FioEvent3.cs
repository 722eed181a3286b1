using System;

/// <summary>
/// FioEvent whose subscribers take 3 arguments.
/// </summary>
public class FioEvent<T1, T2, T3>
{
    private Action<T1, T2, T3> _handlers;

    public static FioEvent<T1, T2, T3> operator +(FioEvent<T1, T2, T3> fioEvent, Action<T1, T2, T3> handler)
    {
        fioEvent._handlers += handler;
        return fioEvent;
    }

    public static FioEvent<T1, T2, T3> operator -(FioEvent<T1, T2, T3> fioEvent, Action<T1, T2, T3> handler)
    {
        fioEvent._handlers -= handler;
        return fioEvent;
    }

    public void Invoke(T1 arg1, T2 arg2, T3 arg3)
    {
        _handlers?.Invoke(arg1, arg2, arg3);
    }
}
