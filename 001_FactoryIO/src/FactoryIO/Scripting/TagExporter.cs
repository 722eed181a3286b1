using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using UnityEngine;

namespace FactoryIO.Scripting
{
    /// <summary>
    /// One-shot exports into the files folder: every tag of the scene (sensors, then actuators; bits, floats, ints) as
    /// a tab-separated text or a CSV file, and the current driver's mapping (each point docked to a driver address,
    /// with the address and data type the driver window shows) as a CSV file or as a TIA Portal PLC tag table
    /// (.xlsx). Names can be turned into valid IEC 61131-3 identifiers. The outcome goes to OnSuccess (the file's
    /// path) or OnError.
    /// </summary>
    public class TagExporter
    {
        private const string TagHeader = "Sensor/Actuator, Data Type, Name, Address";
        private const string TiaTagTable = "Default tag table";
        private static readonly string[] TiaColumns = { "Name", "Path", "Data Type", "Logical Address", "Comment", "Hmi Visible", "Hmi Accessible", "Hmi Writeable", "Typeobject ID", "Version ID" };

        private readonly DriverManager _drivers;
        private readonly App _app;
        private readonly Scene _scene;

        public Action<string> OnSuccess { get; set; }

        public Action<string> OnError { get; set; }

        public bool ValidIecIdentifiers { get; set; }

        /// <summary>
        /// Rebuilds the driver window's panel of the driver before its mapping is read, for exports asked while the
        /// window is not showing it.
        /// </summary>
        public bool RefreshContentsWindow { get; set; }

        public TagExporter(DriverManager drivers, App app, Scene scene)
        {
            _drivers = drivers;
            _app = app;
            _scene = scene;
        }

        private class Row
        {
            public string Kind;
            public string DataType;
            public string Name;
            public string Address;
        }

        public void AllTagsToTXT(string fileName)
        {
            Write(GetFilePath(fileName, "Tags", "txt"), path => File.WriteAllText(path, ToText(AllTags(), "\t", false)));
        }

        public void AllTagsToCSV(string fileName)
        {
            Write(GetFilePath(fileName, "Tags", "csv"), path => File.WriteAllText(path, ToText(AllTags(), ",", true)));
        }

        public void DriverMappingToCSV(DriverManager.Driver driver, string fileName)
        {
            List<Row> rows = DriverMapping(driver);
            if (rows == null)
            {
                return;
            }
            Write(GetFilePath(fileName, "Mapping_" + driver, "csv"), path => File.WriteAllText(path, ToText(rows, ",", true)));
        }

        public void DriverMappingToTIAPortal(DriverManager.Driver driver, string fileName)
        {
            List<Row> rows = DriverMapping(driver);
            if (rows == null)
            {
                return;
            }
            Write(GetFilePath(fileName, "PLCTags_" + driver, "xlsx"), path => WriteTiaTagTable(path, rows));
        }

        private void Write(string path, Action<string> write)
        {
            try
            {
                write(path);
                OnSuccess?.Invoke(path);
            }
            catch (Exception e)
            {
                OnError?.Invoke($"Failed {e.Message}.");
            }
        }

        private string GetFilePath(string fileName, string prefix, string extension)
        {
            string sceneName = _scene.CurrentSceneInfo?.Name ?? Localization.Get("$SB_NEWSCENE");
            fileName = fileName ?? $"{prefix}_{sceneName}_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}";
            fileName = FileUtils.CoerceValidFileName(fileName);
            if (!Path.GetExtension(fileName).Equals("." + extension, StringComparison.OrdinalIgnoreCase))
            {
                fileName += "." + extension;
            }
            return Path.Combine(_app.FilesPath, fileName);
        }

        private List<Row> AllTags()
        {
            var rows = new List<Row>();
            foreach (EngineIO.MemoryType memoryType in new[] { EngineIO.MemoryType.Input, EngineIO.MemoryType.Output })
            {
                AddTags(rows, _drivers.GetBitIO(), memoryType, "Bool");
                AddTags(rows, _drivers.GetFloatIO(), memoryType, "Float");
                AddTags(rows, _drivers.GetIntIO(), memoryType, "Int");
            }
            return rows;
        }

        private void AddTags<T>(List<Row> rows, IEnumerable<T> points, EngineIO.MemoryType memoryType, string dataType) where T : PointIO
        {
            foreach (T point in points.Where(p => p.MemoryType == memoryType))
            {
                rows.Add(new Row { Kind = KindOf(point), DataType = dataType, Name = NameOf(point), Address = point.Address.ToString() });
            }
        }

        /// <summary>
        /// The rows of the points docked to the driver's addresses, or null (after OnError) when the driver has no
        /// address panel to read them from.
        /// </summary>
        private List<Row> DriverMapping(DriverManager.Driver driver)
        {
            DriverWindowNG driverWindow = GameObject.Find("/UI Root (2D)").transform.Find("OffsetGO/DriverWindow").GetComponent<DriverWindowNG>();
            GenericDriverContentsNG contents = driverWindow.GetContentsFor(driver) as GenericDriverContentsNG;

            if (contents == null)
            {
                OnError?.Invoke($"The {driver} driver has no tag mapping to export.");
                return null;
            }

            if (RefreshContentsWindow)
            {
                contents.Init();
                contents.ConfigChunks();
                contents.ConfigMemories();
                contents.UpdateProperties();
            }

            var rows = new List<Row>();
            AddMapping(rows, contents, contents.BITags, contents.BISockets);
            AddMapping(rows, contents, contents.FITags, contents.FISockets);
            AddMapping(rows, contents, contents.IITags, contents.IISockets);
            AddMapping(rows, contents, contents.NITags, contents.NISockets);
            AddMapping(rows, contents, contents.BOTags, contents.BOSockets);
            AddMapping(rows, contents, contents.FOTags, contents.FOSockets);
            AddMapping(rows, contents, contents.IOTags, contents.IOSockets);
            AddMapping(rows, contents, contents.NOTags, contents.NOSockets);
            return rows;
        }

        private void AddMapping(List<Row> rows, GenericDriverContentsNG contents, List<DWTagItemNG> tags, List<DWSocketNG> sockets)
        {
            for (int i = 0; i < Math.Min(tags.Count, sockets.Count); i++)
            {
                PointIO point = tags[i].PointIO;
                if (point != null)
                {
                    rows.Add(new Row { Kind = KindOf(point), DataType = contents.GetDataTypeFor(point), Name = NameOf(point), Address = sockets[i].Name });
                }
            }
        }

        private static string KindOf(PointIO point)
        {
            return point.MemoryType == EngineIO.MemoryType.Input ? "Sensor" : "Actuator";
        }

        private string NameOf(PointIO point)
        {
            string name = point.Name ?? string.Empty;
            return ValidIecIdentifiers ? ToIecIdentifier(name) : name;
        }

        /// <summary>
        /// Letters, digits and single inner underscores, not starting with a digit: every other character becomes '_',
        /// a run of them one '_'; a name left empty becomes "Tag".
        /// </summary>
        private static string ToIecIdentifier(string name)
        {
            var identifier = new StringBuilder();
            foreach (char c in name)
            {
                if (c < 128 && char.IsLetterOrDigit(c))
                {
                    identifier.Append(c);
                }
                else if (identifier.Length > 0 && identifier[identifier.Length - 1] != '_')
                {
                    identifier.Append('_');
                }
            }

            string result = identifier.ToString().TrimEnd('_');
            if (result.Length == 0)
            {
                return "Tag";
            }
            return char.IsDigit(result[0]) ? "_" + result : result;
        }

        private static string ToText(List<Row> rows, string separator, bool csv)
        {
            var builder = new StringBuilder();
            builder.AppendLine(csv ? TagHeader : TagHeader.Replace(", ", separator));
            foreach (Row row in rows)
            {
                builder.Append(Field(row.Kind, csv)).Append(separator)
                    .Append(Field(row.DataType, csv)).Append(separator)
                    .Append(Field(row.Name, csv)).Append(separator)
                    .Append(Field(row.Address, csv))
                    .AppendLine();
            }
            return builder.ToString();
        }

        private static string Field(string value, bool csv)
        {
            value = value ?? string.Empty;
            if (csv && (value.IndexOf(',') >= 0 || value.IndexOf('"') >= 0))
            {
                return '"' + value.Replace("\"", "\"\"") + '"';
            }
            return csv ? value : value.Replace('\t', ' ');
        }

        /// <summary>
        /// A workbook with the one sheet "PLC Tags" that TIA Portal's PLC tag import reads: a header row, then one row
        /// per tag in the default tag table, visible and writable from HMI.
        /// </summary>
        private static void WriteTiaTagTable(string path, List<Row> rows)
        {
            File.Delete(path);
            using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                WriteEntry(archive, "[Content_Types].xml",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                    "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>" +
                    "</Types>");
                WriteEntry(archive, "_rels/.rels",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                    "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/>" +
                    "</Relationships>");
                WriteEntry(archive, "xl/workbook.xml",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                    "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">" +
                    "<sheets><sheet name=\"PLC Tags\" sheetId=\"1\" r:id=\"rId1\"/></sheets>" +
                    "</workbook>");
                WriteEntry(archive, "xl/_rels/workbook.xml.rels",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" +
                    "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/>" +
                    "</Relationships>");

                using (var writer = XmlWriter.Create(archive.CreateEntry("xl/worksheets/sheet1.xml").Open(), new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartDocument(true);
                    writer.WriteStartElement("worksheet", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
                    writer.WriteStartElement("sheetData");
                    WriteTiaRow(writer, TiaColumns);
                    foreach (Row row in rows)
                    {
                        WriteTiaRow(writer, new[] { row.Name, TiaTagTable, row.DataType, row.Address, string.Empty, "True", "True", "True", string.Empty, string.Empty });
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }
        }

        private static void WriteEntry(ZipArchive archive, string name, string xml)
        {
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                writer.Write(xml);
            }
        }

        private static void WriteTiaRow(XmlWriter writer, string[] cells)
        {
            writer.WriteStartElement("row");
            foreach (string cell in cells)
            {
                writer.WriteStartElement("c");
                writer.WriteAttributeString("t", "inlineStr");
                writer.WriteStartElement("is");
                writer.WriteElementString("t", cell ?? string.Empty);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
