/*
 * Reads the header of a saved-scene XML file into an Info value without loading the scene. GetInfo
 * takes the name from the file name, and takes the type, timestamp and description from attributes
 * on the app's root element and its first Description descendant. Info just carries those five
 * values together.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;

namespace FactoryIO.Scripting
{
    public static class SavedScene
    {
        public enum Type
        {
            MySavedScene = 0,
            PreBuiltSavedScene = 1
        }

        public readonly struct Info
        {
            public readonly string Name;
            public readonly string Description;
            public readonly Type Type;
            public readonly string Path;
            public readonly DateTime Date;

            public Info(string name, string description, Type type, string path, DateTime date)
            {
                Name = name;
                Description = description;
                Type = type;
                Path = path;
                Date = date;
            }
        }

        public static Info GetInfo(App app, string filePath)
        {
            var name = Path.GetFileNameWithoutExtension(filePath);
                
            // The encoding is detected from a byte-order mark when the file has one.
            using var streamReader = new StreamReader(filePath, true);
            using var xmlReader = XmlReader.Create(streamReader);
               
            xmlReader.ReadToDescendant(app.XmlRootElement);
            
            new Version(xmlReader.GetAttribute("Version"));
            
            // Enum.Parse is case-sensitive here and throws on an unknown type name. int.Parse
            // throws on a missing or non-numeric date part, and the DateTime constructor throws on
            // an out-of-range one, such as Month 13.
            var type = (Type)Enum.Parse(typeof(Type), xmlReader.GetAttribute("Type"));
            var date = new DateTime(
                int.Parse(xmlReader.GetAttribute("Year")),
                int.Parse(xmlReader.GetAttribute("Month")),
                int.Parse(xmlReader.GetAttribute("Day")),
                int.Parse(xmlReader.GetAttribute("Hour")),
                int.Parse(xmlReader.GetAttribute("Minute")),
                int.Parse(xmlReader.GetAttribute("Second"))
            );
            
            // Description is searched for inside the root element, and its text comes from the
            // Data attribute.
            xmlReader.ReadToDescendant("Description");
            var description = xmlReader.GetAttribute("Data");
            
            return new Info(name, description, type, filePath, date);
        }
    }
}
