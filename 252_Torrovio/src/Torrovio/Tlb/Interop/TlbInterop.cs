/*
 * Exposes type library conversion to COM clients through an IUnknown-based interface. A caller
 * passes an ITypeLib and gets back a file name and a SAFEARRAY of BSTR dependency names.
 * TlbInterop hands the work to TypeLibraryImport.CreateAssemblyFromTlb and reports success as a
 * marshaled BOOL.
 */
using RaltaRix.Adapters.Interop;
using System;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Torrovio.Tlb.Interop
{
    [ComVisible(true)]
    [Guid("AC5A87FA-F113-4C84-B9DE-1D30FC37B588")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITlbInterop
    {
        /// <summary>
        /// UnmanagedType.Bool marshals the result as a 4-byte Win32 BOOL, so native callers test it
        /// as nonzero rather than as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Bool)]
        bool CreateAssemblyFromTlb(
           [In, MarshalAs(UnmanagedType.Interface)] ITypeLib tlb,
           [Out, MarshalAs(UnmanagedType.BStr)] out string file,
            [Out, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out string[] dependencies);
    }

    [ComVisible(true)]
    [Guid("AC444614-5CE8-4BC0-9CEE-267DBCB484CB")]
    public class TlbInterop : ITlbInterop
    {
        /// <summary>
        /// Creates an assembly from a component type library.
        /// </summary>
        /// <param name="tlb">The component type library;
        /// cannot be null.</param>
        /// <param name="file">The compiled library filename.</param>
        /// <param name="dependencies"> An array of dependencies for the compiled assembly.</param> 
        /// <returns>true if the operation succeeds; otherwise, false.</returns>
        public bool CreateAssemblyFromTlb(ITypeLib tlb, out string file, out string[] dependencies)
        {
            // C# requires both out parameters to be assigned before the method returns.
            file = null;
            dependencies = null;

            // The argument order here is dependencies first, then file, which is the reverse of
            // this method's own signature.
            TypeLibraryImport.CreateAssemblyFromTlb(tlb, out dependencies, out file);

            // Returns true whenever the import returns without throwing; an exception instead
            // reaches a COM caller as a failed HRESULT.
            return true;
        }
    }
}
