// Stand-in for the game engine's legacy animation (Animation, AnimationState, AnimationClip) and AnimationCurve.
// No pose is applied to the objects: a clip keeps its curves and length, and a playing state's time advances
// each frame by its speed, then the state stops and rewinds at either end of the clip (the engine's default wrap
// mode), so isPlaying and time behave as documented; as the time passes a clip's event, forwards or backwards, the
// event's function is called on the animated object's scripts. AnimationCurve evaluates its keys with Hermite
// interpolation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }

        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) { _keys = keys.OrderBy(k => k.time).ToArray(); }

        internal Keyframe[] Keys => _keys;

        /// <summary>The value at the time; before the first key and after the last the end values hold.</summary>
        public float Evaluate(float time)
        {
            if (_keys.Length == 0) return 0f;
            if (time <= _keys[0].time) return _keys[0].value;
            Keyframe last = _keys[_keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (_keys[i].time < time) i++;
            Keyframe k0 = _keys[i - 1], k1 = _keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }
    }

    /// <summary>A call that a clip makes at its time: the function, on the animated object's scripts, with the int parameter.</summary>
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
        public float time { get; set; }
        public int intParameter { get; set; }
    }

    public sealed class AnimationClip : Object
    {
        Dictionary<(string, Type, string), AnimationCurve> _curves = new Dictionary<(string, Type, string), AnimationCurve>();
        List<AnimationEvent> _events = new List<AnimationEvent>();

        internal IEnumerable<AnimationEvent> Events => _events;

        public void AddEvent(AnimationEvent evt) => _events.Add(evt);

        /// <summary>The time of the last key of the clip's curves.</summary>
        public float length => _curves.Values.Select(c => c.Keys).Where(k => k.Length > 0).Select(k => k[k.Length - 1].time).DefaultIfEmpty(0f).Max();

        /// <summary>Adds the curve of a property (how a clip gets its content and length); no pose is applied here.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            if (curve == null) _curves.Remove((relativePath, type, propertyName));
            else _curves[(relativePath, type, propertyName)] = curve;
        }

        internal override void AfterClone()
        {
            _curves = new Dictionary<(string, Type, string), AnimationCurve>(_curves);
            _events = new List<AnimationEvent>(_events);
        }
    }

    public sealed class AnimationState
    {
        internal readonly Animation Owner;
        internal bool Playing;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            Owner = owner;
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }
        public string name { get; }
        public bool enabled
        {
            get => Playing;
            set
            {
                Playing = value;
                if (value) Animation.Started(Owner);
            }
        }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public float length => clip.length;

        /// <summary>
        /// Moves the time by the frame, calling the events that it passes as SendMessage does; past either end of the
        /// clip the state stops and rewinds.
        /// </summary>
        internal void Advance(float deltaTime)
        {
            float from = time;
            time += deltaTime * speed;
            foreach (AnimationEvent e in clip.Events.ToList())
                if (time > from ? e.time > from && e.time <= time : e.time < from && e.time >= time)
                    Owner.gameObject.SendMessage(e.functionName, e.intParameter);
            if (time <= length && time >= 0f) return;
            Playing = false;
            time = 0f;
        }
    }

    public sealed class Animation : Behaviour
    {
        static readonly HashSet<Animation> _active = new HashSet<Animation>();
        List<AnimationState> _states = new List<AnimationState>();
        AnimationClip _clip;

        /// <summary>The default clip; setting it adds it under its name.</summary>
        public AnimationClip clip
        {
            get => _clip;
            set
            {
                _clip = value;
                if (value != null && this[value.name] == null) AddClip(value, value.name);
            }
        }
        public bool isPlaying => _states.Any(s => s.Playing);

        public AnimationState this[string name] => _states.FirstOrDefault(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            _states.RemoveAll(s => s.name == newName);
            _states.Add(new AnimationState(this, clip, newName));
        }

        public bool Play() => _clip != null && Play(_clip.name);

        /// <summary>Plays the state from its current time and stops the others.</summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            if (state == null || !isActiveAndEnabled) return false;
            foreach (AnimationState other in _states)
                if (other != state) StopState(other);
            state.weight = 1f;
            state.enabled = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in _states) StopState(s);
        }

        static void StopState(AnimationState s)
        {
            s.Playing = false;
            s.time = 0f;
        }

        /// <summary>Would put the objects in the pose of the enabled states' time; no pose is applied here.</summary>
        public void Sample() { }

        internal static void Started(Animation animation) => _active.Add(animation);

        /// <summary>A clone made by Instantiate gets states of its own, stopped, with the original's speed and time.</summary>
        internal override void AfterClone()
        {
            _states = _states.Select(s => new AnimationState(this, s.clip, s.name) { speed = s.speed, time = s.time }).ToList();
        }

        /// <summary>Called by EngineLoop after Update: advances the playing states of the running animations.</summary>
        internal static void AdvanceAll(float deltaTime)
        {
            foreach (Animation a in _active.ToList())
            {
                if (!a) { _active.Remove(a); continue; }
                if (!a.isActiveAndEnabled) continue;
                foreach (AnimationState s in a._states.ToList())
                    if (s.Playing) s.Advance(deltaTime);
                if (!a.isPlaying) _active.Remove(a);
            }
        }

        internal static void ResetAll() => _active.Clear();
    }
}
