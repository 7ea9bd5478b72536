/*
 * Target describing a module loaded in a process, with addresses and sizes held as UInt64 and a
 * link back to its process.
 */
using RaltaRix.Adapters.Targets;
using System;

namespace RaltaRix.Adapters.Windows
{
    public interface IWindowsModule : ITarget
    {
        UInt64 BaseAddress { get; }
        UInt64 EntryPoint { get; }
        string FileName { get; }
        Version FileVersion { get; }
        UInt64 Handle { get; }
        UInt64 MemorySize { get; }        
        IWindowsProcess Process { get; }
    }
}
