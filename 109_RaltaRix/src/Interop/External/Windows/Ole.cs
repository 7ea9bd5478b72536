using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RaltaRix.Interop.External.Windows
{
    /// <summary>
    /// Functions of ole32.dll.
    /// </summary>
    public static class Ole
    {
        private const string OLE32 = "ole32.dll";

        /// <summary>
        /// Creates a stream over global memory (allocated when hGlobal is zero); the memory is freed with the stream
        /// when fDeleteOnRelease. Returns the HRESULT.
        /// </summary>
        [DllImport(OLE32)]
        public static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out IStream ppstm);
    }
}
