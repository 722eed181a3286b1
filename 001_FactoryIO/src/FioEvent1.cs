using System;

/// <summary>
/// FioEvent whose subscribers take one argument.
/// </summary>
public class FioEvent<T>
{
    private Action<T> _handlers;

    public static FioEvent<T> operator +(FioEvent<T> fioEvent, Action<T> handler)
    {
        fioEvent._handlers += handler;
        return fioEvent;
    }

    public static FioEvent<T> operator -(FioEvent<T> fioEvent, Action<T> handler)
    {
        fioEvent._handlers -= handler;
        return fioEvent;
    }

    public void Invoke(T arg)
    {
        _handlers?.Invoke(arg);
    }
}
