/*
 * Marshallable record of a context menu action, where MenuHierarchy travels as a fixed inline
 * block of 20 IpcHandle entries.
 */
using Torrovio.Interop;
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Adapters.Windows.Targets
{
    public struct HideContextMenuData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public IpcHandle[] MenuHierarchy;
        public int MenuCount;
        public int MenuCommand;
        public int Index;
        public int StructurePlaceHolder;
    }
}
