// Stand-in for NGUI's UITweener and TweenAlpha: a tween runs while enabled, after its delay, from its
// start to its end value over its duration (game time or real time), then disables itself and fires
// onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once }

    public Style style = Style.Once;
    public float duration = 1f;
    public float delay;
    public bool ignoreTimeScale = true;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float _factor;
    bool _started;
    float _startTime;

    // Back to the start value; the delay counts again from the next frame.
    public void ResetToBeginning()
    {
        _started = false;
        _factor = 0f;
        OnUpdate(0f, false);
    }

    public void PlayForward()
    {
        enabled = true;
    }

    void Update()
    {
        float now = ignoreTimeScale ? RealTime.time : Time.time;
        float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        if (!_started)
        {
            _started = true;
            _startTime = now + delay;
        }
        if (now < _startTime) return;
        _factor = duration > 0f ? Mathf.Clamp01(_factor + delta / duration) : 1f;
        OnUpdate(_factor, _factor >= 1f);
        if (_factor < 1f) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    // The alpha of the widget or panel on the same object.
    float value
    {
        get
        {
            UIRect rect = GetComponent<UIRect>();
            return rect != null ? rect.alpha : 1f;
        }
        set
        {
            UIRect rect = GetComponent<UIRect>();
            if (rect != null) rect.alpha = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    // Fades the object's widget or panel from its current alpha to the given one.
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = go.GetComponent<TweenAlpha>();
        if (tween == null) tween = go.AddComponent<TweenAlpha>();
        tween.from = tween.value;
        tween.to = alpha;
        tween.duration = duration;
        tween.ResetToBeginning();
        tween.enabled = true;
        if (duration <= 0f)
        {
            tween.OnUpdate(1f, true);
            tween.enabled = false;
        }
        return tween;
    }
}
