using System;

/// <summary>
/// FioEvent whose subscribers take 2 arguments.
/// </summary>
public class FioEvent<T1, T2>
{
    private Action<T1, T2> _handlers;

    public static FioEvent<T1, T2> operator +(FioEvent<T1, T2> fioEvent, Action<T1, T2> handler)
    {
        fioEvent._handlers += handler;
        return fioEvent;
    }

    public static FioEvent<T1, T2> operator -(FioEvent<T1, T2> fioEvent, Action<T1, T2> handler)
    {
        fioEvent._handlers -= handler;
        return fioEvent;
    }

    public void Invoke(T1 arg1, T2 arg2)
    {
        _handlers?.Invoke(arg1, arg2);
    }
}
