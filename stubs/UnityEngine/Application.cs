// Stand-in for the game engine's Application. The build is unaltered (genuine); the paths point into the
// program's own folder and the user's home; Quit asks wantsToQuit and, if allowed, EngineLoop shuts down at the
// end of the frame.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event Func<bool> wantsToQuit;

        public static bool genuine => true;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string companyName { get; set; } = "DefaultCompany";
        public static string productName { get; set; } = AppDomain.CurrentDomain.FriendlyName;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");

        /// <summary>Set once Quit was allowed; the start stops running frames then.</summary>
        public static bool HasQuit { get; private set; }
        /// <summary>No browser is started here.</summary>
        public static void OpenURL(string url) { }

        public static void Quit()
        {
            if (HasQuit) return;
            if (wantsToQuit != null)
                foreach (Func<bool> handler in wantsToQuit.GetInvocationList())
                    if (!handler()) return;
            HasQuit = true;
            EngineLoop.Shutdown();
        }

        internal static void RaiseLog(string text, string stackTrace, LogType type) => logMessageReceived?.Invoke(text, stackTrace, type);

        internal static void ResetState()
        {
            HasQuit = false;
            wantsToQuit = null;
            logMessageReceived = null;
        }
    }
}
