// Stand-in support shared by the helper program stand-ins: a helper program ends once the program that started it
// has ended, as the drivers' helper programs end with the simulator. Where the parent is not known (no /proc), it
// runs until it is stopped.
using System;
using System.IO;
using System.Threading;

static class ParentWatch
{
    public static void Start()
    {
        int parent = ParentId();
        if (parent <= 0)
            return;

        var watch = new Thread(() =>
        {
            // Once the parent has ended, this process is handed to another parent.
            while (ParentId() == parent)
                Thread.Sleep(250);
            Environment.Exit(0);
        });
        watch.IsBackground = true;
        watch.Start();
    }

    static int ParentId()
    {
        try
        {
            // "pid (name) state ppid ..."
            string stat = File.ReadAllText("/proc/self/stat");
            return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
        }
        catch (IOException)
        {
            return 0;
        }
    }
}
