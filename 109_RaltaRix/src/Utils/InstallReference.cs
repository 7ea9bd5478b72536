using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Utils
{
    /// <summary>
    /// A reference that holds an assembly in the global assembly cache (FUSION_INSTALL_REFERENCE),
    /// passed to <see cref="IAssemblyCache"/> when an assembly is installed or uninstalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class InstallReference
    {
        private int cbSize;
        private int flags;
        private Guid guidScheme;
        [MarshalAs(UnmanagedType.LPWStr)]
        private string identifier;
        [MarshalAs(UnmanagedType.LPWStr)]
        private string description;

        public InstallReference(Guid guid, string id, string data)
        {
            cbSize = 2 * IntPtr.Size + 16 + (id.Length + data.Length) * 2;
            flags = 0;
            guidScheme = guid;
            identifier = id;
            description = data;
        }

        public Guid GuidScheme => guidScheme;

        public string Identifier => identifier;

        public string Description => description;
    }
}
