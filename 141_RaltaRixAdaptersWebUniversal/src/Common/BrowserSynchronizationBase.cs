/*
 * Connects a local message window to a remote browser-side messaging host through registered
 * window messages, a named event, a small named shared-memory mapping and a mutex, all named from
 * one infix string. Start builds those names and starts the invocation thread whose window handle
 * receives the messages. WndProc handles the registered shutdown message itself and passes every
 * other message to MessageArrived subscribers. Message ids are registered on first read and
 * cleared when the infix changes, so names must exist before any id is read. Subclasses send
 * messages to the remote side and react when a watched remote process exits;
 * StartWatchForRemoteProcessExit reports that exit from a thread-pool callback.
 */
using System;
using System.Diagnostics;
using System.Threading;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web.WebBase;
using Microsoft.Win32.SafeHandles;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Utils;
using System.Runtime.InteropServices;

namespace RaltaRix.Adapters.Web.Universal.Common;

public abstract class BrowserSynchronizationBase : IWndProc
{
    #region Constants
    /// <summary>
    /// Written to Message.Result when this class handles the shutdown message itself.
    /// </summary>
    protected const int MESSAGE_SUCCESS = 1;
    private const string CLASS_NAME = nameof(BrowserSynchronizationBase);

    #endregion Constants

    #region Instance Variables

    /// <summary>
    /// Supplies the window handle exposed by Handle. Stop sets it to null and nothing here
    /// recreates it, so a stopped instance cannot start its message window again.
    /// </summary>
    protected InvocationThread mInvocationThread; // Synchronization object
    /// <summary>
    /// Cached registered message ids; zero means not yet registered under the current names.
    /// </summary>
    private int mRemoteShutdownMessageId;
    private int mRegisterServiceMessageId;
    private int mSendAdapterInfoMessageId;

    /// <summary>
    /// Handle and mapped view of the shared mapping; zero means not open, and CloseSharedMemory
    /// sets both back to zero.
    /// </summary>
    protected IntPtr m_hMemoryMappedFile;
    protected IntPtr mFileMappingPtr;
    /// <summary>
    /// Created by OpenStartupEvent and disposed and set to null by CloseStartupEvent.
    /// </summary>
    protected EventWaitHandle mMessagingHostWaitHandle;

    // Synchronization properties used to set up handshaking with Browser extensions
    private String mRemoteShutdownMessageRegistrationName;
    private String mRegisterMessageRegistrationName;
    private String mSendAdapterInfoMessageName;
    protected String mMessagingHostStartupEventName;
    protected String mMessagingHostHwndFileName;

    #endregion

    #region Constructors

    public BrowserSynchronizationBase()
    {
        mInvocationThread = new InvocationThread(this);
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// The name comes from CreateSyncNames. The mutex itself is not created in this class but is
    /// disposed by CloseEventAndSharedMemory.
    /// </summary>
    protected string mMessagingHostRunningMutexName;
    protected Mutex mMessagingHostRunningMutex = null;

    /// <summary>
    /// Null or empty means Start has not run yet. The value is also what ToString returns and what
    /// every trace line shows in brackets.
    /// </summary>
    public string InfixName { get; private set; }

    public IntPtr Handle
    {
        get
        {
            // Becomes zero once Stop has cleared the invocation thread.
            return mInvocationThread != null ? mInvocationThread.Handle : IntPtr.Zero;
        }
    }

    protected int RemoteShutdownMessageId
    {
        get
        {
            // Zero is treated as not yet registered, so registration is attempted on every read
            // until a nonzero id is stored. Reading this before Start passes a null name, because
            // the names are only set by CreateSyncNames.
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

    #endregion Properties

    #region Events

    public event MessageArrivedDelegate MessageArrived;

    public event TraceDelegate TraceLogged;

    public event TraceExceptionDelegate TraceExceptionLogged;

    #endregion Events

    #region Class Methods

    /// <summary>
    /// Starts waiting for messages from both Chrome and Torrovio
    /// </summary>
    public virtual bool Start(String infixName)
    {
        string methodName = $"{CLASS_NAME}.{nameof(Start)}";

        // A non-empty InfixName means Start has already run. The same name returns false and
        // changes nothing. A different name closes the event, shared memory and mutex, clears the
        // cached ids and builds new names, but keeps the running invocation thread and its window
        // handle.
        if (!String.IsNullOrEmpty(InfixName))
        {
            if (infixName == InfixName)
            {
                TraceMessage(TraceLevel.Info, methodName, $"Messaging host sync object with {infixName} is already started");
                return false;
            }

            TraceMessage(TraceLevel.Info, methodName, "Restarting messaging host sync object " +
                $"from infix name {InfixName} to {infixName}");

            CloseEventAndSharedMemory();
            // Without clearing the ids, the properties would keep returning ids registered under
            // the old infix and would never register the new names.
            ResetMessageIds();
            CreateSyncNames(infixName);
            InfixName = infixName;
            return true;
        }
        else
        {
            // Names are set before the thread starts so the first message WndProc reads looks up
            // the shutdown id under the right name.
            InfixName = infixName;
            CreateSyncNames(infixName);

            // After Stop the thread is null, so this path cannot start a message window and
            // returns false.
            if (mInvocationThread == null)
            {
                TraceMessage(TraceLevel.Error, methodName,
                    "InvocationThread is null. Cannot restart stopped synchronization object");
                return false;
            }
            mInvocationThread.Start();
            TraceMessage(TraceLevel.Info, methodName, $"Local handle: {WindowHelper.HwndToString(Handle)}");
            return true;
        }
    }

    public virtual bool Stop()
    {
        try
        {
            // The finally block clears the field even if Stop or Dispose throws, so Handle reads
            // zero afterwards. This method always returns true.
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

    public override string ToString()
    {
        return InfixName;
    }

    // IWndProc interface implementation
    public virtual bool WndProc(ref System.Windows.Forms.Message m)
    {
        // The shutdown id is registered lazily on the first message. Only that message is handled
        // here and answered with MESSAGE_SUCCESS; its LParam is passed on as the remote window
        // handle.
        if (m.Msg == RemoteShutdownMessageId)
        {
            // remote process has exited abnormally, notify any waits associated
            // with a remote process exit
            OnRemoteShutdown(m.LParam);
            m.Result = new IntPtr(MESSAGE_SUCCESS);
            return true;
        }

        return OnMessageArrived(ref m);
    }

    /// <summary>
    /// Writes, via a [OS]Windows message, synchronized information to any process which is
    /// sharing this synchronization object.
    /// </summary>
    /// <param name="messageId">Identifier of the message to send</param>
    /// <param name="wParam">Specifies additional message-dependent information.</param>
    /// <param name="lParam">Specifies additional message-dependent information.</param>
    /// <returns>IntPtr representing either the success (zero was success, non-zero upon error) or a return identifier for the message.</returns>
    public abstract IntPtr SendMessageToRemote(int messageId, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Called when the watched remote browser process with the specified HWND has exited
    /// </summary>
    /// <param name="remoteProcessHwnd"></param>
    protected abstract void OnRemoteProcessExited(IntPtr remoteProcessHwnd);

    protected virtual void Trace(TraceLevel traceLevel, string message)
    {
        // Does nothing when no handler is attached; TraceMessage does not use this path.
        TraceLogged?.Invoke(traceLevel, message);
    }

    protected virtual void TraceException(Exception ex)
    {
        TraceExceptionLogged?.Invoke(ex);
    }

    /// <summary>
    /// Called when the remote browser process with the specified HWND has exited unexpectedly
    /// </summary>
    /// <param name="remoteProcessHwnd"></param>
    protected virtual void OnRemoteShutdown(IntPtr remoteProcessHwnd)
    {
    }

    /// <summary>
    /// Returns true if message was handled, otherwise returns false.  If method
    /// returns false, WindowHelper.MessageProcessed should be set to true in
    /// order to prevent the Message from being written to the windows event log.
    /// </summary>
    /// <param name="m"></param>
    /// <returns></returns>
    protected virtual bool OnMessageArrived(ref System.Windows.Forms.Message m)
    {
        // Returns false when nobody is subscribed. With several subscribers, a multicast delegate
        // returns only the last handler's result.
        return MessageArrived != null && MessageArrived(ref m);
    }

    protected bool StartWatchForRemoteProcessExit(IntPtr remoteProcessHwnd)
    {
        string methodName = $"{CLASS_NAME}.StartWatchForRemoteProcessExit";
        int remoteProcessId = 0;
        // The remote process id is filled in through the ref argument. A zero thread id is treated
        // as failure and nothing is watched.
        int threadId = User.GetWindowThreadProcessId(remoteProcessHwnd, ref remoteProcessId);
        if (threadId == 0)
        {
            TraceMessage(TraceLevel.Error, methodName, $"Unable to retrieve process ID for window {WindowHelper.HwndToString(remoteProcessHwnd)}. Cannot watch process");
            return false;
        }

        const int accessFlags = 0x00100011;
        // A zero handle means the process could not be opened, for example because it has already
        // gone.
        IntPtr hProcess = Kernel.OpenProcess(accessFlags, 0, remoteProcessId);

        if (hProcess == IntPtr.Zero)
        {
            TraceMessage(TraceLevel.Error, methodName, $"Unable to open process with ID: {remoteProcessId}");
            return false;
        }

        ChromeProcessWaitHandle waitHandle = new ChromeProcessWaitHandle();
        // The wait handle owns the process handle (ownsHandle is true), and the exit callback
        // closes it.
        waitHandle.SafeWaitHandle = new SafeWaitHandle(hProcess, true);

        ProcessExitedCallbackState callbackState = new ProcessExitedCallbackState(remoteProcessHwnd, waitHandle);

        // With an infinite timeout and executeOnlyOnce set, the callback runs once on a
        // thread-pool thread when the process handle is signalled. The returned registration is
        // not kept. Each call adds its own registration, so watching the same window twice reports
        // its exit twice.
        ThreadPool.RegisterWaitForSingleObject(waitHandle, RemoteProcessExitCallback, callbackState, Timeout.Infinite, true);

        return true;
    }

    protected bool OpenSharedMemory()
    {
        string methodName = $"{CLASS_NAME}.{nameof(OpenSharedMemory)}";
        try
        {
            // The mapping is exactly one 32-bit integer: 4 bytes.
            var size = new UIntPtr((uint)Marshal.SizeOf(typeof(Int32)));

            // INVALID_HANDLE_VALUE makes this a named mapping backed by the paging file rather
            // than a disk file. Any process that uses the same name shares the same 4 bytes. The
            // name must already be set by Start.
            m_hMemoryMappedFile = KernelEx.CreateFileMapping(KernelEx.INVALID_HANDLE_VALUE, IntPtr.Zero,
                    0x04u, 0, size.ToUInt32(), mMessagingHostHwndFileName);
            // The last error is read right after each call, before any other call can overwrite
            // it.
            int lastError = Marshal.GetLastWin32Error();

            if (m_hMemoryMappedFile == IntPtr.Zero)
            {
                TraceMessage(TraceLevel.Error, methodName, $"CreateFileMapping failed. Last error=0x{lastError:X}");
                return false;
            }

            mFileMappingPtr = KernelEx.MapViewOfFile(m_hMemoryMappedFile, 0xF001Fu,
                0, 0, size);
            lastError = Marshal.GetLastWin32Error();

            if (mFileMappingPtr == IntPtr.Zero)
            {
                TraceMessage(TraceLevel.Error, methodName, $"MapViewOfFile failed. Last error=0x{lastError:X}");
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            TraceException(ex);
            // The exception is traced and then rethrown, so callers still see it.
            throw;
        }
    }

    protected bool CloseSharedMemory()
    {
        string methodName = $"{CLASS_NAME}.{nameof(CloseSharedMemory)}";
        try
        {
            // Unmap pointer.
            // This will fail if the mapping obj handle has not been closed, so
            // only attempt to call this on the server.
            bool result = false;

            // The view is unmapped before the mapping handle is closed. An early return still runs
            // the finally block, which zeroes both fields, so later calls do nothing.
            if (mFileMappingPtr != IntPtr.Zero)
            {
                result = KernelEx.UnmapViewOfFile(mFileMappingPtr);

                if (!result)
                {
                    TraceMessage(TraceLevel.Warning, methodName,
                        $"CloseHandle failed. Error:{Marshal.GetLastWin32Error()}");
                    return false;
                }
            }

            if (m_hMemoryMappedFile != IntPtr.Zero)
            {
                result = KernelEx.CloseHandle(m_hMemoryMappedFile);

                if (!result)
                {
                    TraceMessage(TraceLevel.Warning, methodName,
                        $"CloseHandle failed. Error:{Marshal.GetLastWin32Error()}");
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

    protected bool OpenStartupEvent()
    {
        // A named manual-reset event that starts unsignalled. If another process already created
        // an event with this name, this opens that same event.
        mMessagingHostWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, mMessagingHostStartupEventName);
        return true;
    }

    protected void CloseEventAndSharedMemory()
    {
        // The result of CloseSharedMemory is ignored here. The mutex is disposed but the field
        // keeps its reference.
        CloseStartupEvent();
        CloseSharedMemory();
        mMessagingHostRunningMutex?.Dispose();
    }
    #endregion

    #region Private Class Methods
    private void RemoteProcessExitCallback(object state, bool timedOut)
    {
        string methodName = $"{CLASS_NAME}.{nameof(RemoteProcessExitCallback)}";
        try
        {
            // timedOut is not checked because the wait is registered with an infinite timeout.
            if (state is ProcessExitedCallbackState)
            {
                ProcessExitedCallbackState callbackState = (ProcessExitedCallbackState)state;
                try
                {
                    OnRemoteProcessExited(callbackState.RemoteHwnd);
                }
                finally
                {
                    // Runs even if the subclass handler throws, so the process handle is always
                    // closed.
                    callbackState.RemoteProcessHandle.Close();
                }
            }
        }
        // Prevent uncaught exception from killing thread.
        catch (Exception ex)
        {
            TraceMessage(TraceLevel.Info, methodName, $"Preventing following exception: ");
            Diagnostic.PublishException(ex, null);
        }
    }

    private void CreateSyncNames(string infixName)
    {
        // Message names use the uppercased infix, while the event and mapping names use it
        // unchanged. For example, infix "abc" gives "WM_PG_2_ABC_SHUTDOWN". A null infix throws at
        // this line.
        var upper = infixName.ToUpper();
        mRemoteShutdownMessageRegistrationName = $"WM_PG_2_{upper}_SHUTDOWN";
        mRegisterMessageRegistrationName = $"WM_PG_2_{upper}_REGISTER_SERVICE";
        mSendAdapterInfoMessageName = $"WM_PG_2_{upper}_ADAPTER_INFO";

        mMessagingHostStartupEventName = $"Torrovio_2_.{infixName}.MessagingHostStartup"; //name needs to be 260 chars or less
        mMessagingHostHwndFileName = $"Torrovio_2_.{infixName}.MessagingHostHwnd"; //name needs to be 260 chars or less

        mMessagingHostRunningMutexName = BrowserHelper.GetMutexName(infixName);
    }

    private void CloseStartupEvent()
    {
        try
        {
            mMessagingHostWaitHandle?.Dispose();
        }
        finally
        {
            mMessagingHostWaitHandle = null;
        }
    }

    private void ResetMessageIds()
    {
        mRemoteShutdownMessageId = 0;
        mRegisterServiceMessageId = 0;
        mSendAdapterInfoMessageId = 0;
    }

    private void TraceMessage(TraceLevel traceLevel, string methodName, string message)
    {
        // {this} calls ToString, so each trace shows the current InfixName.
        string traceMsg = $"{methodName}: [{this}] {message}";
        Diagnostic.Trace(traceLevel, TraceCategory.WEB, traceMsg);
    }
    #endregion
}
