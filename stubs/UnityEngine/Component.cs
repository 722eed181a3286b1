// Stand-in for the game engine's Component, Behaviour and MonoBehaviour: the life cycle (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy) is run by EngineLoop; coroutines and Invoke as documented.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject _gameObject;

        internal void Attach(GameObject go) => _gameObject = go;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;
        public override string name { get => _gameObject?.name ?? base.name; set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
        public string tag { get => _gameObject.tag; set => _gameObject.tag = value; }

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public Component GetComponent(string type) => _gameObject.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public Component[] GetComponents(Type type) => _gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => _gameObject.GetComponentInChildren(type);
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => _gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => _gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => _gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => _gameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => _gameObject.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => _gameObject.SendMessage(methodName, value, options);

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            if (this is Transform) { _gameObject?.DestroyNow(); return; }
            EngineLoop.DestroyComponent(this);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool Awoken, Enabled, Started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                EngineLoop.EnabledChanged(this);
            }
        }
        internal void SetEnabledQuietly(bool value) => _enabled = value;

        public bool isActiveAndEnabled => _enabled && Enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal readonly List<InvokeEntry> Invokes = new List<InvokeEntry>();

        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Coroutines.Add(co);
            co.Step();
            return co;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var method = EngineLoop.FindMethod(GetType(), methodName);
            object result = method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
            return StartCoroutine((IEnumerator)result);
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) return;
            routine.Stop();
            Coroutines.Remove(routine);
        }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Coroutines.Where(c => c.Routine == routine).ToList()) StopCoroutine(co);
        }
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Coroutines.Where(c => c.MethodName == methodName).ToList()) StopCoroutine(co);
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToList()) co.Stop();
            Coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => Invokes.Add(new InvokeEntry(methodName, Time.time + time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Invokes.Add(new InvokeEntry(methodName, Time.time + time, repeatRate));
        public void CancelInvoke() => Invokes.Clear();
        public void CancelInvoke(string methodName) => Invokes.RemoveAll(i => i.MethodName == methodName);
        public bool IsInvoking() => Invokes.Count > 0;
        public bool IsInvoking(string methodName) => Invokes.Any(i => i.MethodName == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    internal class InvokeEntry
    {
        public readonly string MethodName;
        public float Due;
        public readonly float Repeat;
        public InvokeEntry(string methodName, float due, float repeat)
        {
            MethodName = methodName;
            Due = due;
            Repeat = repeat;
        }
    }
}
