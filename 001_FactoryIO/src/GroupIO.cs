using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// The points of one function of a part, shown together at an anchor (their 3D tags) and saved together as a
/// `GroupIO` element of the operating mode.
/// </summary>
public class GroupIO
{
    private ComponentIO _component;

    public GroupIO(string description, Transform anchor)
    {
        Description = description;
        Anchor = anchor;
    }

    public string Description { get; }

    public Transform Anchor { get; }

    public List<BitInput> BinaryInputs { get; } = new List<BitInput>();

    public List<BitOutput> BinaryOutputs { get; } = new List<BitOutput>();

    public List<FloatInput> AnalogueInputs { get; } = new List<FloatInput>();

    public List<FloatOutput> AnalogueOutputs { get; } = new List<FloatOutput>();

    public List<IntInput> IntegerInputs { get; } = new List<IntInput>();

    public List<IntOutput> IntegerOutputs { get; } = new List<IntOutput>();

    private IEnumerable<PointIO> Points => Enumerable.Empty<PointIO>()
        .Concat(BinaryInputs).Concat(BinaryOutputs)
        .Concat(AnalogueInputs).Concat(AnalogueOutputs)
        .Concat(IntegerInputs).Concat(IntegerOutputs);

    public void Add(PointIO point)
    {
        switch (point)
        {
            case BitInput p: BinaryInputs.Add(p); break;
            case BitOutput p: BinaryOutputs.Add(p); break;
            case FloatInput p: AnalogueInputs.Add(p); break;
            case FloatOutput p: AnalogueOutputs.Add(p); break;
            case IntInput p: IntegerInputs.Add(p); break;
            case IntOutput p: IntegerOutputs.Add(p); break;
        }
    }

    /// <summary>
    /// Binds each point to a free memory and names it after the part: its default name is a text that takes the
    /// part's name and instance number.
    /// </summary>
    public void Initialize(ComponentIO component)
    {
        _component = component;
        foreach (PointIO point in Points)
        {
            point.GetFreeMemory();
            if (point.DefaultName != null)
                point.Name = string.Format(Localization.Get(point.DefaultName), Localization.Get(component.nameKey), component.InstanceNumber);
        }
        UpdateIOPermissions();
    }

    /// <summary>
    /// Releases every point's memory.
    /// </summary>
    public void Reset()
    {
        foreach (PointIO point in Points)
            point.Reset();
    }

    /// <summary>
    /// The points of a part that the instructor locked can't be renamed or readdressed.
    /// </summary>
    public void UpdateIOPermissions()
    {
        bool locked = _component != null && _component.VoxelObject != null && _component.VoxelObject.IsLocked;
        foreach (PointIO point in Points)
            point.IsLocked = locked;
    }

    public void Serialize(XmlWriter writer)
    {
        writer.WriteStartElement("GroupIO");
        writer.WriteAttributeString("Description", Description);
        foreach (PointIO point in Points)
            point.Serialize(writer);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Loads the points from the elements of their kind, in order; points without an element keep their values.
    /// </summary>
    public void Deserialize(XmlNode node)
    {
        Load(node, "BinaryInput", BinaryInputs);
        Load(node, "BinaryOutput", BinaryOutputs);
        Load(node, "AnalogueInput", AnalogueInputs);
        Load(node, "AnalogueOutput", AnalogueOutputs);
        Load(node, "IntInput", IntegerInputs);
        Load(node, "IntOutput", IntegerOutputs);
        UpdateIOPermissions();
    }

    private static void Load<T>(XmlNode node, string elementName, List<T> points) where T : PointIO
    {
        XmlNodeList nodes = node.SelectNodes(elementName);
        for (int i = 0; i < points.Count && i < nodes.Count; i++)
            points[i].Deserialize(nodes[i]);
    }
}
