using System;
using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;

public class PartsModelXmlTests
{
    static LightIndicator Lamp()
    {
        var go = new GameObject("LightIndicator");
        go.SetActive(false);
        LightIndicator lamp = go.AddComponent<LightIndicator>();
        lamp.label = go.AddComponent<UnityEngine.UI.Text>();
        lamp.emissiveRenderer = go.AddComponent<MeshRenderer>();
        go.AddComponent<LightIndicatorDefault>().anchor = go.transform;
        go.SetActive(true);
        return lamp;
    }

    static string Write(ComponentIO part)
    {
        var text = new StringWriter();
        using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
        {
            writer.WriteStartElement("Object");
            part.Serialize(writer);
            writer.WriteEndElement();
        }
        return text.ToString();
    }

    [Fact]
    public void APartsModeAndPointsComeBackFromItsXml()
    {
        TestScene.Load();
        LightIndicator first = Lamp();
        BitOutput point = first.OperatingModes[0].GroupsIO[0].BinaryOutputs[0];
        point.Name = "Lamp 7";
        point.Address = 42;
        string xml = Write(first);

        LightIndicator second = Lamp();
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        second.Deserialize(doc.DocumentElement, new Version(2, 5, 6));

        BitOutput loaded = second.OperatingModes[0].GroupsIO[0].BinaryOutputs[0];
        Assert.Equal(0, second.CurrentOperatingMode);
        Assert.Equal(("Lamp 7", 42, point.Key), (loaded.Name, loaded.Address, loaded.Key));
        Assert.Equal(xml, Write(second));
    }

    [Fact]
    public void AGroupLoadsAnOldPointElementWithoutKeyOrForcedValue()
    {
        TestScene.Load();
        var group = new GroupIO("Default", null);
        var point = new BitOutput("$Lamp");
        group.Add(point);
        var doc = new XmlDocument();
        doc.LoadXml("<GroupIO Description='Default'><BinaryOutput Name='Old lamp' Address='5' OpenCircuit='False' ShortCircuit='True' UseForcedValue='False' /></GroupIO>");
        Guid before = point.Key;

        group.Deserialize(doc.DocumentElement);

        Assert.Equal(("Old lamp", 5, true), (point.Name, point.Address, point.ShortCircuit));
        Assert.NotEqual(before, point.Key);
        Assert.True(point.Value);
    }
}
