// Stand-in for the game engine's player loop. Not an engine class: the start and the tests call it to run
// frames, in the engine's order: input, scene loads, Start, FixedUpdate, Update, coroutines, animations, Invoke,
// LateUpdate, OnGUI, end of frame, then the objects destroyed during the frame. A SynchronizationContext installed
// on the thread that runs the frames is pumped each frame, so BackgroundWorker progress reaches the main thread as
// in the engine.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> _gameObjects = new List<GameObject>();
        static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        static readonly List<(Object target, float due)> _pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameSynchronizationContext _context = new FrameSynchronizationContext();

        /// <summary>The default frame length, in seconds, for a Frame() call without one.</summary>
        public const float DefaultDeltaTime = 1f / 60f;

        /// <summary>Raised once a frame after LateUpdate, where the engine would draw the IMGUI; the start uses it.</summary>
        public static event Action GuiPass;

        internal static void Register(GameObject go)
        {
            InstallContext();
            _gameObjects.Add(go);
        }
        internal static void Unregister(GameObject go) => _gameObjects.Remove(go);
        internal static IEnumerable<GameObject> AllGameObjects() => _gameObjects.Where(go => go).ToList();

        /// <summary>The main thread's context: what is posted to it runs at the start of the next frame.</summary>
        internal static SynchronizationContext MainThreadContext => _context;

        /// <summary>Makes the calling thread the engine's main thread: its posts are run by Frame().</summary>
        public static void InstallContext()
        {
            if (SynchronizationContext.Current != _context) SynchronizationContext.SetSynchronizationContext(_context);
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue((type, name), out MethodInfo m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethodDefinition)
                        .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                _methods[(type, name)] = m;
                return m;
            }
        }

        internal static bool CallMessage(Behaviour b, string message, object arg = null)
        {
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (result is System.Collections.IEnumerator routine && b is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour b)
            {
                _behaviours.Add(b);
                if (b.gameObject.activeInHierarchy) Activate(b);
            }
        }

        static List<Behaviour> _loading;

        /// <summary>
        /// Runs a scene builder as the engine loads a scene: the objects it makes are all in place, active, before any
        /// of their scripts wakes; then each script gets Awake and OnEnable, in the order the builder added them.
        /// </summary>
        internal static void LoadScene(Action build)
        {
            var loading = _loading = new List<Behaviour>();
            try { build(); }
            finally { _loading = null; }
            foreach (Behaviour b in loading.OrderBy(ExecutionOrder))
                if (!b._destroyed && b.gameObject.activeInHierarchy) Activate(b);
        }

        /// <summary>
        /// The project's script execution order (the engine's project settings, which the host gives): scripts of a
        /// type with a lower number wake before the others that wake with them; 0 for the types not in it.
        /// </summary>
        public static readonly Dictionary<Type, int> ScriptExecutionOrder = new Dictionary<Type, int>();

        static int ExecutionOrder(Behaviour b)
        {
            for (Type t = b.GetType(); t != null; t = t.BaseType)
                if (ScriptExecutionOrder.TryGetValue(t, out int order)) return order;
            return 0;
        }

        static void Activate(Behaviour b)
        {
            if (_loading != null)
            {
                if (!_loading.Contains(b)) _loading.Add(b);
                return;
            }
            if (!b.Awoken)
            {
                b.Awoken = true;
                CallMessage(b, "Awake");
                if (b._destroyed || !b.gameObject.activeInHierarchy) return;
            }
            if (b.enabled && !b.Enabled)
            {
                b.Enabled = true;
                CallMessage(b, "OnEnable");
            }
        }

        static void Deactivate(Behaviour b, bool stopCoroutines)
        {
            if (b.Enabled)
            {
                b.Enabled = false;
                CallMessage(b, "OnDisable");
            }
            if (stopCoroutines && b is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.gameObject.activeInHierarchy) return;
            if (b.enabled) Activate(b);
            else Deactivate(b, false);
        }

        internal static void ApplyActivation(List<GameObject> tree, List<bool> before)
        {
            var changed = new List<(Behaviour b, bool now)>();
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject go = tree[i];
                bool now = go.activeInHierarchy;
                if (now == before[i]) continue;
                foreach (Behaviour b in go.ComponentList.OfType<Behaviour>())
                    changed.Add((b, now));
            }
            foreach ((Behaviour b, bool now) in changed.OrderBy(c => ExecutionOrder(c.b)))
            {
                if (b._destroyed) continue;
                if (now) Activate(b);
                else Deactivate(b, true);
            }
        }

        internal static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is Behaviour b)
            {
                if (b.gameObject.activeInHierarchy) Deactivate(b, true);
                if (b.Awoken) CallMessage(b, "OnDestroy");
                _behaviours.Remove(b);
            }
            c.gameObject?.RemoveComponent(c);
            c._destroyed = true;
        }

        internal static void ScheduleDestroy(Object obj, float delay) => _pendingDestroy.Add((obj, Time.time + delay));

        static bool Runs(Behaviour b) => !b._destroyed && b.Enabled && b.enabled && b.gameObject.activeInHierarchy;

        static void CallAll(string message)
        {
            foreach (Behaviour b in _behaviours.ToList())
                if (Runs(b)) CallMessage(b, message);
        }

        static void RunStarts()
        {
            foreach (Behaviour b in _behaviours.ToList())
            {
                if (b.Started || !Runs(b)) continue;
                b.Started = true;
                CallMessage(b, "Start");
            }
        }

        static void RunCoroutines(Coroutine.Phase phase)
        {
            foreach (MonoBehaviour mb in _behaviours.OfType<MonoBehaviour>().ToList())
            {
                if (mb._destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (Coroutine co in mb.Coroutines.ToList())
                    if (co.Waits(phase)) co.Step();
            }
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in _behaviours.OfType<MonoBehaviour>().ToList())
            {
                if (mb._destroyed || !mb.gameObject.activeInHierarchy) continue;
                foreach (InvokeEntry entry in mb.Invokes.ToList())
                {
                    if (entry.Due > Time.time || !mb.Invokes.Contains(entry)) continue;
                    if (entry.Repeat > 0f) entry.Due += entry.Repeat;
                    else mb.Invokes.Remove(entry);
                    CallMessage(mb, entry.MethodName);
                }
            }
        }

        static bool _inFrame, _shutdownPending;

        internal static void Shutdown()
        {
            _shutdownPending = true;
            if (!_inFrame) DoShutdown();
        }

        static void DoShutdown()
        {
            _shutdownPending = false;
            Broadcast("OnApplicationQuit");
            foreach (GameObject go in _gameObjects.ToList())
                if (go && go.transform.parent == null) go.DestroyNow();
        }

        /// <summary>Runs one frame of deltaTime seconds of unscaled time.</summary>
        public static void Frame(float deltaTime = DefaultDeltaTime)
        {
            if (Application.HasQuit && !_shutdownPending) return;
            _inFrame = true;
            try { RunFrame(deltaTime); }
            finally { _inFrame = false; }
            if (_shutdownPending) DoShutdown();
        }

        static void RunFrame(float deltaTime)
        {
            InstallContext();
            _context.Pump();
            Time.BeginFrame(deltaTime);
            EngineInput.BeginFrame();
            EngineScenes.RunPending();
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time && Time.timeScale > 0f)
            {
                Time.BeginFixedStep();
                CallAll("FixedUpdate");
                Time.EndFixedStep();
                RunCoroutines(Coroutine.Phase.Fixed);
            }
            RunStarts();
            CallAll("Update");
            RunCoroutines(Coroutine.Phase.Frame);
            Animation.AdvanceAll(Time.deltaTime);
            RunInvokes();
            CallAll("LateUpdate");
            RunGui();
            GuiPass?.Invoke();
            RunCoroutines(Coroutine.Phase.EndOfFrame);
            foreach (var entry in _pendingDestroy.Where(p => p.due <= Time.time).ToList())
            {
                _pendingDestroy.Remove(entry);
                if (entry.target) entry.target.DestroyNow();
            }
        }

        /// <summary>
        /// Calls OnGUI on every running behaviour that has one: for each input event of the frame a Layout pass and
        /// then the event, and last a Layout and a Repaint pass, with Event.current set, as the engine does.
        /// </summary>
        static void RunGui()
        {
            List<Event> events = EngineInput.PendingEvents.ToList();
            EngineInput.PendingEvents.Clear();
            List<MonoBehaviour> guis = _behaviours.OfType<MonoBehaviour>().Where(b => Runs(b) && FindMethod(b.GetType(), "OnGUI") != null).ToList();
            if (guis.Count == 0) return;
            Vector2 mouse = EngineInput.GuiMousePosition;
            events.Add(new Event { type = EventType.Repaint });
            try
            {
                foreach (Event e in events)
                {
                    e.mousePosition = mouse;
                    OnGuiPass(guis, e.CopyAs(EventType.Layout), true);
                    OnGuiPass(guis, e, false);
                }
            }
            finally { Event.current = null; }
        }

        static void OnGuiPass(List<MonoBehaviour> guis, Event e, bool layout)
        {
            foreach (MonoBehaviour b in guis)
            {
                if (!Runs(b) || (layout && !b.useGUILayout)) continue;
                Event.current = e;
                GUI.BeginCall(b);
                CallMessage(b, "OnGUI");
            }
        }

        /// <summary>Runs frames until the predicate holds or maxFrames have run; answers whether it held.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 600, float deltaTime = DefaultDeltaTime)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Frame(deltaTime);
            }
            return done();
        }

        /// <summary>Calls a message (OnApplicationQuit, OnApplicationFocus...) on every running behaviour.</summary>
        public static void Broadcast(string message)
        {
            foreach (Behaviour b in _behaviours.ToList())
                if (!b._destroyed && b.gameObject.activeInHierarchy) CallMessage(b, message);
        }

        /// <summary>Destroys every object at once and resets the clock: a fresh engine for the next test.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _gameObjects.ToList())
                if (go && go.transform.parent == null) go.DestroyNow();
            _gameObjects.Clear();
            _behaviours.Clear();
            _pendingDestroy.Clear();
            _shutdownPending = false;
            _context.Pump();
            Time.Reset();
            Application.ResetState();
            EngineInput.Reset();
            GUI.Reset();
            Screen.Reset();
            Animation.ResetAll();
            EngineScenes.Reset();
        }

        sealed class FrameSynchronizationContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override SynchronizationContext CreateCopy() => this;

            public void Pump()
            {
                int count = _queue.Count;
                for (int i = 0; i < count && _queue.TryDequeue(out var item); i++)
                {
                    try { item.Item1(item.Item2); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
    }
}
