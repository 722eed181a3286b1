/*
 * Reads and writes Unity vectors, quaternions, integer voxel vectors and voxel object proxies as
 * XML, with each component stored as an X, Y, Z or W attribute on its own element. The writers
 * format floats with the invariant culture, and ParseFloat tries that culture first when reading
 * them back. WriteVoxelObjectProxy and ReadVoxelObjectProxy are a matched pair: PrefabName and Key
 * attributes, plus named child elements that the reader finds by name. The reader passes null for
 * the ComponentIOProxy argument.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

public static class XmlUtils
{
    /// <summary>
    /// Throws if X, Y or Z is missing or unparsable. Numbers are parsed with the invariant culture,
    /// matching how the writers format them, falling back to the current culture.
    /// </summary>
    public static Vector3 ReadVector3(XmlNode node)
    {
        return new Vector3(
            ParseFloat(node.Attributes["X"].Value),
            ParseFloat(node.Attributes["Y"].Value),
            ParseFloat(node.Attributes["Z"].Value)
        );
    }

    /// <summary>
    /// Reads X, Y, Z and W into the Quaternion constructor without normalising them, so the values
    /// come back exactly as WriteQuaternionElement wrote them.
    /// </summary>
    public static Quaternion ReadQuaternion(XmlNode node)
    {
        return new Quaternion(
            ParseFloat(node.Attributes["X"].Value),
            ParseFloat(node.Attributes["Y"].Value),
            ParseFloat(node.Attributes["Z"].Value),
            ParseFloat(node.Attributes["W"].Value)
        );
    }

    /// <summary>
    /// Parses with the invariant culture that the writers use, falling back to the current culture
    /// for files written before.
    /// </summary>
    public static float ParseFloat(string s)
    {
        float result;
        // NumberStyles.Float allows no group separators, so "1.5" succeeds here, but "1,5" fails
        // and falls through to float.Parse. Under a comma-decimal culture that gives 1.5;
        // otherwise it throws FormatException.
        if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            return result;
        return float.Parse(s);
    }


    /// <summary>
    /// Values must be integer text: "2" parses, while "2.0" throws FormatException.
    /// </summary>
    public static Vector3Int ReadVoxelVector(XmlNode node)
    {
        return new Vector3Int(
            int.Parse(node.Attributes["X"].Value),
            int.Parse(node.Attributes["Y"].Value),
            int.Parse(node.Attributes["Z"].Value)
       );
    }
    public static VoxelObjectProxy ReadVoxelObjectProxy(XmlNode node)
    {

        // FineRotation and FinePosition are optional and default to 0 when absent. Position,
        // Rotation, Forward, Up and Right must exist, because reading attributes from a null node
        // throws.
        XmlNode fineRotationNode = node.SelectSingleNode("FineRotation");
        float fineRotation = fineRotationNode == null ? 0 : ParseFloat(fineRotationNode.InnerText);

        XmlNode finePositionNode = node.SelectSingleNode("FinePosition");
        float finePosition = finePositionNode == null ? 0 : ParseFloat(finePositionNode.InnerText);


        // Key must be text the Guid constructor accepts, such as the Guid.ToString output that
        // WriteVoxelObjectProxy produces.
        return new VoxelObjectProxy(
            node.Attributes["PrefabName"].Value,
            new Guid(node.Attributes["Key"].Value),
            XmlUtils.ReadVoxelVector(node.SelectSingleNode("Position")),
            XmlUtils.ReadQuaternion(node.SelectSingleNode("Rotation")),
            XmlUtils.ReadVoxelVector(node.SelectSingleNode("Forward")),
            XmlUtils.ReadVoxelVector(node.SelectSingleNode("Up")),
            XmlUtils.ReadVoxelVector(node.SelectSingleNode("Right")),
            (ComponentIOProxy)null)
        {
            FineRotation = fineRotation,
            FinePosition = finePosition
        };

    }

    /// <summary>
    /// Writes only whole fields down to seconds, so milliseconds and DateTimeKind are not stored.
    /// </summary>
    public static void WriteDateTimeAttributes(XmlWriter writer, DateTime val)
    {
        writer.WriteAttributeString("Year", val.Year.ToString());
        writer.WriteAttributeString("Month", val.Month.ToString());
        writer.WriteAttributeString("Day", val.Day.ToString());
        writer.WriteAttributeString("Hour", val.Hour.ToString());
        writer.WriteAttributeString("Minute", val.Minute.ToString());
        writer.WriteAttributeString("Second", val.Second.ToString());
    }

    public static void WriteVector3Element(XmlWriter writer, string name, Vector3 val)
    {
        writer.WriteStartElement(name);
        // The invariant culture always gives '.' as the decimal separator, so ParseFloat's first
        // attempt reads it back.
        writer.WriteAttributeString("X", val.x.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("Y", val.y.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("Z", val.z.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }

    public static void WriteQuaternionElement(XmlWriter writer, string name, Quaternion val)
    {
        writer.WriteStartElement(name);
        writer.WriteAttributeString("X", val.x.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("Y", val.y.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("Z", val.z.ToString(CultureInfo.InvariantCulture));
        writer.WriteAttributeString("W", val.w.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }

    public static void WriteVoxelVector(XmlWriter writer, string name, Vector3Int val)
    {
        writer.WriteStartElement(name);
        writer.WriteAttributeString("X", val.x.ToString());
        writer.WriteAttributeString("Y", val.y.ToString());
        writer.WriteAttributeString("Z", val.z.ToString());
        writer.WriteEndElement();
    }

    public static void WriteFloat(XmlWriter writer, string name, float val)
    {
        writer.WriteStartElement(name);
        // The value is stored as element text rather than as an attribute, and
        // ReadVoxelObjectProxy reads it through InnerText.
        writer.WriteString(val.ToString(CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }

    public static void WriteVoxelObjectProxy(XmlWriter writer, string name, VoxelObjectProxy val)
    {
        writer.WriteStartElement(name);
        writer.WriteAttributeString("PrefabName", val.PrefabName);
        writer.WriteAttributeString("Key", val.Key.ToString());
        // The reader looks children up by name, so this order is fixed only by this writer, not
        // required by ReadVoxelObjectProxy.
        XmlUtils.WriteVoxelVector(writer, "Position", val.Position);
        XmlUtils.WriteQuaternionElement(writer, "Rotation", val.Rotation);
        XmlUtils.WriteFloat(writer, "FineRotation", val.FineRotation);
        XmlUtils.WriteFloat(writer, "FinePosition", val.FinePosition);
        XmlUtils.WriteVoxelVector(writer, "Forward", val.Forward);
        XmlUtils.WriteVoxelVector(writer, "Up", val.Up);
        XmlUtils.WriteVoxelVector(writer, "Right", val.Right);
        writer.WriteEndElement();
    }
}
