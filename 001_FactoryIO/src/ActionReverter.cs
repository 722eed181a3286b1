using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Applies a change that the user must confirm: once applied, a countdown runs on the host and the previous value
/// is put back unless Keep is called before it ends.
/// </summary>
public class ActionReverter<T>
{
    private const int RevertSeconds = 15;

    private readonly MonoBehaviour _host;
    private readonly Func<T, bool> _apply;
    private Coroutine _countdown;
    private T _revertTo;

    public event Action RevertCountdownStarted;
    public event Action<int> RevertSecondsRemaining;
    public event Action RevertExecuted;

    /// <param name="apply">Applies a value; returns false when nothing changed, and then no countdown starts.</param>
    public ActionReverter(MonoBehaviour host, Func<T, bool> apply)
    {
        _host = host;
        _apply = apply;
    }

    public void Apply(T value, T revertTo)
    {
        Keep();
        if (!_apply(value))
            return;

        _revertTo = revertTo;
        RevertCountdownStarted?.Invoke();
        _countdown = _host.StartCoroutine(Countdown());
    }

    public void Keep()
    {
        if (_countdown == null)
            return;

        _host.StopCoroutine(_countdown);
        _countdown = null;
    }

    public void Revert()
    {
        if (_countdown == null)
            return;

        Keep();
        _apply(_revertTo);
        RevertExecuted?.Invoke();
    }

    private IEnumerator Countdown()
    {
        for (int seconds = RevertSeconds; seconds > 0; seconds--)
        {
            RevertSecondsRemaining?.Invoke(seconds);
            yield return new WaitForSecondsRealtime(1f);
        }
        Revert();
    }
}
