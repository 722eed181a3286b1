using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;

namespace FactoryIO.Scripting
{
    // Allow exports of a scene's data tags after a certain interval to a CSV file (CSV file is set in append mode)
    // Tags included in CSV export: Bool, Int, Float
    public class PeriodicTagExporter
    {
        private DriverManager _drivers;  // read-only

        private App _app; // read-only to get app's file path
        private Scene _scene;  // read-only to get current scene's name if scene name is not supplied
        private RunContext _runContext;  //  read-only to get scene's run time for a timestamp

        private string _filePath;  // path to CSV file
        private float _interval;  // interval for saving
        private float _elapsed;  // for tracking update time

        // Set when CSV file has been written to successfully
        public Action<string> OnSuccess { get; set; }

        // Set when CSV file fails to be written to
        public Action<string> OnError { get; set; }

        public PeriodicTagExporter(DriverManager drivers, App app, Scene scene, RunContext runContext)
        {
            _drivers = drivers;

            _app = app;
            _scene = scene;
            _runContext = runContext;
        }

        // Wrap a value in quotes when it contains a comma
        private string EscapeCsv(string str)
        {
            // If the string contains a comma, wrap it in quotes
            if (str.IndexOf(',') >= 0)
            {
                // Quotes inside the value are not doubled, so a value that holds both a comma and
                // a quote still breaks the column layout.
                return '"' + str + '"';
            }
            return str;
        }

        // Obtain the scene's name
        private string GetSceneName()
        {
            // Falls back to the localized new-scene label when no scene info is loaded.
            return _scene.CurrentSceneInfo?.Name ?? Localization.Get("$SB_NEWSCENE");
        }
        
        // Obtain the name and path for the file to save to
        private string GetFilePath(string fileName, string extension)
        {
            // Obtain a valid fileName. (if none, obtain default values for a scene name and current date-time as fileName)
            string currentDateTime = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss");
            // A null fileName falls back to the scene name plus a timestamp down to the second, so
            // two starts within the same second pick the same file.
            fileName = fileName ?? "Tags_" + GetSceneName() + "_" + currentDateTime;

            // The name is coerced before the extension is added, so only the caller's part is
            // adjusted.
            fileName = FileUtils.CoerceValidFileName(fileName);
            return Path.Combine(_app.FilesPath, $"{fileName}.{extension}");
        }

        // Fill Data Tags to CSV format
        private void FillTagData(StringBuilder builder)
        {
            // The order of the six Loop calls below fixes the row order: all sensors first, then
            // all actuators, each in Bool, Float, Int order.
            IEnumerable<BitIO> bits = _drivers.GetBitIO();
            IEnumerable<FloatIO> floats = _drivers.GetFloatIO();
            IEnumerable<IntIO> ints = _drivers.GetIntIO();
            
            // Sensor tags
            // Bool tags 
            Loop(builder, bits.Where(t => t.MemoryType == EngineIO.MemoryType.Input), "Sensor", "Bool", t => t.Value.ToString());
            // Float tags 
            Loop(builder, floats.Where(t => t.MemoryType == EngineIO.MemoryType.Input), "Sensor", "Float", t => t.Value.ToString());
            // Int tags 
            Loop(builder, ints.Where(t => t.MemoryType == EngineIO.MemoryType.Input), "Sensor", "Int", t => t.Value.ToString());

            // Actuator tags
            // Bool tags 
            Loop(builder, bits.Where(t => t.MemoryType == EngineIO.MemoryType.Output), "Actuator", "Bool", t => t.Value.ToString());
            // Float tags 
            Loop(builder, floats.Where(t => t.MemoryType == EngineIO.MemoryType.Output), "Actuator", "Float", t => t.Value.ToString());
            // Int tags 
            Loop(builder, ints.Where(t => t.MemoryType == EngineIO.MemoryType.Output), "Actuator", "Int", t => t.Value.ToString());
        }

        /// <summary>
        /// Rows for each tag are written at once, and only the header and first write raise
        /// OnSuccess. Later appends report only failures.
        /// </summary>
        public void Start(string fileName, float interval)
        {
            // Obtain path name for CSV file
            _filePath = GetFilePath(fileName, "csv");
            _interval = interval;

            // Fill some data into CSV format
            // Data tags 
            StringBuilder dataTagBuilder = new StringBuilder();

            // CSV Headers
            dataTagBuilder.AppendLine("Sensor/Actuator, Data Type, Name, Address, Current Value, Time Elapsed");

            // Fill Data Rows
            FillTagData(dataTagBuilder);

            // Write to CSV, Signal UI when done.
            try
            {

                // WriteAllText replaces any file already at this path, so a restart with the same
                // fileName loses the earlier rows.
                File.WriteAllText(_filePath, dataTagBuilder.ToString());
                OnSuccess?.Invoke(_filePath);

            } catch(Exception e)
            {
                // A failed first write still leaves _filePath set, so later Update calls keep
                // trying to append to it.
                OnError?.Invoke($"Failed {e.Message}.");
            }

        }

        // Update data to CSV file
        public void Update(float dt)
        {
            // Update time elapsed
            _elapsed += dt;

            // Return if next update time is not met
            if (_elapsed < _interval)
            {
                return;
            }

            // Keep only the remainder past the interval, so the next row is timed from the last
            // boundary. Example: interval 1.0 and elapsed 1.3 leave 0.3. If several intervals
            // passed in one frame, only one row is written.
            _elapsed %= _interval;

            // Fill some data into CSV format
            StringBuilder dataTagBuilder = new StringBuilder();
            
            // Fill Data Rows
            FillTagData(dataTagBuilder);

            // Write to CSV, Signal UI when done.
            try
            {

                // Each call appends rows and no header, so this depends on Start having set
                // _filePath and written the header first.
                File.AppendAllText(_filePath, dataTagBuilder.ToString());

            } catch (Exception e)
            {
                // No need to Invoke OnSuccess as UI does not need to receive any messages about this file.
                OnError?.Invoke($"Failed {e.Message}.");
            }

        }

        // Helper to reduce repetition when looping through tags and appending rows to sb
        private void Loop<T>(StringBuilder sb, IEnumerable<T> tags, string type, string datatype, Func<T, string> valueFn) where T : PointIO
        {
            foreach(T t in tags)
            {
                // The columns follow the header order written in Start. The type labels are fixed
                // strings; the other fields can hold a comma, the numbers where the culture's
                // decimal separator is one.
                sb.Append(EscapeCsv(type)).Append(",")
                    .Append(EscapeCsv(datatype)).Append(",")
                    .Append(EscapeCsv(t.Name)).Append(",") 
                    .Append(EscapeCsv(t.Address.ToString())).Append(",") 
                    .Append(EscapeCsv(valueFn(t))).Append(",") 
                    .Append(EscapeCsv(_runContext.ElapsedTime.ToString()))
                    .AppendLine();
            }
        }
    }
}
