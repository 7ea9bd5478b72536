using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// What the hooked process reports of a module it loaded.
    /// </summary>
    public struct ModuleLoadInfo
    {
        public string fullName;
        public ulong? hModule;
        public ulong? baseOfCode;
        public ulong? entryPoint;
        public ulong? moduleSize;
    }
}
