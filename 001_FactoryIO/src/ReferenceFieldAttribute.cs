using System;

/// <summary>
/// Marks a field that holds a reference set up in the part's prefab; the flag says whether it is required.
/// It has no effect at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReferenceFieldAttribute : Attribute
{
    public bool Required { get; }

    public ReferenceFieldAttribute(bool required)
    {
        Required = required;
    }
}
