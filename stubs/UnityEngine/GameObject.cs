// Stand-in for the game engine's GameObject: name, tag, layer, active state, components and the searches by
// name, path and tag, as the engine documents them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        readonly HashSet<Type> _adding = new HashSet<Type>();
        bool _activeSelf = true;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool inactive)
        {
            this.name = name;
            _activeSelf = !inactive;
            EngineLoop.Register(this);
            var t = new Transform();
            t.Attach(this);
            ComponentList.Add(t);
        }

        public Transform transform => (Transform)ComponentList[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public string tag
        {
            get => _tag;
            set => _tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !_destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => _tag == tag;

        public void SetActive(bool value) => SetActive(value, false);

        internal void SetActive(bool value, bool quiet)
        {
            if (_activeSelf == value) return;
            if (quiet) { _activeSelf = value; return; }
            List<GameObject> tree = transform.SelfAndDescendants().Select(t => t.gameObject).ToList();
            var before = tree.Select(go => go.activeInHierarchy).ToList();
            _activeSelf = value;
            EngineLoop.ApplyActivation(tree, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // Components that require each other: a type being added is not added again for the ones it requires.
            _adding.Add(componentType);
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (needed != null && !_adding.Contains(needed) && GetComponent(needed) == null) AddComponent(needed);
            _adding.Remove(componentType);
            Component c = AddComponentUninitialized(componentType);
            GameObjectCloner.FillSerializedDefaults(c, 0);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        internal Component AddComponentUninitialized(Type componentType)
        {
            if (componentType == typeof(Transform) || (componentType == typeof(RectTransform) && transform is RectTransform)) return transform;
            if (componentType == typeof(RectTransform))
            {
                var rect = new RectTransform();
                rect.Attach(this);
                transform.MoveTo(rect);
                ComponentList[0] = rect;
                return rect;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.Attach(this);
            ComponentList.Add(c);
            return c;
        }

        internal void RemoveComponent(Component c) => ComponentList.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => ComponentList.FirstOrDefault(c => c && type.IsInstanceOfType(c));
        public Component GetComponent(string type) => ComponentList.FirstOrDefault(c => c && c.GetType().Name == type);
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && (!(component is Object o) || o);
        }
        public T[] GetComponents<T>() => ComponentList.Where(c => c).OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => ComponentList.Where(c => c && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.SelfAndDescendants()
            .Where(t => includeInactive || t.gameObject.activeInHierarchy)
            .SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => GetComponentsInChildren<Component>(includeInactive).Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in ComponentList.ToList())
                if (c is MonoBehaviour mb && mb) received |= EngineLoop.CallMessage(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject root in EngineLoop.AllGameObjects().Where(go => go.transform.parent == null && go.activeInHierarchy && go.name == parts[0]))
                {
                    Transform found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                if (rooted) return null;
                foreach (GameObject go in EngineLoop.AllGameObjects().Where(go => go.activeInHierarchy && go.name == parts[0]))
                {
                    Transform found = go.transform.Find(string.Join("/", parts.Skip(1)));
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            return EngineLoop.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => EngineLoop.AllGameObjects().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);

        internal override void DestroyNow()
        {
            if (_destroyed) return;
            foreach (Transform child in transform.Children.ToList()) child.gameObject.DestroyNow();
            List<GameObject> tree = new List<GameObject> { this };
            var before = new List<bool> { activeInHierarchy };
            _activeSelf = false;
            EngineLoop.ApplyActivation(tree, before);
            Transform t = transform;
            foreach (Component c in ComponentList.ToList())
                if (c != t) EngineLoop.DestroyComponent(c);
            t.DetachFromParent();
            EngineLoop.DestroyComponent(t);
            base.DestroyNow();
            EngineLoop.Unregister(this);
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
