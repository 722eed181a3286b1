// Stand-in for NGUI's PropertyBinding and PropertyReference: a component that, each frame while enabled,
// copies a field or property of one component to one of another (or both ways: the side that changed
// since the last copy wins, the source first).
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

[Serializable]
public class PropertyReference
{
    public Component target;
    public string name;

    PropertyReference() { }

    public PropertyReference(Component target, string fieldName)
    {
        this.target = target;
        name = fieldName;
    }

    const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    Type ValueType
    {
        get
        {
            if (!target || string.IsNullOrEmpty(name)) return null;
            FieldInfo f = target.GetType().GetField(name, Flags);
            if (f != null) return f.FieldType;
            return target.GetType().GetProperty(name, Flags)?.PropertyType;
        }
    }

    internal object Get()
    {
        if (!target || string.IsNullOrEmpty(name)) return null;
        FieldInfo f = target.GetType().GetField(name, Flags);
        if (f != null) return f.GetValue(target);
        PropertyInfo p = target.GetType().GetProperty(name, Flags);
        return p != null && p.CanRead ? p.GetValue(target) : null;
    }

    // Sets the value, converted to the member's type; false when it cannot be converted or set.
    internal bool Set(object value)
    {
        Type type = ValueType;
        if (type == null) return false;
        object converted;
        try
        {
            if (value == null || type.IsInstanceOfType(value)) converted = value;
            else if (type == typeof(string)) converted = Convert.ToString(value, CultureInfo.InvariantCulture);
            else converted = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
        {
            return false;
        }
        if (converted == null && type.IsValueType) return false;
        FieldInfo f = target.GetType().GetField(name, Flags);
        if (f != null)
        {
            f.SetValue(target, converted);
            return true;
        }
        PropertyInfo p = target.GetType().GetProperty(name, Flags);
        if (p == null || !p.CanWrite) return false;
        p.SetValue(target, converted);
        return true;
    }
}

public class PropertyBinding : MonoBehaviour
{
    public enum Direction { SourceUpdatesTarget, TargetUpdatesSource, BiDirectional }

    public PropertyReference source;
    public PropertyReference target;
    public Direction direction = Direction.SourceUpdatesTarget;

    object _lastValue;

    void Update()
    {
        if (source == null || target == null) return;
        switch (direction)
        {
            case Direction.SourceUpdatesTarget:
                Copy(source, target);
                break;
            case Direction.TargetUpdatesSource:
                Copy(target, source);
                break;
            default:
                if (!Equals(source.Get(), _lastValue)) Copy(source, target);
                else Copy(target, source);
                break;
        }
    }

    void Copy(PropertyReference from, PropertyReference to)
    {
        object value = from.Get();
        if (Equals(value, _lastValue)) return;
        _lastValue = value;
        to.Set(value);
    }
}
