using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Keeps the helper programs that the drivers start, and ends those still running when the program exits.
/// </summary>
public static class ChildProcessTracker
{
    private static readonly List<Process> Processes = new List<Process>();

    static ChildProcessTracker()
    {
        AppDomain.CurrentDomain.ProcessExit += (sender, e) => KillAll();
    }

    public static void AddProcess(Process process)
    {
        lock (Processes)
            Processes.Add(process);
    }

    private static void KillAll()
    {
        lock (Processes)
        {
            foreach (Process process in Processes)
            {
                try
                {
                    if (!process.HasExited)
                        process.Kill(true);
                }
                catch (InvalidOperationException)
                {
                }
            }
            Processes.Clear();
        }
    }
}
