// Stand-in for the maker's EngineIO shared-memory library: what MemoryMap.Update reports, the memories of one area
// whose names or values another map (another process) changed.
using System;

namespace EngineIO
{
    public delegate void MemoriesChangedEventHandler(MemoryMap sender, MemoriesChangedEventArgs value);

    public sealed class MemoriesChangedEventArgs : EventArgs
    {
        internal MemoriesChangedEventArgs(MemoryBit[] memoriesBit, MemoryFloat[] memoriesFloat, MemoryInt[] memoriesInt)
        {
            MemoriesBit = memoriesBit;
            MemoriesFloat = memoriesFloat;
            MemoriesInt = memoriesInt;
        }

        public MemoryBit[] MemoriesBit { get; }

        public MemoryFloat[] MemoriesFloat { get; }

        public MemoryInt[] MemoriesInt { get; }
    }
}
