using System;

/// <summary>
/// An event that subscribers join with += and leave with -=; Invoke calls them in the order they joined.
/// </summary>
public class FioEvent
{
    private Action _handlers;

    public static FioEvent operator +(FioEvent fioEvent, Action handler)
    {
        fioEvent._handlers += handler;
        return fioEvent;
    }

    public static FioEvent operator -(FioEvent fioEvent, Action handler)
    {
        fioEvent._handlers -= handler;
        return fioEvent;
    }

    public void Invoke()
    {
        _handlers?.Invoke();
    }
}
