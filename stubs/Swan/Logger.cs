// Stand-in for the Swan library's logging (used by the EmbedIO web server): a list of registered loggers that the web
// server's messages go to, each taking the messages at or above its level.
using System;
using System.Collections.Generic;

namespace Swan.Logging
{
    public enum LogLevel
    {
        None,
        Trace,
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }

    public interface ILogger : IDisposable
    {
        /// <summary>The lowest level this logger takes; None takes nothing.</summary>
        LogLevel LogLevel { get; }

        void Log(LogMessageReceivedEventArgs logEvent);
    }

    public class LogMessageReceivedEventArgs : EventArgs
    {
        public LogMessageReceivedEventArgs(LogLevel messageType, string message)
        {
            MessageType = messageType;
            Message = message;
        }

        public LogLevel MessageType { get; }

        public string Message { get; }
    }

    public static class Logger
    {
        static readonly List<ILogger> Loggers = new List<ILogger>();

        public static void RegisterLogger(ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            lock (Loggers)
            {
                if (!Loggers.Contains(logger)) Loggers.Add(logger);
            }
        }

        /// <summary>Unregisters (and disposes) every logger, so messages go nowhere until one is registered.</summary>
        public static void NoLogging()
        {
            ILogger[] loggers;
            lock (Loggers)
            {
                loggers = Loggers.ToArray();
                Loggers.Clear();
            }
            foreach (ILogger logger in loggers)
                logger.Dispose();
        }

        internal static void Write(LogLevel level, string message)
        {
            ILogger[] loggers;
            lock (Loggers)
            {
                loggers = Loggers.ToArray();
            }

            var args = new LogMessageReceivedEventArgs(level, message);
            foreach (ILogger logger in loggers)
            {
                if (logger.LogLevel == LogLevel.None || level < logger.LogLevel) continue;
                logger.Log(args);
            }
        }
    }
}
