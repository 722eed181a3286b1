/*
 * Records which notification GUIDs count as already known and keeps them between runs in
 * notifications.xml under the app's local data folder. Awake loads the file if it exists. If there
 * is no file, HideNotifications makes Contains report every GUID as known, and every GUID from the
 * learn resources that FeedReader reports is added. OnDestroy writes the set back, so later runs
 * report only GUIDs that appeared since as unknown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using FactoryIO.Scripting;

public class NotificationManager : MonoBehaviour
{
    public bool HideNotifications { get; private set; }
    
    private readonly HashSet<Guid> _notifications = new HashSet<Guid>();    
    private const string NotificationFileName = "notifications.xml";
    private string _notificationFilePath;

    void Awake()
    {
        _notificationFilePath = Path.Combine(GetComponent<App>().LocalData, NotificationFileName);
        // HideNotifications is true exactly when the file is missing; otherwise the stored GUIDs
        // are loaded.
        if((HideNotifications = !File.Exists(_notificationFilePath)) == false) 
            DeserializeFromFile(_notificationFilePath);
        if (HideNotifications)
            GetComponent<FeedReader>().LearnResourcesLoaded += OnLearnResourcesLoaded;
    }
    void OnDestroy()
    {
        SerializeToFile(_notificationFilePath);
    }

    private void OnLearnResourcesLoaded(LearnResourceInfo[] resourcesInfo)
    {
        foreach (var info in resourcesInfo)
            Add(info.Guid);
    }

    public void Add(Guid id)
    { 
        _notifications.Add(id);
    }
    public bool Contains(Guid id)
    {
        // Guid.Empty counts as known, and while HideNotifications is true every id does.
        return id == Guid.Empty || _notifications.Contains(id) || HideNotifications;
    }
    private void DeserializeFromFile(string filePath)
    {
        try
        {
            var xdoc = new XmlDocument();
            // Without a resolver, no external resources referenced by the XML are fetched.
            xdoc.XmlResolver = null;
            xdoc.Load(filePath);
            // Expects a StoredGuids root with Guid children that each carry a Value attribute. On
            // any error, the GUIDs read before the failure stay in the set and the message is
            // logged.
            var existingNodes = xdoc.SelectSingleNode("StoredGuids").SelectNodes("Guid");
            foreach (XmlNode node in existingNodes)
                Add(new Guid(node.Attributes["Value"].Value));
        }
        catch (Exception e)
        {
            Debug.Log("Failed to load Notifications.xml: " + e.Message);
        }
    }
    private void SerializeToFile(string filePath)
    {
        var settings = new XmlWriterSettings();
        settings.OmitXmlDeclaration = true;
        settings.Indent = true;
        settings.IndentChars = "  ";
        settings.NewLineOnAttributes = false;

        // Overwrites the file as UTF-8 with no XML declaration, writing the same layout that
        // DeserializeFromFile reads.
        using (var sw = new StreamWriter(filePath, false, Encoding.UTF8))
        using (var xmlWriter = XmlWriter.Create(sw, settings))
        {
            xmlWriter.WriteStartElement("StoredGuids");

            foreach (var id in _notifications)
            {
                xmlWriter.WriteStartElement("Guid");
                xmlWriter.WriteAttributeString("Value", id.ToString());
                xmlWriter.WriteEndElement();
            }
            
            xmlWriter.WriteEndElement();
        }
    }
}
