/*
 * Base for one I/O point whose name lives in an EngineIO memory slot that subclasses supply. This
 * base keeps the point's Guid key and three override flags (OpenCircuit, ShortCircuit,
 * UseForcedValue) and writes them to and reads them from XML attributes. Turning any of these
 * flags off calls ValueReset so the subclass can restore the point's value.
 */
using EngineIO;
using System;
using System.Xml;

public abstract class PointIO
{
    /// <summary>
    /// The values are distinct bits, so several types can be combined in one mask.
    /// </summary>
    [Flags]
    public enum DataType
    {
        Bit     = 0x01,
        Float   = 0x02,
        Int     = 0x04
    }

    protected abstract EngineIO.Memory Memory { get; }

    public Guid Key { get; protected set; }     // unique identifier used inside Factory IO

    public string Name
    {
        // With no memory slot the name reads as null and writes are ignored.
        get { return (Memory != null) ? Memory.Name : null; }
        set
        {
            if ((Memory == null) || (Memory.Name == value))
                return;

            Memory.Name = value;
            // Listeners hear about a rename only when the name actually changes.
            DriverManager.Instance.FireOnIONameChanged();
        }
    }

    public string DefaultName { get; private set; } // used when point has no name

    public bool HasName => (Memory != null) ? Memory.HasName : false;

    public abstract DataType Type { get; }
    
    public abstract MemoryType MemoryType { get; }

    public bool OpenCircuit
    {
        get { return _openCircuit; }
        set
        {
            if (_openCircuit == value)
                return;

            _openCircuit = value;
            if (!_openCircuit)                      // if circuit was open but now isn't, then reset point value
                ValueReset();
        }
    }
    private bool _openCircuit;


    public bool ShortCircuit
    {
        get { return _shortCircuit; }
        set
        {
            if (_shortCircuit == value)
                return;

            _shortCircuit = value;
            if (!_shortCircuit)                     // if circuit was short but now isn't, then reset point value
                ValueReset();
        }
    }
    private bool _shortCircuit;
    
    protected abstract string SerializationID { get; }

    public PointIO(string defaultName) 
    {
        // Every new point gets a fresh key; Deserialize or ChangeKey may replace it later.
        Key = Guid.NewGuid();
        DefaultName = defaultName;
    }
    
    public void GetFreeMemory()
    {
        GetFreeMemory(MemoryType);
    }

	protected abstract void GetFreeMemory(MemoryType memoryType);

	/// <summary>
	/// Returns a new GUID to that point and movess the previous GUID into the available list
	/// </summary>
	public abstract void ChangeKey(Guid newKey);
    
    public abstract void Reset();

    public abstract void ValueReset(); 


    public abstract int Address { get; set; }

	public bool UseForcedValue
	{
		get { return _useForcedValue; }
		set
		{
			if (_useForcedValue == value)
				return;

			_useForcedValue = value;
			if (!_useForcedValue)                   // if the point no longer uses forced value, then reset point value
				ValueReset();
		}
	}
	private bool _useForcedValue;

	public abstract object ForcedValueObject { get; set; }

    public abstract bool IsValueOn();

	public bool IsLocked { get; set; }

	public bool WantsFocus { get; set; }

    public virtual void Serialize(XmlWriter writer)
    {
        writer.WriteAttributeString("Name", Name);
        writer.WriteAttributeString("Address", Address.ToString());
        writer.WriteAttributeString("Key", Key.ToString());

        writer.WriteAttributeString("OpenCircuit", OpenCircuit.ToString());
        writer.WriteAttributeString("ShortCircuit", ShortCircuit.ToString());
        writer.WriteAttributeString("UseForcedValue", UseForcedValue.ToString());
    }

    public virtual void Deserialize(XmlNode node)
    {
        XmlAttribute attrKey = node.Attributes["Key"];
        // A missing Key attribute yields a fresh Guid; the other attributes are required, and a
        // missing or malformed one makes this method throw.
        Key = (attrKey != null) ? new Guid(attrKey.Value) : Guid.NewGuid();

        // Address is restored before Name, and setting Name can raise the driver's rename
        // notification.
        Address = int.Parse(node.Attributes["Address"].Value);
        Name = node.Attributes["Name"].Value;

        // The flags go through their setters, so a stored false on a point currently flagged true
        // triggers ValueReset.
        OpenCircuit = bool.Parse(node.Attributes["OpenCircuit"].Value);
        ShortCircuit = bool.Parse(node.Attributes["ShortCircuit"].Value);
        UseForcedValue = bool.Parse(node.Attributes["UseForcedValue"].Value);
    }
    public void NameReset()
    {
        if (Memory != null)
        {
            // Unlike the Name setter, this clears the name without notifying DriverManager.
            Memory.Name = string.Empty;
        }
    }
}
