/*
 * Tracks one remoted call from dispatch to completion around a single manual-reset wait handle.
 * The constructor picks the handle: one already signalled for shortcut event notifications, an
 * unsignalled local one when no invoke id is given, or a named one built from the invoke id, which
 * another process opening the same name can signal. The caller blocks in WaitForInvokeCompletion
 * while the completing side calls InvokeComplete, which stores the reply and then releases the
 * wait. Dispose closes the handle, after which waiting is no longer possible.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Torrovio.Interop;
using RaltaRix.Diagnostics;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Handles the wait for a remoted method to finish executing. Each call of a remoted method should create a new
    /// InvokeWait instance which gets registered with the IPC layer and which may be triggered when the method has finished
    /// executing.
    /// </summary>
    public class InvokeWait : IInvokeWait, IDisposable
    {
        /// <summary>
        /// Joined with the invoke id to name the completion event, so both sides must build the
        /// name with this same prefix.
        /// </summary>
        internal const string ASYNC_EVENT_NAME_PREFIX = "Torrovio_Translator_Wait_";
        /// <summary>
        /// For a sync. call the same thread will wait for the invoke completion.
        /// But for a async call, if the thread don't wait for the invoke completion (e.g. event notification), we don't create invoke id until the first time wait is called
        /// The InvokeId creation time must before the IpcMessage sent, so we can't create it in the receiver side
        /// So here we define the default value of InvokeId, if the InvokeId == INVALID_INVOKE_ID, it means we are async call and not wait for invoke completion, i.e. shortcut event notification
        /// </summary>
        public const uint INVALID_INVOKE_ID = 0;
        /// <summary>
        /// Manual-reset in every construction path, so once set it stays signalled and every later
        /// or concurrent wait returns true at once; null after Dispose.
        /// </summary>
        private EventWaitHandle mCompletedEvent;
        private bool mIsShortcutEventNotification;
        private IMethodCallMessage mOriginalMessage;
        private IMethodReturnMessage mResult;
        /// <summary>
        /// Passes INVALID_INVOKE_ID, so a call that is not a shortcut notification gets an unnamed,
        /// process-local event.
        /// </summary>
        public InvokeWait(IMethodCallMessage originalMessage, bool isShortcutEventNotification)
            : this(originalMessage, isShortcutEventNotification, INVALID_INVOKE_ID)
        {

        }

        /// <summary>
        /// Constructor for asynchronous calls via event notifications. The created wait object can be triggered by events originating
        /// in the COM server process (e.g. UI events of processes). These calls usually do not have
        /// a result to be returned to the translator, rather they just notify the translator synchronously that an event has occurred
        /// in the server process. The invoke wait will complete immediately after sending the event and the event is processed on the agent side.
        /// </summary>
        /// <param name="originalMessage"></param>
        /// <param name="isShortcutEventNotification"></param>
        public InvokeWait(IMethodCallMessage originalMessage, bool isShortcutEventNotification, uint invokeId)
        {
            mOriginalMessage = originalMessage;
            mIsShortcutEventNotification = isShortcutEventNotification;
            if (isShortcutEventNotification)
            {
                // Created already signalled, so waiting on a shortcut notification returns
                // immediately without any reply arriving.
                mCompletedEvent = new ManualResetEvent(true);
            }
            else
            {
                //We create the real event when waiting invoke completed
                //by default we set INVALID_INVOKE_ID
                if (invokeId <= INVALID_INVOKE_ID)
                {
                    // Because invokeId is unsigned this branch runs only for 0, and the event can
                    // then be set only through InvokeComplete within this process.
                    mCompletedEvent = new ManualResetEvent(false);
                }
                else
                {
                    // For invoke id 42 the name is Torrovio_Translator_Wait_42; the named event is
                    // opened if it already exists, otherwise it is created unsignalled.
                    var eventName = String.Format("{0}{1}", ASYNC_EVENT_NAME_PREFIX, invokeId);
                    Diagnostic.TraceVerbose(IpcTraceCategory.EVENT_PROCESSING, "InvokeWait: Creating an event named " + eventName);
                    mCompletedEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
                    // Allocated only for named-event waits; in the other two construction paths
                    // this property stays null.
                    SharedMemoryHandles = new List<nint>(2);
                }
            }

        }

        public bool IsShortcutEventNotification {
            get
            {
                return mIsShortcutEventNotification;
            }
            set
            {
                // Changing the flag after construction leaves the already chosen event and its
                // state untouched.
                mIsShortcutEventNotification = value;
            }
        }

        public IMethodCallMessage OriginalMessage {
            get
            {
                return mOriginalMessage;
            }
        }

        public bool WaitForInvokeCompletion(int timeout) {
            // Timeout is in milliseconds and -1 waits forever; returns false if it elapses before
            // the event is set, and throws once Dispose has cleared the event.
            return mCompletedEvent.WaitOne(timeout, false);
        }

        public IMethodReturnMessage Result {
            get
            {
                return mResult;
            }
        }

        public List<nint> SharedMemoryHandles { get; }

        public void InvokeComplete(IMethodReturnMessage result) {
            // The result is stored before the event is set so a woken waiter reading Result sees
            // this reply; after Dispose only the result is stored and nobody is woken.
            mResult = result;
            if (mCompletedEvent != null) mCompletedEvent.Set();
        }

        public void Dispose() {
            if (mCompletedEvent != null)
            {
                mCompletedEvent.Close();
            }
            // Clearing both fields lets a second Dispose call skip the close.
            mResult = null;
            mCompletedEvent = null;
        }
    }
}
