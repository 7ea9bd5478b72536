/*
 * Provides the shared plumbing for a browser synchronization endpoint. An invocation thread,
 * created with this object as its IWndProc, supplies the window handle and delivers messages to
 * WndProc. A caller-supplied infix name derives the registered message names, the startup event
 * name, the shared memory name and the running mutex name. Start must run before the message ids
 * or Handle are meaningful, and Stop disposes the thread, after which Start refuses to run again.
 * Message ids are registered on first read and cached; a restart under a new infix name clears
 * them so they are registered again. Remote processes are watched through a thread-pool wait that
 * reports their exit to OnRemoteProcessExited.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Data;
using RaltaRix.Interop;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    public abstract class BrowserSynchronizationBase : IWndProc
    {
        /// <summary>
        /// This numeric value is defined by the remote messaging receivers
        /// </summary>
        protected const int MESSAGE_SUCCESS = 1;

        private const string CLASS_NAME = "BrowserSynchronizationBase";

        /// <summary>
        /// Stop disposes this thread and sets it to null; Start then returns false.
        /// </summary>
        protected InvocationThread mInvocationThread;
        /// <summary>
        /// Zero means not yet registered; the matching properties fill these in on first read.
        /// </summary>
        private int mRemoteShutdownMessageId;
        private int mRegisterServiceMessageId;
        private int mSendAdapterInfoMessageId;
        /// <summary>
        /// Handle of the named file mapping and the address of its mapped view. Both are zero when
        /// closed.
        /// </summary>
        protected IntPtr m_hMemoryMappedFile = IntPtr.Zero;
        protected IntPtr mFileMappingPtr;
        protected EventWaitHandle mMessagingHostWaitHandle;
        private string mRemoteShutdownMessageRegistrationName;
        private string mRegisterMessageRegistrationName;
        private string mSendAdapterInfoMessageName;
        protected string mMessagingHostStartupEventName;
        protected string mMessagingHostHwndFileName;
        protected string mMessagingHostRunningMutexName;
        protected Mutex mMessagingHostRunningMutex;
        /// <summary>
        /// Each derived class decides which remote windows receive the message and what the return
        /// value means.
        /// </summary>
        public abstract IntPtr SendMessageToRemote(int messageId, IntPtr wParam, IntPtr lParam);
        #region Construction

        public BrowserSynchronizationBase()
        {
            // The thread is created here but only started by the first Start.
            mInvocationThread = new InvocationThread(this);
        }

        #endregion

        #region MessageArrived

        public event MessageArrivedDelegate MessageArrived;

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Returns false when already started under the same name. With a different name, it closes
        /// the event and shared memory, disposes the mutex, clears the cached ids and switches
        /// names, returning true without restarting the thread. The comparison is case-sensitive:
        /// after "A", a call with "a" takes the restart path even though the upper-cased message
        /// names do not change.
        /// </summary>
        public virtual bool Start(string infixName)
        {
            var methodName = "BrowserSynchronizationBase.Start";

            if (!String.IsNullOrEmpty(InfixName))
            {
                if (infixName == InfixName)
                {
                    TraceMessage(TraceLevel.Info, methodName,
                        "Messaging host sync object with " + infixName + " is already started");
                    return false;
                }

                TraceMessage(TraceLevel.Info, methodName,
                    "Restarting messaging host sync object from infix name " + InfixName + " to " + infixName);

                //Clean up existing objects and reset
                CloseEventAndSharedMemory();
                ResetMessageIds();

                CreateSyncNames(infixName);
                InfixName = infixName;
                return true;
            }

            //Assign pertinent information
            InfixName = infixName;
            CreateSyncNames(infixName);

            //If the invocation thread was disposed during the prior Stop call we need to re-create a new thread
            if (mInvocationThread == null)
            {
                TraceMessage(TraceLevel.Error, methodName,
                    "InvocationThread is null. Cannot restart stopped synchronization object");
                return false;
            }
            // Reached only on the first start, when no infix name has been set yet.
            mInvocationThread.Start();

            TraceMessage(TraceLevel.Info, methodName, "Local handle: " + WindowHelper.HwndToString(Handle));
            return true;
        }

        /// <summary>
        /// The finally block nulls the thread even if Stop or Dispose throws, so afterwards Handle
        /// reads zero and Start returns false.
        /// </summary>
        public virtual bool Stop()
        {
            try
            {
                if (mInvocationThread != null)
                {
                    mInvocationThread.Stop();
                    mInvocationThread.Dispose();
                }
            }
            finally
            {
                mInvocationThread = null;
            }

            return true;
        }

        #endregion

        #region Properties

        public string InfixName { get; private set; }

        /// <summary>
        /// Reads IntPtr.Zero after Stop, so callers that send this handle will pass a zero window.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                if (mInvocationThread != null)
                {
                    return mInvocationThread.Handle;
                }

                return IntPtr.Zero;
            }
        }

        #endregion

        #region Object Overloads

        /// <summary>
        /// Returns null before the first Start, so trace lines then show an empty name.
        /// </summary>
        public override string ToString()
        {
            return InfixName;
        }

        #endregion

        #region IWndProc

        /// <summary>
        /// The shutdown message is handled here for every derived class, with lParam as the
        /// remote's window. Every other message goes to OnMessageArrived.
        /// </summary>
        public virtual bool WndProc(ref Message m)
        {
            if (m.Msg == RemoteShutdownMessageId)
            {
                OnRemoteShutdown(m.LParam);

                m.Result = new IntPtr(MESSAGE_SUCCESS);
                return true;
            }

            return OnMessageArrived(ref m);
        }

        #endregion

        #region Tracing

        public event TraceDelegate TraceLogged;

        protected virtual void Trace(TraceLevel traceLevel, string message)
        {
            // Copying the delegate to a local keeps a concurrent unsubscribe between the check and
            // the call from causing a null invocation.
            var handlers = TraceLogged;
            if (handlers != null)
            {
                handlers(traceLevel, message);
            }
        }

        #endregion

        #region Tracing of exceptions

        public event TraceExceptionDelegate TraceExceptionLogged;

        protected virtual void TraceException(Exception ex)
        {
            var handlers = TraceExceptionLogged;
            if (handlers != null)
            {
                handlers(ex);
            }
        }

        #endregion

        protected virtual void OnRemoteShutdown(IntPtr remoteProcessHwnd)
        {
        }

        /// <summary>
        /// Returns false when there is no subscriber, so the message counts as unhandled. With
        /// several subscribers, the last one's result decides.
        /// </summary>
        protected virtual bool OnMessageArrived(ref Message m)
        {
            return MessageArrived != null && MessageArrived(ref m);
        }

        /// <summary>
        /// RegisterWindowMessage returns the same id for the same name in every process, so both
        /// sides agree on the id without exchanging it.
        /// </summary>
        protected int RemoteShutdownMessageId
        {
            get
            {
                if (mRemoteShutdownMessageId == 0)
                {
                    mRemoteShutdownMessageId = User.RegisterWindowMessage(mRemoteShutdownMessageRegistrationName);
                }

                return mRemoteShutdownMessageId;
            }
        }

        protected int RegisterServiceMessageId
        {
            get
            {
                if (mRegisterServiceMessageId == 0)
                {
                    mRegisterServiceMessageId = User.RegisterWindowMessage(mRegisterMessageRegistrationName);
                }

                return mRegisterServiceMessageId;
            }
        }

        protected int SendAdapterInfoMessageId
        {
            get
            {
                if (mSendAdapterInfoMessageId == 0)
                {
                    mSendAdapterInfoMessageId = User.RegisterWindowMessage(mSendAdapterInfoMessageName);
                }

                return mSendAdapterInfoMessageId;
            }
        }

        protected abstract void OnRemoteProcessExited(IntPtr remoteProcessHwnd);

        /// <summary>
        /// Resolves the window's owning process, opens it with the listed rights, and registers a
        /// one-shot wait with no timeout on the thread pool. The process handle is then owned by
        /// the wait handle and closed in RemoteProcessExitCallback.
        /// </summary>
        protected bool StartWatchForRemoteProcessExit(IntPtr remoteProcessHwnd)
        {
            var methodName = "BrowserSynchronizationBase.StartWatchForRemoteProcessExit";

            int remoteProcessId = 0;
            // GetWindowThreadProcessId returns zero when the window cannot be resolved, for
            // example after it has already been destroyed.
            if (User.GetWindowThreadProcessId(remoteProcessHwnd, ref remoteProcessId) == 0)
            {
                TraceMessage(TraceLevel.Error, methodName,
                    "Unable to retrieve process ID for window " + WindowHelper.HwndToString(remoteProcessHwnd) +
                    ". Cannot watch process");
                return false;
            }

            var SYNCHRONIZE = 0x00100000;
            var PROCESS_QUERY_INFORMATION = 0x0400;
            var PROCESS_VM_READ = 0x0010;
            var PROCESS_TERMINATE = 0x0001;
            var dwDesiredAccess = SYNCHRONIZE | PROCESS_QUERY_INFORMATION | PROCESS_VM_READ | PROCESS_TERMINATE;
            var remoteProcessHandle = Kernel.OpenProcess(dwDesiredAccess, 0, remoteProcessId);
            if (remoteProcessHandle == IntPtr.Zero)
            {
                TraceMessage(TraceLevel.Error, methodName, string.Format("Unable to open process with ID: {0}", remoteProcessId));
                return false;
            }
            // ownsHandle is true, so closing this wait handle also closes the process handle.
            var waitHandle = new ChromeProcessWaitHandle {SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle( remoteProcessHandle, true)};
            var processExitedState = new ProcessExitedCallbackState(remoteHwnd: remoteProcessHwnd, remoteProcessWaitHandle: waitHandle);
            ThreadPool.RegisterWaitForSingleObject(waitHandle, RemoteProcessExitCallback, processExitedState, -1, true);
            return true;
        }

        /// <summary>
        /// Creates or opens a named, page-file-backed mapping sized for one int and maps a view of
        /// it. The last error is read right after each call, before another call can overwrite it.
        /// Exceptions are traced and rethrown.
        /// </summary>
        protected bool OpenSharedMemory()
        {
            var methodName = "BrowserSynchronizationBase.OpenSharedMemory";

            try
            {
                // The size is 4 bytes, which is enough for the one Int32 handle the host writes.
                var maxSize = new UIntPtr((uint) Marshal.SizeOf(typeof(int)));

                m_hMemoryMappedFile = RaltaRix.Utils.KernelEx.CreateFileMapping(KernelEx.INVALID_HANDLE_VALUE,
                    IntPtr.Zero, KernelEx.PAGE_READWRITE, 0, maxSize.ToUInt32(), mMessagingHostHwndFileName);

                int lastError = Marshal.GetLastWin32Error();
                if (m_hMemoryMappedFile == IntPtr.Zero)
                {
                    TraceMessage(TraceLevel.Error, methodName,
                        string.Format("CreateFileMapping failed. Last error=0x{0:X}", lastError));
                    return false;
                }

                var FILE_MAP_ALL_ACCESS = 0x000F001Fu;
                mFileMappingPtr = RaltaRix.Utils.KernelEx.MapViewOfFile(m_hMemoryMappedFile,
                    FILE_MAP_ALL_ACCESS, 0, 0, maxSize);

                lastError = Marshal.GetLastWin32Error();
                if (mFileMappingPtr == IntPtr.Zero)
                {
                    TraceMessage(TraceLevel.Error, methodName,
                        string.Format("MapViewOfFile failed. Last error=0x{0:X}", lastError));
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                TraceException(ex);
                throw;
            }
        }

        /// <summary>
        /// Unmaps the view, then closes the mapping handle. The finally block zeroes both fields
        /// even when a step fails, so a second call does nothing.
        /// </summary>
        protected bool CloseSharedMemory()
        {
            var methodName = "BrowserSynchronizationBase.CloseSharedMemory";

            try
            {
                bool res;
                bool result = false;
                if (mFileMappingPtr != IntPtr.Zero)
                {
                    res = RaltaRix.Utils.KernelEx.UnmapViewOfFile(mFileMappingPtr);
                    if (!res)
                    {
                        TraceMessage(TraceLevel.Warning, methodName,
                            string.Format("CloseHandle failed. Error:{0}", Marshal.GetLastWin32Error()));
                        return false;
                    }
                }

                if (m_hMemoryMappedFile != IntPtr.Zero)
                {
                    result = RaltaRix.Utils.KernelEx.CloseHandle(m_hMemoryMappedFile);

                    if (!result)
                    {
                        TraceMessage(TraceLevel.Warning, methodName,
                            string.Format("CloseHandle failed. Error:{0}", Marshal.GetLastWin32Error()));
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                mFileMappingPtr = IntPtr.Zero;
                m_hMemoryMappedFile = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the watched process ends. The process handle is closed
        /// in finally, and any exception is published instead of escaping, because an unhandled
        /// exception on a thread-pool thread would end this process.
        /// </summary>
        private void RemoteProcessExitCallback(object state, bool timedOut)
        {
            const string methodName = "BrowserSynchronizationBase.RemoteProcessExitCallback";
            try
            {
                if (state is ProcessExitedCallbackState)
                {
                    var callbackState = (ProcessExitedCallbackState)state;
                    try
                    {
                        OnRemoteProcessExited(callbackState.RemoteHwnd);
                    }
                    finally
                    {
                        callbackState.RemoteProcessHandle.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                TraceMessage(TraceLevel.Info, methodName, "Preventing following exception: ");
                Diagnostic.PublishException(ex);
            }
        }
        /// <summary>
        /// Creates or opens the named manual-reset event, initially unsignalled. The method always
        /// returns true; a failure surfaces as an exception from the constructor.
        /// </summary>
        protected bool OpenStartupEvent()
        {
            mMessagingHostWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset,
                mMessagingHostStartupEventName);
            return true;
        }

        /// <summary>
        /// Used by the restart path in Start before new names are built.
        /// </summary>
        protected void CloseEventAndSharedMemory()
        {
            CloseStartupEvent();
            CloseSharedMemory();
            mMessagingHostRunningMutex?.Dispose();
        }

        /// <summary>
        /// For example, infix "abc" gives "WM_PG_2_ABC_SHUTDOWN" and
        /// "Torrovio_2_.abc.MessagingHostStartup". Message names are upper-cased, while the event
        /// and mapping names keep the caller's case.
        /// </summary>
        private void CreateSyncNames(string infixName)
        {
            var infixNameUpper = infixName.ToUpper();
            mRemoteShutdownMessageRegistrationName = "WM_PG_2_" + infixNameUpper + "_SHUTDOWN";
            mRegisterMessageRegistrationName = "WM_PG_2_" + infixNameUpper + "_REGISTER_SERVICE";
            mSendAdapterInfoMessageName = "WM_PG_2_" + infixNameUpper + "_ADAPTER_INFO";
            mMessagingHostStartupEventName = "Torrovio_2_." + infixName + ".MessagingHostStartup";
            mMessagingHostHwndFileName = "Torrovio_2_." + infixName + ".MessagingHostHwnd";
            mMessagingHostRunningMutexName = BrowserHelper.GetMutexName(infixName);
        }

        private void CloseStartupEvent()
        {
            try
            {
                // The field is set to null even if Dispose throws, so a later close never disposes
                // the same event twice.
                mMessagingHostWaitHandle?.Dispose();
            }
            finally
            {
                mMessagingHostWaitHandle = null;
            }
        }

        /// <summary>
        /// Zeroing the ids forces the properties to register them again under the new names.
        /// </summary>
        private void ResetMessageIds()
        {
            mRemoteShutdownMessageId = 0;
            mRegisterServiceMessageId = 0;
            mSendAdapterInfoMessageId = 0;
        }

        /// <summary>
        /// ToString returns InfixName, so each line shows which endpoint wrote it.
        /// </summary>
        private void TraceMessage(TraceLevel traceLevel, string methodName, string message)
        {
            var output = string.Format("{0}: [{1}] {2}", methodName, this, message);

            Diagnostic.Trace(traceLevel, TraceCategory.WEB, output);
        }
    }
}
