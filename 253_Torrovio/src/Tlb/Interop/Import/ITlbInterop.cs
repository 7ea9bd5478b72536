/*
 * Declares the COM interface, bound by its IID, that builds an assembly file from a type library
 * and reports that file's dependencies.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Torrovio.Tlb.Interop.Import
{
    /// <summary>
    /// Because the interface is IUnknown-based, calls go by vtable slot order.
    /// </summary>
    [Guid("AC5A87FA-F113-4C84-B9DE-1D30FC37B588")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITlbInterop
    {
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "stays the same as native dll")]
        [SuppressMessage("Minor Code Smell", "S2302:\"nameof\" should be used", Justification = "stays the same as native dll")]
        bool CreateAssemblyFromTlb(ITypeLib tlb, out string file, out string[] dependencies);
    }
}
