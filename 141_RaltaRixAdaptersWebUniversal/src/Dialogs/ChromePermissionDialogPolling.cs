/*
 * Periodically polls the active containers of a UI Automation dialog monitor for direct children
 * whose ARIA role is alertdialog, and passes each one to a supplied callback as a Synthesized
 * event. StartMonitoring builds a one-shot timer on first use and enables it. Each Elapsed run
 * scans every container and then re-enables the timer, so runs never overlap and the next interval
 * starts only after a scan ends. StopAll disposes the timer and clears the field under the same
 * lock, which stops the re-arm step from restarting it. Failures in the search or in the callback
 * for one element go to the manager's HandleException and do not end the loop.
 */
using RaltaRix.Diagnostics;
using Torrovio.UIAutomation;
using Torrovio.UIAutomation.DialogMonitoring;
using Torrovio.UIAutomation.EventHandlers;
using UIAutomationClient;
using Diagnostic = RaltaRix.Diagnostics.Diagnostic;
namespace RaltaRix.Adapters.Web.Universal.Dialogs
{
    internal class ChromePermissionDialogPolling
    {
        private const string ClassName = "ChromePermissionDialogPolling";

        /// <summary>
        /// Advanced config key that overrides the polling interval in milliseconds; a result of -1
        /// or less falls back to the 2000 ms default.
        /// </summary>
        private const string PERMISSION_POLLING_MS_KEY = "UIAutomationPermissionPollingMs";
        private const int CONTAINER_POLL_INTERVAL_MS_DEFAULT = 2000;

        /// <summary>
        /// Guards creation, enabling and disposal of the timer. Elapsed runs on a thread-pool
        /// thread while StartMonitoring and StopAll may run on other threads.
        /// </summary>
        private readonly object mTimerLock = new object();
        private UIAutomationDialogMonitor DialogMonitor { get; }

        private HandleUIAutomationEventDelegate HandleUIAutomationEvent { get; }

        private System.Timers.Timer mPermissionDialogPollingTimer;

        private DialogMonitorManager DialogMonitorManager { get; }

        public ChromePermissionDialogPolling(UIAutomationDialogMonitor dialogMonitor, HandleUIAutomationEventDelegate handleUIAutomationEvent, DialogMonitorManager manager)
        {
            DialogMonitor = dialogMonitor;
            HandleUIAutomationEvent = handleUIAutomationEvent;
            DialogMonitorManager = manager;
        }

        public void StopAll()
        {
            lock (mTimerLock)
            {
                mPermissionDialogPollingTimer?.Dispose();
                mPermissionDialogPollingTimer = null;
            }
        }

        /// <summary>
        /// Can be called repeatedly. The timer is built only once, with its interval read from
        /// config at that moment, and later calls only re-enable it if it is stopped.
        /// </summary>
        public void StartMonitoring()
        {
            lock (mTimerLock)
            {
                if (mPermissionDialogPollingTimer == null)
                {
                    mPermissionDialogPollingTimer = new System.Timers.Timer();
                    mPermissionDialogPollingTimer.Interval = GetPollingInterval();
                    mPermissionDialogPollingTimer.Elapsed += PermissionDialogPollingTimer_Elapsed;
                    // With AutoReset false the timer fires once per enable; the Elapsed handler
                    // re-enables it after each scan.
                    mPermissionDialogPollingTimer.AutoReset = false;
                }

                if (!mPermissionDialogPollingTimer.Enabled)
                {
                    mPermissionDialogPollingTimer.Enabled = true;
                }
            }
        }

        private int GetPollingInterval()
        {
            string method = $"{ClassName}.{"GetPollingInterval"}";

            // ConfigValue.Lowest chooses which configured value the manager returns; any result
            // above -1 is used as the interval.
            var retVal = DialogMonitorManager.GetAdvancedConfigValue(PERMISSION_POLLING_MS_KEY, ConfigValue.Lowest);

            if (retVal > -1)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, $"{method}: Setting polling interval using AdvancedConfig option {PERMISSION_POLLING_MS_KEY} = {retVal} milliseconds");
            }
            else
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, $"{method}: Setting polling interval to default value {CONTAINER_POLL_INTERVAL_MS_DEFAULT} milliseconds");
                retVal = CONTAINER_POLL_INTERVAL_MS_DEFAULT;
            }

            return retVal;
        }

        private void PermissionDialogPollingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Every currently active container is scanned on each run, so a dialog that is still
            // open is reported again on the next run.
            var containers = DialogMonitor.GetActiveContainers();

            foreach (var container in containers)
            {
                if (GetPotentialDialogElements(container, out var items))
                {
                    CheckFoundElements(items);
                }
            }

            lock (mTimerLock)
            {
                // The null check keeps a run that finishes after StopAll from re-enabling a timer
                // that has already been disposed.
                if (mPermissionDialogPollingTimer != null && !mPermissionDialogPollingTimer.Enabled)
                {
                    mPermissionDialogPollingTimer.Enabled = true;
                }
            }
        }

        private bool GetPotentialDialogElements(IUIAutomationElement container, out IUIAutomationElementArray items)
        {
            string method = $"{ClassName}.{"GetPotentialDialogElements"}";
            items = null;
            var alertDialogCondition = UIAutomationUtilities.UIAutomation.CreatePropertyCondition(UIA_PropertyIds.UIA_AriaRolePropertyId, "alertdialog");

            try
            {
                // TreeScope_Children searches only the container's direct children, so an
                // alertdialog nested deeper is not found.
                items = container.FindAll(TreeScope.TreeScope_Children, alertDialogCondition);
            }
            catch (Exception ex)
            {
                // A failed search is reported and treated as having no items, so the caller moves
                // on to the next container.
                DialogMonitorManager.HandleException(method, ex);
                return false;
            }

            return items != null;

        }

        private void CheckFoundElements(IUIAutomationElementArray items)
        {
            string method = $"{ClassName}.{"CheckFoundElements"}";
            for (int i = 0; i < items.Length; i++)
            {
                try
                {
                    var element = items.GetElement(i);
                    // The element's runtime id goes into the event args so the receiver can key
                    // the event. Each element has its own try, so one failure does not skip the
                    // rest.
                    HandleUIAutomationEvent(UIAutomationEventType.Synthesized, element, new EventHandlerEventArgs("Synthesized", element.GetRuntimeId()));
                }
                catch (Exception ex)
                {
                    DialogMonitorManager.HandleException(method, ex);
                }
            }
        }

        /// <summary>
        /// Callback signature that receives each synthesized alertdialog event.
        /// </summary>
        public delegate void HandleUIAutomationEventDelegate(UIAutomationEventType eventType, IUIAutomationElement element, EventHandlerEventArgs eventArgs);
    }
}
