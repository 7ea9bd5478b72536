using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace RaltaRix.Utils.Interop
{
    /// <summary>
    /// The machine's COM running object table (ole32's GetRunningObjectTable), with objects named by item monikers:
    /// one process registers an object under a name, another gets it back by that name.
    /// </summary>
    public sealed class RunningObjectTable : IDisposable
    {
        private const string OLE32 = "ole32.dll";
        private const string ITEM_DELIMITER = "!";
        private const int ROTFLAGS_REGISTRATIONKEEPSALIVE = 0x1;

        [DllImport(OLE32)]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        [DllImport(OLE32, CharSet = CharSet.Unicode)]
        private static extern int CreateItemMoniker(string lpszDelim, string lpszItem, out IMoniker ppmk);

        private IRunningObjectTable table;

        public RunningObjectTable()
        {
            Marshal.ThrowExceptionForHR(GetRunningObjectTable(0, out table));
        }

        /// <summary>
        /// Gets the object registered under the name; throws a COMException when none is running.
        /// </summary>
        public object GetObject(string name)
        {
            Marshal.ThrowExceptionForHR(table.GetObject(CreateMoniker(name), out object runningObject));
            return runningObject;
        }

        /// <summary>
        /// Registers the object under the name until the returned registration is disposed.
        /// </summary>
        public ClassRegistration Register(string name, object runningObject)
        {
            return new ClassRegistration(table, table.Register(ROTFLAGS_REGISTRATIONKEEPSALIVE, runningObject, CreateMoniker(name)));
        }

        public void Dispose()
        {
            if (table != null)
            {
                Marshal.ReleaseComObject(table);
                table = null;
            }
        }

        private static IMoniker CreateMoniker(string name)
        {
            Marshal.ThrowExceptionForHR(CreateItemMoniker(ITEM_DELIMITER, name, out IMoniker moniker));
            return moniker;
        }

        /// <summary>
        /// One object's entry in the running object table; disposing it revokes the entry.
        /// </summary>
        public sealed class ClassRegistration : IDisposable
        {
            private readonly IRunningObjectTable table;
            private int cookie;

            internal ClassRegistration(IRunningObjectTable table, int cookie)
            {
                this.table = table;
                this.cookie = cookie;
            }

            public void Dispose()
            {
                if (cookie != 0)
                {
                    table.Revoke(cookie);
                    cookie = 0;
                }
            }
        }
    }
}
