using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using EngineIO;

/// <summary>
/// What the bit, float and int points share: the memory of the map that a point is bound to at its address, its
/// registration with the DriverManager while bound, and the value that the other side sees, which a forced value or
/// a fault replaces. An input keeps the value its part sets and shows the other side the effective one; an output's
/// memory holds what the controller wrote and its part reads the effective one.
/// </summary>
public abstract class BoundPointIO<T> : PointIO where T : struct
{
    private Memory _memory;
    private int _address = -1;
    private T _value;
    private T _forcedValue;

    protected BoundPointIO(string defaultName) : base(defaultName)
    {
    }

    protected override Memory Memory => _memory;

    /// <summary>The value an open circuit gives.</summary>
    protected abstract T OpenCircuitValue { get; }

    /// <summary>The value a short circuit gives.</summary>
    protected abstract T ShortCircuitValue { get; }

    /// <summary>The number of addresses of this point's data type in each area of the map.</summary>
    protected abstract int AddressCount { get; }

    protected abstract Memory GetMemory(int address, MemoryType memoryType);

    protected abstract T ReadMemory(Memory memory);

    protected abstract void WriteMemory(Memory memory, T value);

    /// <summary>The points of this data type that the DriverManager holds.</summary>
    protected abstract IEnumerable<PointIO> RegisteredPoints(DriverManager manager);

    protected abstract void Register(DriverManager manager);

    protected abstract void Unregister(DriverManager manager);

    private bool IsInput => MemoryType == MemoryType.Input;

    public T Value
    {
        get { return Effective(RawValue); }
        set { RawValue = value; }
    }

    public T ForcedValue
    {
        get { return _forcedValue; }
        set
        {
            _forcedValue = value;
            RawValue = RawValue;
        }
    }

    public override object ForcedValueObject
    {
        get { return ForcedValue; }
        set
        {
            if (value != null)
                ForcedValue = value is T typed ? typed : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// An input's value as its part set it; an output's value as the controller wrote it.
    /// </summary>
    private T RawValue
    {
        get { return (IsInput || _memory == null) ? _value : ReadMemory(_memory); }
        set
        {
            if (IsInput || _memory == null)
                _value = value;
            if (_memory != null)
                WriteMemory(_memory, IsInput ? Effective(value) : value);
        }
    }

    private T Effective(T value)
    {
        if (UseForcedValue)
            return _forcedValue;
        if (OpenCircuit)
            return OpenCircuitValue;
        if (ShortCircuit)
            return ShortCircuitValue;
        return value;
    }

    /// <summary>
    /// Setting an address binds the point to that memory, carrying its name and value over, and registers it;
    /// -1 releases the memory.
    /// </summary>
    public override int Address
    {
        get { return _address; }
        set
        {
            if (value == _address && (_memory != null || value < 0))
                return;

            string name = _memory?.Name;
            T raw = RawValue;
            if (_memory != null)
            {
                _memory.Reset();
                _memory = null;
            }

            _address = value;
            if (value < 0)
            {
                if (DriverManager.Instance != null)
                    Unregister(DriverManager.Instance);
                return;
            }

            _memory = GetMemory(value, MemoryType);
            if (name != null)
                _memory.Name = name;
            RawValue = raw;
            if (DriverManager.Instance != null)
                Register(DriverManager.Instance);
        }
    }

    /// <summary>
    /// Binds the lowest address of the area that no other registered point of this data type holds.
    /// </summary>
    protected override void GetFreeMemory(MemoryType memoryType)
    {
        var used = new HashSet<int>();
        if (DriverManager.Instance != null)
        {
            foreach (PointIO point in RegisteredPoints(DriverManager.Instance))
            {
                if (point != this && point.MemoryType == memoryType)
                    used.Add(point.Address);
            }
        }

        int address = Enumerable.Range(0, AddressCount).FirstOrDefault(a => !used.Contains(a), -1);
        if (address >= 0)
            Address = address;
    }

    public override void ChangeKey(Guid newKey)
    {
        bool registered = _memory != null && DriverManager.Instance != null;
        if (registered)
            Unregister(DriverManager.Instance);
        Key = newKey;
        if (registered)
            Register(DriverManager.Instance);
    }

    /// <summary>
    /// Releases the memory (value and name) and leaves the DriverManager's registry.
    /// </summary>
    public override void Reset()
    {
        Address = -1;
        _value = default(T);
    }

    public override void ValueReset()
    {
        RawValue = default(T);
    }

    public override void Serialize(XmlWriter writer)
    {
        writer.WriteStartElement(SerializationID);
        base.Serialize(writer);
        writer.WriteAttributeString("ForcedValue", Convert.ToString(_forcedValue, CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }

    public override void Deserialize(XmlNode node)
    {
        base.Deserialize(node);
        XmlAttribute forced = node.Attributes["ForcedValue"];
        if (forced != null)
            ForcedValue = (T)Convert.ChangeType(forced.Value, typeof(T), CultureInfo.InvariantCulture);
    }
}
