/*
 * Drives one AnimationClip on a Unity Animation component by hand instead of through playback. The
 * constructor registers the clip, IsActive makes it the component's clip and rewinds it, Time
 * moves the playhead and fires registered callbacks, and Sample applies the pose. Setting Time
 * does not sample, so callers set Time and then call Sample.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ManualAnimationControl
{
    Animation _animation;
    AnimationClip _clip;
    AnimationState _state;
    float _prevTime;

    class EventInfo
    {
        public float time;
        public Action action;
    }
    List<EventInfo> _events = new List<EventInfo>();

    public ManualAnimationControl(Animation animation, AnimationClip clip)
    {
        _animation = animation;
        _clip = clip;
        _animation.AddClip(_clip, _clip.name);
        _state = _animation[_clip.name];
    }

    public void AddEvent(float time, Action action)
    {
        _events.Add(new EventInfo {time = time, action = action});
    }

    public bool IsActive {
        get { return _animation.clip == _clip; }
        set {
            if (_animation.clip == _clip && value)
                return;
            if (value)
                _animation.clip = _clip;
            _state.time = 0;
            _prevTime = 0;
        }
    }

    public void Sample()
    {
        if (!IsActive)
            return;

        _state.enabled = true;
        _state.weight = 1;
        _animation.Sample();
        _state.enabled = false;
    }

    public float Time {
        get { return _state.time; }
        set {
            if (!IsActive)
                return;

            if (_state.time == value)  // evita sampling desnecessário
                return;

            for (int i = 0, count = _events.Count; i < count; i++)
            {
                // An event fires when the new time lies on a different side of it than the
                // previous time, in either direction: for an event at 1.0, moving from 0.5 to 1.5
                // compares 1 against -1.
                if (value.CompareTo(_events[i].time) != _prevTime.CompareTo(_events[i].time))
                    _events[i].action();
            }

            // Clamped to the range 0 to clip length, so 2.4 on a 2.0 clip stores 2.0.
            _state.time = _prevTime = Mathf.Min(Mathf.Max(value, 0), _state.length);
        }
    }

    public float Length {
        get { return _clip.length; }
    }
}
