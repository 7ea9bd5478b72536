/*
 * Fans execution out to any number of named output events, then fires ProcessesCompleted once they
 * have all signalled. Each output name maps to an EventTrigger in mTriggerFromOutputName.
 * AddOutput and RemoveOutput keep that map and the dynamic events in step, and
 * GetInitialServicingEvent hands the host the trigger to subscribe to. DoCustomWork starts Execute
 * on a background thread and blocks until every trigger has registered its arguments. Because
 * WaitForFinish is always true, it then waits, without blocking the UI, until Execute has raised
 * ProcessesCompleted.
 */
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;

using RaltaRix;
using RaltaRix.Collections;
using RaltaRix.Automation;
using RaltaRix.Automation.Security;
using RaltaRix.Automation.Debugging;
using RaltaRix.Reflection;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using RaltaRix.Security;
using RaltaRix.Design;
using RaltaRix.Utils;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Controls.Threading
{
    /// <summary>
    /// Parallel Process Control used to execute child processes and optionally wait for them to finish.
    /// </summary>
    [Serializable]
    [ObjectExplorer(false)]
    [RemoveWithBlock(true)]
    [ToolboxItem(true)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [ConnectionBlock("RaltaRix.Controls.Design.ConnectionBlocks.ParallelProcessBlock", "RaltaRix.Controls.Design")]
    [RestrictStepInto(true)]
    [Scope(ConnectableScope.Global, true, false)]
    [Torrovio.RaltaRix.MemberRemovedBehavior(false)]
    public class ParallelProcess : ConnectableWorker, IDynamicEventHandler
    {
        /// <summary>
        /// Name of the completion event.
        /// </summary>
        public static string COMPLETED_EVENT_NAME = "ProcessesCompleted";

        private int mTimeout;
        /// <summary>
        /// Counter behind the output names; AddOutput increments it before use, so the first output
        /// is OutputEvent1.
        /// </summary>
        private int mLastEventSuffix;
        /// <summary>
        /// Maps each output event name to its EventTrigger; Execute reads it on a background
        /// thread, while AddOutput, RemoveOutput and GetInitialServicingEvent change it.
        /// </summary>
        private Hashtable mTriggerFromOutputName = new Hashtable();
        public event RaltaRix.Automation.ExecutionEventHandler ProcessesCompleted;

        /// <summary>
        /// Property indicating if the incoming link will wait for all output threads to finish before returning.
        /// </summary>
        [Browsable(false)]
        [Category("Behavior")]
        [Description("Indicates if the incoming link will wait for all output threads to finish before returning.")]
        public bool WaitForFinish
        {
            // Always true and the setter ignores its value, so DoCustomWork always creates the
            // finish event and waits for it.
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Property to indicate the amount of time (in milliseconds) to wait for all ParallelProcesses before proceeding.  Use 0 to indicate indefinite time.
        /// </summary>
        [Browsable(true)]
        [Category("Behavior")]
        [Description("Number of milliseconds to wait before forcing the output event to fire.  Timeout of 0 will wait indefinitely.")]
        public int Timeout
        {
            // In milliseconds; Execute waits indefinitely when the value is 0 or negative.
            get { return mTimeout; }
            set { mTimeout = value; }
        }

        /// <summary>
        /// Used internally to create unique names for outputs.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.DomainInternal)]
        public int LastEventSuffix
        {
            get { return mLastEventSuffix; }
            set { mLastEventSuffix = value; }
        }

        /// <summary>
        /// Initializes the control and adds the first output when it is newly created.
        /// </summary>
        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            base.Initialize(serviceProvider, initialCreate);

            // Only a newly created instance gets a first output; an existing instance keeps its
            // own outputs.
            if (initialCreate)
            {
                AddOutput();
            }
        }

        /// <summary>
        /// When overridden, applies custom functionality.
        /// </summary>
        protected override void DoCustomWork(object instance, System.Collections.Hashtable inputValueHash, System.Collections.Hashtable outputValueHash, ExecutionEventArgs e)
        {
            // Execute signals this once every trigger has registered its arguments; DoCustomWork
            // does not return before then.
            AutoResetEvent allArgsRegisteredEvent = new AutoResetEvent(false);
            AutoResetEvent waitForFinishEvent = null;

            if (WaitForFinish)
            {
                waitForFinishEvent = new AutoResetEvent(false);
            }

            ExecutionDelegate ed = new ExecutionDelegate(Execute);
            // The object array supplies Execute's parameters in order: the arguments, the
            // registration event, then the finish event.
            RaltaRix.Utils.AsyncHelper.FireAndForget(ed, new object[] { e, allArgsRegisteredEvent, waitForFinishEvent });

            // A plain WaitOne here; the longer wait for completion below uses WaitWithoutUIBlock.
            allArgsRegisteredEvent.WaitOne();
            if (waitForFinishEvent != null)
            {
                ThreadHelper.WaitWithoutUIBlock(waitForFinishEvent);
            }
        }

        /// <summary>
        /// CreateDataFittings.
        /// </summary>
        protected override void CreateDataFittings()
        {
        }

        private delegate void ExecutionDelegate(RaltaRix.Automation.ExecutionEventArgs args, AutoResetEvent waitHandle, AutoResetEvent waitForFinish);
        private delegate void FireTriggerDelegate(RaltaRix.Automation.ExecutionEventArgs args, AutoResetEvent waitHandle);

        /// <summary>
        /// Runs on a worker thread: fires each trigger on its own worker, waits for all of them to
        /// register, releases the caller, waits on every trigger's WaitHandle (honouring Timeout),
        /// then raises ProcessesCompleted and signals the finish event.
        /// </summary>
        private void Execute(RaltaRix.Automation.ExecutionEventArgs args, AutoResetEvent allArgsRegisteredEvent, AutoResetEvent waitForFinishEvent)
        {
            ArrayList arrWaitHandles = new ArrayList();
            List<AutoResetEvent> lstAllArgsRegisteredEvents = new List<AutoResetEvent>();

            foreach (EventTrigger trigger in mTriggerFromOutputName.Values)
            {
                // Each trigger's handle is reset before firing, so a signal left from an earlier
                // run is not taken as completion.
                trigger.WaitHandle.Reset();
                arrWaitHandles.Add(trigger.WaitHandle);
                AutoResetEvent eventHandle = new AutoResetEvent(false);
                lstAllArgsRegisteredEvents.Add(eventHandle);
                FireTriggerDelegate ftd = new FireTriggerDelegate(trigger.Fire);
                // Each trigger receives its own event handle to signal once its arguments are
                // registered; these are collected for the wait below.
                AsyncHelper.FireAndForget(ftd, new object[] { args, eventHandle });
            }

            WaitHandle[] arrEventHandlesArray = lstAllArgsRegisteredEvents.ToArray();
            // WaitAll throws on an empty array, so the wait is skipped when there are no outputs.
            if (arrEventHandlesArray.Length > 0)
                WaitHandle.WaitAll(arrEventHandlesArray);
            allArgsRegisteredEvent.Set();

            WaitHandle[] handles = (WaitHandle[])arrWaitHandles.ToArray(typeof(WaitHandle));
            // With a Timeout of 5000 the wait lasts at most five seconds; its result is ignored,
            // so ProcessesCompleted fires whether or not every output finished.
            if (mTimeout > 0 && handles.Length > 0)
                WaitHandle.WaitAll(handles, mTimeout, false);
            else if (handles.Length > 0)
                WaitHandle.WaitAll(handles);

            // The completion event gets fresh arguments built from the incoming ones.
            ExecutionEventArgs procArgs = new ExecutionEventArgs(args.KeyContainer, args.LocalStack, args);
            if (mExecutionTracker != null)
            {
                // The arguments stay registered with the tracker only while handlers run; the
                // finally block unregisters them even if a handler throws.
                mExecutionTracker.RegisterArgs(procArgs);
            }
            try
            {
                if (ProcessesCompleted != null)
                {
                    ProcessesCompleted(this, procArgs);
                }
            }
            finally
            {
                if (mExecutionTracker != null)
                {
                    mExecutionTracker.UnregisterArgs(procArgs);
                }
            }

            // Releases the wait in DoCustomWork.
            if (waitForFinishEvent != null)
                waitForFinishEvent.Set();
        }

        /// <summary>
        /// AddOutput.
        /// </summary>
        public void AddOutput()
        {
            EventTrigger newTrigger = new EventTrigger(this);

            // The prefix increment means a counter of 2 yields OutputEvent3 and leaves the counter
            // at 3.
            string outputName = "OutputEvent" + (++LastEventSuffix);
            // Hashtable.Add throws if the name is already present.
            mTriggerFromOutputName.Add(outputName, newTrigger);
            DynamicMembers.AddEvent(outputName, typeof(RaltaRix.Automation.ExecutionEventHandler));

            SendComponentChange();
        }

        /// <summary>
        /// Send the Component changed event off.
        /// </summary>
        private void SendComponentChange()
        {
            // With no site there is no designer to notify.
            if (this.Site == null)
                return;
            IComponentChangeService change = this.Site.GetService(
                typeof(IComponentChangeService)) as IComponentChangeService;
            // A sited component without the change service is treated as an error.
            if (change == null)
                throw new ServiceNotAvailableException(typeof(IComponentChangeService));

            change.OnComponentChanged(this, null, null, null);
        }

		/// <summary>
		/// RemoveOutput.
		/// </summary>
        public void RemoveOutput(string outputName)
        {
            // Hashtable.Remove ignores a name that is not in the map.
            DynamicMembers.RemoveEvent(outputName);
            mTriggerFromOutputName.Remove(outputName);

            SendComponentChange();
        }

        /// <summary>
        /// IDynamicEventHandler implementation.
        /// </summary>
        public void GetInitialServicingEvent(string name, out object instance, out System.Reflection.EventInfo eventInfo, string source)
        {
            // Creates a trigger on demand when the host asks for a name not yet in the map; the
            // host then subscribes to that trigger's Fired event.
            EventTrigger trigger = mTriggerFromOutputName[name] as EventTrigger;
            if (trigger == null)
            {
                trigger = new EventTrigger(this);
                mTriggerFromOutputName.Add(name, trigger);
            }

            instance = trigger;
            eventInfo = typeof(EventTrigger).GetEvent("Fired");
        }
    }
}
