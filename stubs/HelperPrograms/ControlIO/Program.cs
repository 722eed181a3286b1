// Stand-in for the ControlIO soft-PLC program ("Control IO.exe"), which the ControlIO driver starts: it opens the
// simulator's ControlIO.Engine memory map and raises register bit 499, the flag by which the driver knows it runs.
// It runs no PLC program: the coils and registers are left to whoever else opens the map. It ends when the program
// that started it ends.
using System.Threading;
using ControlIO.Engine;

static class Program
{
    static void Main()
    {
        ParentWatch.Start();

        MemoryMap map = MemoryMap.Instance;
        map.GetBit(499, MemoryType.Register).Value = true;
        map.Update();

        Thread.Sleep(Timeout.Infinite);
    }
}
