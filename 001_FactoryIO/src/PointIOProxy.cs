using System;

/// <summary>
/// Holds information about a PointIO object. Useful when a point is destroyed and then later re-used.
/// Might use this object when serializing things into XML.
/// 
/// This version of point proxy maintains a key among the point proxies. This way we don't have
/// to worry about generating the same key for more than one DriverIO. Serializing and deserializing
/// also work because each proxy has a key and thus, we can re-establish the link.
/// 
/// By the way, we could come up woith a proxy base class from which this derives but for simplicity
/// for now we are keeping it all together.
/// </summary>
public class PointIOProxy : IEquatable<PointIOProxy>
{
    // We need to maintain a key, which is unique throughout FIO.
    private Guid _key;

    /// <summary>
    /// Public fields are copied to and from a point by the constructor and LoadProxy.
    /// </summary>
    public string Name;
    public int Address;
    
    public bool OpenCircuit;
    public bool ShortCircuit;
    public bool UseForcedValue;
    public object ForcedValueObject;
    public bool KeepIdentity = true;

    /// <summary>
    /// Takes the values from the current point, that will be useful to copy to any
    /// other point that "takes" ownership of this proxy.
    /// </summary>
    public PointIOProxy(PointIO point)
    {
        OpenCircuit = point.OpenCircuit;
        ShortCircuit = point.ShortCircuit;
        UseForcedValue = point.UseForcedValue;
        ForcedValueObject = point.ForcedValueObject;

        _key = point.Key;
        Name = point.Name;
        Address = point.Address;
    }

    /// <summary>
    /// Fault and forcing flags are set before the forced value, so the resets caused by clearing a
    /// flag happen before the stored value is written.
    /// </summary>
    public void LoadProxy(PointIO point)
    {
        point.OpenCircuit = OpenCircuit;
        point.ShortCircuit = ShortCircuit;
        point.UseForcedValue = UseForcedValue;
        point.ForcedValueObject = ForcedValueObject;

        // Keep identity is false, when the proxied point was originated by a flip flop (or equivalent)
        // that is, a point that was replaced, not a point that was originally instantiated and then owned.
        // This will allow for a same point that was created a second time to be removed.
        if(!KeepIdentity)
            return;
        
        // Name, address and key are only restored when the proxy keeps its identity.
        point.Name = Name;
        // if we don't have an address (which is a valid address)
        if (point.Address != -1 && Address != -1)
        {
            point.Address = Address;
        }
        // ChangeKey is only called when the key differs, so an unchanged key is not released to
        // the available list.
        if (point.Key != _key)
        {
            point.ChangeKey(_key);
        }
    }
    public bool Equals(PointIOProxy other)
    {
        // Throws if other is null. GetHashCode is not overridden, so hashed collections do not use
        // this equality.
        return KeepIdentity == other.KeepIdentity &&
            _key.Equals(other._key) &&
            Name == other.Name &&
            Address.Equals(other.Address) &&
            OpenCircuit.Equals(other.OpenCircuit) &&
            ShortCircuit.Equals(other.ShortCircuit) &&
            UseForcedValue.Equals(other.UseForcedValue) &&
            object.Equals(ForcedValueObject, other.ForcedValueObject);
    }
}
