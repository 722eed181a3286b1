using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds parts in the scene that TestScene loads as their prefabs would have been (only what the part's code looks
/// up and reads), and drives them: points in, frames run, points out.
/// </summary>
public static class PartBench
{
    public const float Dt = 1f / 60f;

    static GameObject s_prefabs;

    static readonly Dictionary<Type, Type> Art = new Dictionary<Type, Type>
    {
        [typeof(AudioSource)] = typeof(AudioSource),
        [typeof(Renderer)] = typeof(MeshRenderer),
        [typeof(UnityEngine.UI.Text)] = typeof(UnityEngine.UI.Text),
        [typeof(LensFlare)] = typeof(LensFlare),
    };

    /// <summary>The start's scene, with the welcome window that it shows on the first frame closed.</summary>
    public static void Scene()
    {
        TestScene.Load();
        TestScene.Get<FactoryIO.Scripting.UI>().CloseAllWindows();
        EngineLoop.Frame(Dt);
    }

    /// <summary>
    /// The part, then its modes, on an inactive object; setup adds the children and sets the fields the code reads;
    /// the sound, lamp, label and object fields left empty get one of the object's own; then the object wakes.
    /// </summary>
    public static T Part<T>(Action<T> setup, params Type[] modes) where T : ComponentIO
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        T part = go.AddComponent<T>();
        foreach (Type mode in modes)
            go.AddComponent(mode);
        go.AddComponent<AudioSource>();
        setup?.Invoke(part);
        foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
        {
            foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.GetValue(script) == null))
            {
                if (Art.TryGetValue(f.FieldType, out Type art))
                    f.SetValue(script, go.GetComponent(art) ?? go.AddComponent(art));
                else if (f.FieldType == typeof(GameObject))
                    f.SetValue(script, Node(go, f.Name).gameObject);
            }
        }
        go.SetActive(true);
        return part;
    }

    public static Transform Node(UnityEngine.Object parent, string name, Vector3 localPosition = default)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent is GameObject go ? go.transform : (parent as Component)?.transform, false);
        t.localPosition = localPosition;
        return t;
    }

    public static T Add<T>(Component on) where T : Component => on.gameObject.AddComponent<T>();

    /// <summary>A body with a box shape of the given half size; mass 0 makes it kinematic.</summary>
    public static BtRigidBody Body(Component parent, string name, Vector3 position, Vector3 half, float mass = 1f,
        ShapeMaterial material = default)
    {
        Transform t = Node(parent, name);
        t.gameObject.SetActive(false);
        t.position = position;
        BtBoxShape shape = Add<BtBoxShape>(t);
        (shape.extents, shape.material) = (half, material);
        BtRigidBody rb = Add<BtRigidBody>(t);
        Set(rb, "mass", mass);
        Set(rb, "isKinematic", mass == 0f);
        t.gameObject.SetActive(true);
        return rb;
    }

    public static BtRigidBody Rb(Component c) => c.GetComponent<BtRigidBody>();

    /// <summary>A body sliding along axis within lo..hi against b (or the world), after its servo's set point or its motor.</summary>
    public static BtSliderConstraint Slider(Component parent, string name, Vector3 position, Vector3 axis, float lo, float hi,
        BtRigidBody b = null, bool servo = true)
    {
        BtSliderConstraint slider = Add<BtSliderConstraint>(Body(parent, name, position, Vector3.one * 0.05f));
        (slider.axis, slider.lowerLinLimit, slider.upperLinLimit, slider.rigidBodyB) = (axis, lo, hi, b);
        (slider.linServoPropGain, slider.linServoMuscleStrength) = (servo ? 1f : 0f, 100f);
        return slider;
    }

    /// <summary>A body turning about up against b (or the world), its servo at most speed deg/s.</summary>
    public static BtHingeConstraint Hinge(Component parent, string name, Vector3 position, float low, float high,
        BtRigidBody b = null, float speed = 0f)
    {
        BtHingeConstraint hinge = Add<BtHingeConstraint>(Body(parent, name, position, Vector3.one * 0.05f));
        (hinge.low, hinge.high, hinge.useServo, hinge.targetVelocity, hinge.rigidBodyB) = (low, high, true, speed, b);
        return hinge;
    }

    /// <summary>An item's prefab, not woken, in the scene's prefab list.</summary>
    public static GameObject Item<T>(string name, string key, ShapeMaterial material = default, ShapeColor color = default)
        where T : Transportables
    {
        if (!s_prefabs)
            (s_prefabs = new GameObject("Prefabs")).SetActive(false);
        Transform root = Node(s_prefabs, name);
        Add<T>(root).nameKey = key;
        Add<VoxelObject>(root);
        Add<MaterializedItem>(root);
        Body(root, "Body", Vector3.zero, Vector3.one * 0.1f, 1f, material).GetComponent<BtShape>().color = color;
        TestScene.Get<EditContext>().prefabsList.Add(root.gameObject);
        return root.gameObject;
    }

    public static EmitterItems Items(params GameObject[] parts)
    {
        var items = ScriptableObject.CreateInstance<EmitterItems>();
        items.parts.AddRange(parts);
        return items;
    }

    /// <summary>The emitter's or remover's area: a trigger telling which items are in it.</summary>
    public static void Area(Component part)
    {
        Transform area = Node(part, "Area");
        Add<BtBoxShape>(area).extents = Vector3.one * 0.2f;
        Add<BtTrigger>(area);
        Add<EmitterRemoverContents>(area);
    }

    public static T PushButton<T>(Vector3 at, Action<T> more, params Type[] modes) where T : PushButton => Part<T>(b =>
    {
        b.button = (b.buttonRB = Body(b, "Cap", at, Vector3.one * 0.05f, 0f)).transform;
        more?.Invoke(b);
    }, modes);

    public static void Set(object target, string field, object value)
    {
        Type t = target.GetType();
        while (t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) == null)
            t = t.BaseType;
        t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).SetValue(target, value);
    }

    /// <summary>The point of the part's current mode whose name key names it.</summary>
    public static P Point<P>(ComponentIO part, string key) where P : PointIO
    {
        return part.OperatingModes[part.CurrentOperatingMode].GroupsIO
            .SelectMany(g => g.BinaryInputs.Concat<PointIO>(g.BinaryOutputs).Concat(g.AnalogueInputs).Concat(g.AnalogueOutputs)
                .Concat(g.IntegerInputs).Concat(g.IntegerOutputs))
            .OfType<P>().Single(p => p.DefaultName.Contains("_T_" + key + "_") || p.DefaultName.EndsWith("_" + key));
    }

    /// <summary>A frame for the parts' Start, then Run.</summary>
    public static void Run()
    {
        EngineLoop.Frame(Dt);
        TestScene.Get<ContextMediator>().SetRunContext();
    }

    public static void Seconds(float seconds) => Over(null, seconds);

    public static bool Until(Func<bool> done, float seconds = 10f) => EngineLoop.RunUntil(done, (int)(seconds / Dt), Dt);

    /// <summary>A point 4 m in front of the main camera, once the camera has settled.</summary>
    public static Vector3 InView()
    {
        Quaternion last = Quaternion.identity;
        Until(() => Quaternion.Angle(last, last = Camera.main.transform.rotation) < 0.01f, 2f);
        return Camera.main.transform.position + Camera.main.transform.forward * 4f;
    }

    /// <summary>Frames with the mouse kept over that point as the camera sees it.</summary>
    public static void Over(Vector3? point, float seconds = 0.1f)
    {
        for (float t = 0f; t < seconds; t += Dt)
        {
            if (point.HasValue)
                EngineInput.MousePosition = Camera.main.WorldToScreenPoint(point.Value);
            EngineLoop.Frame(Dt);
        }
    }

    /// <summary>A left click over that point, then the time a next click needs not to be a double click.</summary>
    public static void Click(Vector3 point)
    {
        EngineInput.Click(0);
        Over(point, 0.5f);
    }

    /// <summary>The left button pressed over one point, moved to the other and let go there.</summary>
    public static void Drag(Vector3 from, Vector3 to)
    {
        EngineInput.PressMouseButton(0);
        Over(from);
        Over(to);
        EngineInput.ReleaseMouseButton(0);
        Over(to);
    }
}
