// Stand-in for the game engine's Debug: messages go to the process's standard output (not Console.Out, which
// the project redirects to its in-game console) and to Application.logMessageReceived; debug lines are not drawn.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static readonly System.IO.TextWriter _stdout = System.IO.TextWriter.Synchronized(
            new System.IO.StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });

        public static void Log(object message) => Write(message, LogType.Log);
        public static void Log(object message, Object context) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogError(object message, Object context) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception?.GetType().Name + ": " + exception?.Message, LogType.Exception, exception?.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        static void Write(object message, LogType type, string stackTrace = "")
        {
            string text = message?.ToString() ?? "Null";
            _stdout.WriteLine(type == LogType.Exception && !string.IsNullOrEmpty(stackTrace) ? text + Environment.NewLine + stackTrace : text);
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
