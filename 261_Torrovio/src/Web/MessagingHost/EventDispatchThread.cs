/*
 * Runs one background thread that forwards browser event-raise messages to a message handler and
 * sends feature flag updates, keeping that work off callers' threads. Callers queue events with
 * AddEvent or signal a sync-handler event. The thread waits on four handles (new event, a named
 * tracing event, exit, sync handler) and runs the matching handler. Start must run before anything
 * is dispatched, since it creates the tracing handle and the thread. Stop clears the running flag
 * and wakes the thread so it can end.
 */
#region Using Directives

using System;
using System.Collections;
using System.Threading;
using Torrovio.Web.MessagingHost.Messaging;

#endregion

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// Processes Dalrera event raise COM method invocation on the following thread.
    /// 
    /// </summary>
    public class EventDispatchThread
    {
        /// <summary>
        /// .. ctor
        /// </summary>
        /// <param name="messageHandler">VirtualControlExtensionMessageHandler to invoke event raise methods on</param>
        public EventDispatchThread(IVirtualControlExtensionMessageHandler messageHandler, SynchronizationHandler syncHandler)
        {
            mMessageHandler = messageHandler;
            mSyncHandler = syncHandler;
        }

        private const string THREAD_NAME = "EventDispatchThread";

        private const string ClassName = "EventDispatchThread";

        /// <summary>
        /// Time in ms to wait for the thread to start/stop
        /// </summary>
        private const int WAIT_TIMEOUT_MS = 5000;

        /// <summary>
        /// Starts message dispatching thread
        /// </summary>
        public void Start()
        {
            const string methodName = ClassName + ".Start";
            // Only the first call creates the thread. After Stop, mSendThread stays set, so a
            // later Start does nothing.
            if (mSendThread == null)
            {
                // The EventDispatchThread is responsible for monitoring feature flags
                MessagingHost host = MessagingHost.Instance;
                // Created before the thread starts, because the thread's WaitAny array cannot hold
                // a null handle. The event's name depends on the host's browser type.
                mTraceWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, TraceOptions.GetTracingEventName(host.BrowserType));

                mSendThread = new Thread(EventDispatchThreadProc)
                {
                    Name = EventDispatchThread.THREAD_NAME,
                    IsBackground = true
                };
                mSendThread.Start();

                // The thread sets mThreadStarted as its first step. On a timeout, Start only logs
                // and returns, while the thread may still be running.
                if (!mThreadStarted.WaitOne(EventDispatchThread.WAIT_TIMEOUT_MS))
                {
                    Tracing.TraceError(methodName, "Thread failed to start within {0} ms", EventDispatchThread.WAIT_TIMEOUT_MS);
                    return;
                }

                Tracing.TraceInfo(methodName, "Thread started");
            }
        }

        /// <summary>
        /// Stops message dispatching thread
        /// </summary>
        public void Stop()
        {
            const string methodName = ClassName + ".Stop";
            // The flag is cleared before the exit signal, so the loop, the event drain and
            // HandleTraceOptions all see it once the thread wakes.
            mRunning = false;
            mThreadExit.Set();

            if (mSendThread != null)
            {
                // Join waits up to 5000 ms. On a timeout the background thread is left running and
                // only an error is logged.
                if (!mSendThread.Join(EventDispatchThread.WAIT_TIMEOUT_MS))
                {
                    Tracing.TraceError(methodName, "Thread failed to stop within {0} ms", EventDispatchThread.WAIT_TIMEOUT_MS);
                    return;
                }

                Tracing.TraceInfo(methodName, "Thread stopped");
            }
        }

        /// <summary>
        /// Adds event to list of pending events & signals message send thread to service pending events. The implementation is optimized such 
        /// that if message sending procedure is triggered before this method returns there will be at most one marshalling and one interprocess message send.
        ///
        /// Note method is synchronized for add but not for signalling
        /// to maximize event signalling throughput.
        /// </summary>
        /// <param name="eventObject"></param>
        public void AddEvent(EventRaiseMessage eventObject)
        {
            lock (mEventQueue)
            {
                mEventQueue.Enqueue(eventObject);
            }
            // Several adds before the thread wakes collapse into one wake-up, and the drain takes
            // all of them; for example, three adds give one snapshot of three events.
            mEventAdded.Set();
        }

        public void HandleFeatureFlags()
        {
            // Runs on the caller's thread with updateEventFired false, so flags are sent even when
            // the trace options did not change. mHandleTracingLock orders this against the
            // dispatch thread's own calls.
            HandleTraceOptions(false);
        }

        public void FireSynchHandlerEvent()
        {
            // Repeated calls before the thread wakes produce a single OnSynchHandlerEvent call,
            // made on the dispatch thread.
            mSynchHandlerEvent.Set();
        }

        /// <summary>
        /// Thread proc executing (mostly) sleeping on messageArrivedEvent until message has arrived in objQueues. If old Messages are present in queues, they
        /// are resent upon awakening.
        /// </summary>
        private void EventDispatchThreadProc()
        {
            const string methodName = ClassName + ".EventDispatchThreadProc";

            mThreadStarted.Set();

            // Note that mTraceWaitHandle will never fire on 7.3 and higher, since we do not trigger a tracing change
            WaitHandle[] handles = new WaitHandle[] { mEventAdded, mTraceWaitHandle, mThreadExit, mSynchHandlerEvent };
            // mRunning starts true and only Stop clears it, so the loop keeps running until Stop
            // and ends at the next wake-up after that.
            while (mRunning)
            {
                // WaitAny returns the lowest index among signalled handles, so pending events are
                // handled before tracing, exit or sync-handler signals.
                int signal = WaitHandle.WaitAny(handles);
                switch (signal)
                {
                    // case 0 index refers to 'mEventAdded' in 'handles' array
                    case 0:
                        HandleNewEvent();
                        break;
                    case 1:
                        // A signalled tracing event sends flags only when the options read differ
                        // from the stored ones.
                        HandleTraceOptions(true);
                        mTraceWaitHandle.Reset();
                        break;
                    // case 3 index refers to 'mSynchHandlerEvent' in handles array
                    case 3:
                        mSyncHandler.OnSynchHandlerEvent();
                        break;
                    // Index 2 is the exit signal. Nothing is done here, and the while test ends
                    // the loop because Stop has already cleared mRunning.
                    default:
                        break;
                }
            }

            Tracing.TraceVerbose(methodName, "Exiting thread procedure");
        }

        /// <summary>
        /// Handles a new EventRaise from the browser 
        /// </summary>
        private void HandleNewEvent()
        {
            const string methodName = ClassName + ".HandleNewEvent";
            if (mRunning)
            {
                //copy out contents of the event queue to prevent a lock from being held for the duration the COM method takes to return
                Array snapshot;
                lock (mEventQueue)
                {
                    // Copying and clearing under one lock means each queued event is taken at most
                    // once, and AddEvent callers wait only for the copy.
                    snapshot = mEventQueue.ToArray();
                    mEventQueue.Clear();
                }

                Tracing.TraceVerbose(methodName, "Processing {0} events", snapshot.Length);

                foreach (EventRaiseMessage eventObject in snapshot)
                {
                    // Once Stop has been called, the rest of the snapshot is dropped instead of
                    // delivered.
                    if (mRunning)
                    {
                        try
                        {
                            // if its not valid for any event reason, this doesn't do anything.
                            JSONHelper.ProcessEventRaise(eventObject, mMessageHandler as IVirtualEventRaise);
                        }
                        catch (Exception e)
                        {
                            // An exception from one event is logged along with its JSON, and the
                            // loop continues with the next event.
                            Tracing.TraceError( methodName, "{0} exception while processing event JSON {1}: {2}", e.GetType(), eventObject.EventJson, e.Message);
                            Tracing.TraceException(e);
                        }
                    }
                    else
                    {
                        Tracing.TraceVerbose(methodName, "Skipping event processing due to Stop() request");
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Handles any changes to the 7.3+ Featuree flags (tracing only)
        /// </summary>
        private void HandleTraceOptions(bool updateEventFired = true)
        {
            const string methodName = ClassName + ".HandleTraceOptions";
            if (mRunning)
            {
                lock (mHandleTracingLock)
                {
                    // Because of GetValueOrDefault, traceOptions always holds a value, so reading
                    // Value below cannot throw.
                    TraceOptionFlag? traceOptions = TraceOptions.GetCurrentOptions(true, updateEventFired).GetValueOrDefault();
                    if (!updateEventFired || (traceOptions.Value != mTraceOptions))
                    {
                        TraceOptions.LogTraceOptions(methodName, true, mTraceOptions, traceOptions);
                        // The new options are stored before sending, so SendFeatureFlags reports
                        // them and later comparisons use them.
                        mTraceOptions = traceOptions.Value;

                        this.SendFeatureFlags();
                    }
                }
            }
        }

        private void SendFeatureFlags()
        {
            FeatureFlags fe = new FeatureFlags();
            fe.TraceOptions = mTraceOptions;
            fe.MessagingHostId = MessagingHost.Instance.MessagingHostId;

            // This is 7.4.4 and higher and will be null on an older 7.4.x installation
            fe.AdapterFeatureVersion = mMessageHandler.AdapterFeatureVersion;
            fe.AdapterFeatureFlagsJson = mMessageHandler.AdapterFeatureFlagsJson;
            // Spaces are removed from the configured domain list, and a missing list becomes
            // empty; for example, "a.com, b.com" becomes "a.com,b.com".
            fe.FlashAllowedDomains = global::RaltaRix.Configuration.ConfigurationFileSettings.FlashAllowedDomains?.Replace(" ", "") ?? string.Empty;

            mMessageHandler.SendFeatureFlagsMessage(new FeatureFlagsMessage(fe));
        }

        private IVirtualControlExtensionMessageHandler mMessageHandler;
        private readonly SynchronizationHandler mSyncHandler;


        /// <summary>
        /// A non-generic queue of EventRaiseMessage objects, guarded by locking on the queue itself
        /// in AddEvent and HandleNewEvent.
        /// </summary>
        private readonly Queue mEventQueue = new Queue();
        private Thread mSendThread;
        private bool mRunning = true;

        // Signals that a new message has been posted to the schedule queue
        private readonly AutoResetEvent mEventAdded = new AutoResetEvent(false);

        // Signals that the thread has started
        private readonly AutoResetEvent mThreadStarted = new AutoResetEvent(false);

        // Signals that the thread wants to exit
        private readonly AutoResetEvent mThreadExit = new AutoResetEvent(false);

        // Signals that a sync handler event needs to be sent to the main thread
        private readonly AutoResetEvent mSynchHandlerEvent = new AutoResetEvent(false);

        /// <summary>
        /// The current trace options
        /// </summary>
        private TraceOptionFlag mTraceOptions;

        /// <summary>
        /// Wait handle signalled to indicate a new tracing change event
        /// </summary>
        private EventWaitHandle mTraceWaitHandle;

        /// <summary>
        /// Lock to HandleTracingChange
        /// </summary>
        private readonly object mHandleTracingLock = new object();
    }
}
