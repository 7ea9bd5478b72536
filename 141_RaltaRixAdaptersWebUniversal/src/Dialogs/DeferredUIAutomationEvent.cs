/*
 * Collects UI Automation events and replays them to the UniversalWebDialogMonitor once no new
 * event has arrived for an idle timeout. DeferEvent stores each event under a key made of its
 * event type and runtime id, so a later event of the same type for the same element replaces the
 * earlier one. DeferEvent also restarts the idle timer. When the timer reports idle, a new thread
 * takes a snapshot of the pending events, clears the dictionary, replays each event and re-arms
 * the timer. The pending dictionary also serves as the lock for this shared state.
 */
using RaltaRix.Common.Utils;
using RaltaRix.Diagnostics;
using Torrovio.UIAutomation;
using Torrovio.UIAutomation.DialogMonitoring;
using Torrovio.UIAutomation.EventHandlers;
using UIAutomationClient;
using RaltaRix.Adapters.Web.Universal.Service;
using System.Threading;

namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    using Diagnostics = RaltaRix.Diagnostics.Diagnostic;
    internal class DeferredUIAutomationEvent : IDisposable
    {
        /// <summary>
        /// Holds one event's arguments until it is replayed.
        /// </summary>
        private struct EventInfo
        {
            public EventInfo(
                UIAutomationEventType eventType,
                IUIAutomationElement element,
                EventHandlerEventArgs eventArgs)
            {
                EventType = eventType;
                Element = element;
                EventArgs = eventArgs;
            }
            public UIAutomationEventType EventType { get; }
            public IUIAutomationElement Element { get; }
            public EventHandlerEventArgs EventArgs { get; }
        }

        private UniversalWebDialogMonitor Monitor { get; }
        private BrowserType BrowserType { get; }

        private DialogMonitorManager DialogMonitorManager { get; }

        /// <summary>
        /// Keyed by "{eventType}-{runtimeId}"; this dictionary is also the lock object for the
        /// class.
        /// </summary>
        private Dictionary<string, EventInfo> mPendingEvents = new Dictionary<string, EventInfo>();
        private IdleTimer mIdleTimer;
        private int mIdleTimeout;
        /// <summary>
        /// True while DoIdle is replaying events, so an idle signal that arrives meanwhile only
        /// reschedules the timer instead of starting a second replay.
        /// </summary>
        private bool mProcessingEvents = false;

        private const string ClassName = nameof(DeferredUIAutomationEvent);
        private const string IDLE_TIMEOUT_KEY = "UIAutomationIdleTimeout";
        /// <summary>
        /// Idle wait in milliseconds, used when the config key returns -1 or less.
        /// </summary>
        private const int IDLE_TIMEOUT_DEFAULT = 750;

        public DeferredUIAutomationEvent(
            UniversalWebDialogMonitor monitor,
            BrowserType browserType,
            DialogMonitorManager manager)
        {
            Monitor = monitor;
            BrowserType = browserType;
            DialogMonitorManager = manager;
            SetupIdleTimer();
        }

        public void Dispose()
        {
            // The null check makes a second Dispose a no-op, and DoIdle checks the same field to
            // stop replaying after disposal.
            if (mIdleTimer != null)
            {
                try
                {
                    mPendingEvents.Clear();
                    mIdleTimer.Idle -= IdleTimerElapsedEventHandler;
                    mIdleTimer.Dispose();
                    mIdleTimer = null;
                }
                catch { }
            }
        }

        public void DeferEvent(
            UIAutomationEventType eventType,
            IUIAutomationElement element,
            EventHandlerEventArgs eventArgs)
        {
            string method = $"{ClassName}.{"DeferEvent"}";
            // Example: ten FocusChanged events for one element before the idle point all share the
            // key FocusChanged-rid, so only the last of them is replayed.
            var runtimeId = UIAutomationUtilities.RuntimeIdToString(eventArgs.RuntimeId);
            var eventKey = $"{eventType}-{runtimeId}";

            lock (mPendingEvents)
            {
                // Store/replace the event
                mPendingEvents[eventKey] = new EventInfo(eventType, element, eventArgs);

                Diagnostics.TraceVerbose(TraceCategory.WEB, $"{method}: Defer {eventKey} event");

                // reset the idle time
                UpdateIdleTimer();
            }
        }

        private void SetupIdleTimer()
        {
            // Starts with an empty queue. The timeout is read only here, so later config changes
            // have no effect on this instance.
            mPendingEvents.Clear();
            mIdleTimeout = GetIdleTimeout();

            mIdleTimer = new IdleTimer();
            // This TimeSpan constructor takes days, hours, minutes, seconds and milliseconds, so
            // the default of 750 gives 0.75 seconds.
            mIdleTimer.IdleTimeout = new TimeSpan(0, 0, 0, 0, mIdleTimeout);
            mIdleTimer.Idle += IdleTimerElapsedEventHandler;
        }

        private int GetIdleTimeout()
        {
            string method = $"{ClassName}.{"GetIdleTimeout"}";

            // ConfigValue.Highest chooses which configured value the manager returns; any result
            // above -1, including 0, is used.
            var retVal = DialogMonitorManager.GetAdvancedConfigValue(IDLE_TIMEOUT_KEY, ConfigValue.Highest);

            if (retVal > -1)
            {
                Diagnostics.TraceInfo(TraceCategory.WEB, $"{method}: Setting timeout using AdvancedConfig option {IDLE_TIMEOUT_KEY} = {retVal} milliseconds");
            }
            else
            {
                Diagnostics.TraceInfo(TraceCategory.WEB, $"{method}: Setting timeout to default value {IDLE_TIMEOUT_DEFAULT} milliseconds");
                retVal = IDLE_TIMEOUT_DEFAULT;
            }

            return retVal;
        }

        private void UpdateIdleTimer()
        {
            if (mIdleTimer != null)
            {
                // A running timer is refreshed through UpdateTimerState and a stopped one is
                // enabled, so every deferred event restarts the wait.
                if (mIdleTimer.Enabled)
                {
                    mIdleTimer.UpdateTimerState();
                }
                else
                {
                    mIdleTimer.Enabled = true;
                }
            }
            else
            {
                Diagnostics.TraceError(TraceCategory.WEB, $"{ClassName}.{"UpdateIdleTimer"}: mIdleTimer is null, cannot update.");
            }
        }

        private void IdleTimerElapsedEventHandler(object sender, EventArgs e)
        {
            string method = $"{ClassName}.{"IdleTimerElapsedEventHandler"}";
            int eventCount = 0;

            lock (mPendingEvents)
            {
                eventCount = mPendingEvents.Count;
            }
            Diagnostics.TraceVerbose(TraceCategory.WEB, $"{method}: Begin reprocessing {eventCount} events");

            // The replay runs on its own thread so the timer's idle callback is not held up by the
            // monitor's processing.
            var t = new Thread(new ThreadStart(DoIdle));
            t.Start();
        }

        private void DoIdle()
        {
            string method = $"{ClassName}.{"DoIdle"}";
            
            if (mIdleTimer == null) {
                Diagnostics.TraceVerbose(TraceCategory.WEB, $"{method}:  Idle Timer is null");
                return;
            }
            
            lock (mPendingEvents)
            {
                if (mProcessingEvents)
                {
                    // We are likely in a situation where the thread is finishing up but the idle timer fired.
                    // Simply reschedule the timer.
                    UpdateIdleTimer();
                    return;
                }
                mProcessingEvents = true;
            }

            try
            {
                mProcessingEvents = true;

                //Retrieve the events and nuke the entries from the dictionary
                List<KeyValuePair<string, EventInfo>> eventsToProcess = null;

                lock (mPendingEvents)
                {
                    // Taking a snapshot and clearing it under the lock means events deferred
                    // during the replay land in a fresh queue for the next idle round.
                    eventsToProcess = mPendingEvents.ToList();
                    mPendingEvents.Clear();
                }

                // An empty snapshot returns without re-arming the timer. The finally block still
                // clears mProcessingEvents, and the next DeferEvent starts the timer again.
                if (eventsToProcess?.Count == 0)
                {
                    return;
                }

                //Iterate over the events calling back into the monitor
                foreach (var pendingEvent in eventsToProcess)
                {
                    // A Dispose during the replay stops the remaining events at this point.
                    if (mIdleTimer == null) {
                        Diagnostics.TraceVerbose(TraceCategory.WEB, $"{method}:  Idle Timer is null");
                        return;
                    }
                                        
                    try
                    {
                        Diagnostics.TraceVerbose(TraceCategory.WEB, $"{method}: Reprocess {pendingEvent.Key} event");
                        var eventInfo = pendingEvent.Value;
                        Monitor.ProcessUIAutomationEvent(
                            eventInfo.EventType,
                            eventInfo.Element,
                            eventInfo.EventArgs);
                    }
                    catch (Exception ex)
                    {
                        // A failing event is reported and the remaining events are still replayed.
                        DialogMonitorManager.HandleException(method, ex);
                    }
                }
            }
            finally
            {
                mProcessingEvents = false;
            }

            // Re-arms the timer so that events deferred during this replay get their own idle
            // round.
            UpdateIdleTimer();
        }
    }
}
