using System.Runtime.InteropServices;

namespace RaltaRix.Interop.External.Windows
{
    /// <summary>
    /// Functions of oleaut32.dll.
    /// </summary>
    public static class OleAut
    {
        private const string OLEAUT32 = "oleaut32.dll";

        /// <summary>
        /// Frees what the VARIANT holds and sets it to VT_EMPTY; returns the HRESULT.
        /// </summary>
        [DllImport(OLEAUT32)]
        public static extern int VariantClear(HandleRef pvarg);
    }
}
