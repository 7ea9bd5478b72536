/*
 * Launches PowerTerm for a named session, finds that session's COM document object in the Running
 * Object Table by name, and reaches its application and session objects through late-bound
 * reflection calls. InternalConnect must run first: it starts the process, waits, resolves the COM
 * types, polls the table, then fetches the application and the session. The window commands at the
 * end all call methods on the application object that InternalConnect stores. Connect and
 * disconnect both move themselves onto the Synchronizer's thread, and disconnect closes the
 * PowerTerm process, killing it if it will not exit.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Torrovio.Interop;
using RaltaRix.Design;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Diagnostics;
using Timer = System.Threading.Timer;

namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common
{
    public class PowerTermCOMBase : NativeSession
    {
        /// <summary>
        /// Shared by all instances and raised atomically after each connect that completes.
        /// </summary>
        protected static int mOpenSessions;
        /// <summary>
        /// Static, so the COM types are looked up on the first connect in the process and reused by
        /// every later session.
        /// </summary>
        protected static Type mIDocumentType = null;
        protected static Type mIApplicationType = null;
        /// <summary>
        /// Document comes from the Running Object Table, application from the document's
        /// GetApplication, and session from the application's Session property.
        /// </summary>
        protected object mIDocumentInstance = null;
        protected object mIApplicationInstance = null;
        protected object mISessionInstance = null;
        protected string mSessionName;

        private Process mPowerTerm = null;
        private string mPowerTermPath;
        private int mStartupDelay;

        [DllImport("ole32.dll", EntryPoint = "GetRunningObjectTable")]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable prot);

        [DllImport("ole32.dll", EntryPoint = "CreateBindCtx")]
        private static extern int CreateBindCtx(int reserved, out IBindCtx ppbc);

        public virtual string SessionName
        {
            get
            {
                return mSessionName;
            }
        }

        public override IntPtr Hwnd
        {
            get
            {
                // The PowerTerm process's main window, or IntPtr.Zero before a connect has started
                // the process.
                return GetApplicationHwnd();
            }
        }

        public PowerTermCOMBase(TextScreenDefinition screenDefinition, bool supportsAsyncNotification, string sessionName, string powerTermPath, int startupDelay)
            : base(screenDefinition, supportsAsyncNotification)
        {
            this.mSessionName = sessionName;
            this.mPowerTermPath = powerTermPath;
            this.mStartupDelay = startupDelay;
        }

        public PowerTermCOMBase(string sessionName, string powerTermPath, int startupDelay)
        {
            this.mSessionName = sessionName;
            this.mPowerTermPath = powerTermPath;
            this.mStartupDelay = startupDelay;
        }

        public override void InternalConnect()
        {
            // Off the synchronizer thread, the method re-invokes itself there and returns, so the
            // COM and process work below runs only on that thread.
            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(InternalConnect), null);
                return;
            }

            // Quoting keeps a session name that contains spaces as one argument.
            String args = String.Format(@"""{0}""", mSessionName);
            ProcessStartInfo startPowerTerm = new ProcessStartInfo(mPowerTermPath, args)
            {
                UseShellExecute = true
            };
            mPowerTerm = Process.Start(startPowerTerm);
            // Waits at most mStartupDelay milliseconds for the process to go idle, then a further
            // fixed 1.5 seconds before looking for the COM object.
            mPowerTerm.WaitForInputIdle(mStartupDelay);

            System.Threading.Thread.Sleep(1500);

            // Only the document type is tested, because both types are always assigned together
            // here.
            if (mIDocumentType == null)
            {
                mIDocumentType = Type.GetTypeFromProgID("PowerTermPro.Document");
                mIApplicationType = Type.GetTypeFromCLSID(new Guid("{7FA7EB37-3E73-11D3-80A6-00105A0F62B4}"));
            }

            // Throws if the session never appears in the table, so the steps below and the counter
            // increment are skipped.
            GetDocumentFromRunningPtpro();

            // With a startup delay of 10000 this pauses 5000 ms before the first COM call.
            System.Threading.Thread.Sleep(mStartupDelay / 2);

            // The application is obtained from the document, and the session from the application,
            // so this order is required.
            mIApplicationInstance = mIDocumentType.InvokeMember("GetApplication", BindingFlags.InvokeMethod, null, mIDocumentInstance, null);
            mISessionInstance = mIApplicationType.InvokeMember("Session", BindingFlags.GetProperty, null, mIApplicationInstance, null);
            System.Threading.Interlocked.Increment(ref mOpenSessions);
        }

        public override void Disconnect()
        {
            // The PowerTerm process is closed before the base class runs its own disconnect.
            InternalDisconnect();
            base.Disconnect();
        }

        public override IntPtr GetApplicationHwnd()
        {
            if (mPowerTerm != null)
            {
                return mPowerTerm.MainWindowHandle;
            }
            return IntPtr.Zero;
        }

        private IntPtr mMainWindowHandle = IntPtr.Zero;

        public void GetDocumentFromRunningPtpro()
        {
            // Polls up to 10 times, sleeping mStartupDelay / 10 between tries; a 3000 ms delay
            // gives 300 ms waits, about 3 seconds overall, and a delay under 10 gives no wait at
            // all.
            int count = 10;
            int sleep = (mStartupDelay / count);
            
            mIDocumentInstance = null;
            while (count-- > 0)
            {
                try
                {
                    // The name is trimmed before lookup, and an exception is handled like a
                    // missing entry.
                    mIDocumentInstance = RotInterop.GetObjectFromRot(mSessionName.Trim());
                    if (mIDocumentInstance == null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.TEXT, (IDesignComponent)Adapter, null,
                            $"PowerTermCOMBase: Unable to locate entry '{mSessionName}' in Running Object Table.  Retrying...");
                        System.Threading.Thread.Sleep(sleep);
                    }
                    else
                    {
                        Diagnostic.TraceInfo(TraceCategory.TEXT, (IDesignComponent)Adapter, null,
                            $"PowerTermCOMBase: Found entry '{mSessionName}' in Running Object Table");
                        break;
                    }
                }
                catch
                {
                    Diagnostic.TraceVerbose(TraceCategory.TEXT, (IDesignComponent)Adapter, null,
                        $"PowerTermCOMBase: Exception locating entry '{mSessionName}' in Running Object Table.  Retrying...");
                    System.Threading.Thread.Sleep(sleep);
                }
            }

            if (mIDocumentInstance == null)
            {
                // Walks the table's entries before raising the failure.
                ShowRunningObjectTable();
                throw new Exception($"PowerTerm running configuration file {mSessionName} is not registered with Windows as a running COM server. Verify that PowerTerm is running using Task Manager");
            }
        }

        public void ShowRunningObjectTable()
        {
            IRunningObjectTable runningObjectTable;
            GetRunningObjectTable(0, out runningObjectTable);

            IEnumMoniker enumMoniker;
            runningObjectTable.EnumRunning(out enumMoniker);

            enumMoniker.Reset();
            var monikers = new IMoniker[1];
            var fetched = new IntPtr(0);
            IBindCtx bindCtx;
            CreateBindCtx(0, out bindCtx); // numReserved must be 0
            // Next returns 0 while it fetches a moniker, so the loop reads each registered entry's
            // display name once.
            while (enumMoniker.Next(1, monikers, fetched) == 0)
            {
                string name;
                monikers[0].GetDisplayName(bindCtx, null, out name);
            }
        }

        public void InternalDisconnect()
        {
            if (Synchronizer.InvokeRequired)
            {
                Synchronizer.Invoke(new System.Windows.Forms.MethodInvoker(InternalDisconnect), null);
                return;
            }
            
            // Does nothing unless a connect got as far as both the application and the session
            // objects.
            if (mIApplicationInstance != null && mISessionInstance != null)
            {
                try
                {
                    mIDocumentInstance = null;
                    if (mPowerTerm != null && mPowerTerm.HasExited == false)
                    {
                        // Asks the window to close first, allows ten seconds for exit, and kills
                        // the process only if it is still running.
                        mPowerTerm.CloseMainWindow();
                        mPowerTerm.WaitForExit(10000);
                        if (mPowerTerm.HasExited == false)
                            mPowerTerm.Kill();

                        mPowerTerm.Close();
                        mPowerTerm.Dispose();
                    }
                    return;
                }
                catch
                {
                    // Any failure while closing is swallowed, so disconnect never throws from
                    // here.
                    return;
                }
                finally
                {
                    // Runs on every path, leaving the document reference cleared even after an
                    // exception.
                    mIDocumentInstance = null;
                }
            }
        }

        /// <summary>
        /// Each window command calls the named method on the application object, so it needs a
        /// completed connect.
        /// </summary>
        internal void Focus()
        {
            mIApplicationType.InvokeMember("SetWindowFocus", BindingFlags.InvokeMethod, null, mIApplicationInstance, null);
        }

        internal void Maximize()
        {
            mIApplicationType.InvokeMember("MaximizeWindow", BindingFlags.InvokeMethod, null, mIApplicationInstance, null);
        }

        internal void Restore()
        {
            mIApplicationType.InvokeMember("RestoreWindow", BindingFlags.InvokeMethod, null, mIApplicationInstance, null);
        }

        internal void Minimize()
        {
            mIApplicationType.InvokeMember("MinimizeWindow", BindingFlags.InvokeMethod, null, mIApplicationInstance, null);
        }

        internal void Show()
        {
            mIApplicationType.InvokeMember("ShowWindow", BindingFlags.InvokeMethod, null, mIApplicationInstance, null);
        }

        internal void Hide()
        {
            mIApplicationType.InvokeMember("HideWindow", BindingFlags.InvokeMethod, null, mIApplicationInstance, null);
        }
    }
}
