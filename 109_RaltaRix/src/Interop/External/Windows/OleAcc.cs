using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RaltaRix.Interop.External.Windows
{
    /// <summary>
    /// Functions of oleacc.dll: an object handed to another process as the LRESULT of a window message.
    /// </summary>
    public static class OleAcc
    {
        private const string OLEACC = "oleacc.dll";

        [DllImport(OLEACC)]
        public static extern IntPtr LresultFromObject(ref Guid riid, IntPtr wParam, IntPtr punk);

        [DllImport(OLEACC)]
        public static extern int ObjectFromLresult(IntPtr lResult, ref Guid riid, IntPtr wParam, ref IntPtr ppvObject);
    }

    /// <summary>
    /// Looks up the objects that COM servers registered in the Running Object Table.
    /// </summary>
    public static class RotInterop
    {
        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);

        /// <summary>
        /// The object registered in the Running Object Table under the given display name (a running
        /// document's file name, compared case-insensitively), or null if none is.
        /// </summary>
        public static object GetObjectFromRot(string name)
        {
            Marshal.ThrowExceptionForHR(GetRunningObjectTable(0, out IRunningObjectTable rot));
            Marshal.ThrowExceptionForHR(CreateBindCtx(0, out IBindCtx bindCtx));
            rot.EnumRunning(out IEnumMoniker enumMoniker);
            enumMoniker.Reset();
            var monikers = new IMoniker[1];
            while (enumMoniker.Next(1, monikers, IntPtr.Zero) == 0)
            {
                monikers[0].GetDisplayName(bindCtx, null, out string displayName);
                if (string.Equals(displayName, name, StringComparison.OrdinalIgnoreCase))
                {
                    rot.GetObject(monikers[0], out object found);
                    return found;
                }
            }
            return null;
        }
    }
}
