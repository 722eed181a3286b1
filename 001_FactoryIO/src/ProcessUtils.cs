using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>
/// Process helpers for the drivers that talk to simulator processes.
/// </summary>
public static class ProcessUtils
{
    /// <summary>
    /// The ids of the running processes with this executable name (with or without ".exe").
    /// </summary>
    public static int[] GetPidsByName(string executableName)
    {
        string name = Path.GetFileNameWithoutExtension(executableName);
        return Process.GetProcessesByName(name).Select(p => p.Id).ToArray();
    }
}
