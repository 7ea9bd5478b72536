/*
 * Implements a connectable step that blocks a run until a bound instance raises an event, the wait
 * is cancelled, or a timeout passes. It then either runs the downstream processing or raises
 * TimedOut. WaitForEvent holds the event state, timeout and cancel handle. WaitForEventHelper does
 * the shared work: at Initialize it adds the DoWork, Setup and Timeout fittings and subscribes to
 * ProcessEventStarted. On each DoWork it attaches to the instance, fires OnStartingSetup in the
 * background and waits on the event-received and cancel handles. Initialize must run before
 * DoWork, or the helper and tracker are still null.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using RaltaRix.Automation.Debugging;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation
{
    /// <summary>
    /// WaitForEvent represents the automation object with which runtime users will
    /// wait for Torrovio raising events prior to any downstream actions that need to occur.
    /// </summary>
    [ConnectionBlock( "RaltaRix.Automation.Design.ConnectionBlocks.WaitForEventBlock", "RaltaRix.Automation.Design" )]
    [RestrictStepInto( true )]
    [Scope( ConnectableScope.Local, true )]
    public class WaitForEvent : ConnectableEvent, IWaitForEvent, ICancelableWait
    {
        public event ExecutionEventHandler StartingSetup;
        public event ExecutionEventHandler TimedOut;
        public event EventHandler ProcessEventStarted;

        /// <summary>
        /// Milliseconds. The same constant is the DefaultValue of Timeout, and the helper treats a
        /// Timeout equal to it as an unused fitting.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 15000 ; // 15 seconds
        private int mTimeout = DEFAULT_TIMEOUT;
        /// <summary>
        /// Set by CancelWait and reset by the helper before each wait, so a cancel from an earlier
        /// run is not carried into the next one.
        /// </summary>
        readonly AutoResetEvent mCancelWaitHandle = new AutoResetEvent(false);

        /// <summary>
        /// Created in Initialize except in build mode; DoWork calls it without a null check.
        /// </summary>
        WaitForEventHelper mWaitForEventHelper;

        /// <summary>
        /// Sender and args recorded by ProcessEvent when the watched event fires, and replayed to
        /// base.ProcessEvent once the wait succeeds.
        /// </summary>
        object mSender;
    	System.EventArgs mArgs;
    	/// <summary>
    	/// Args of the DoWork call in progress; CreateExecutionArgs passes them as the parent of
    	/// the args it builds.
    	/// </summary>
    	ExecutionEventArgs mExecutionArgs;
        /// <summary>
        /// Fetched only outside design mode, and DoWork throws if it is still null when an event
        /// arrives.
        /// </summary>
        IExecutionTracker mExecutionTracker;

        public override string InstanceName
        {
            get
            {
                return "WaitForEvent";
            }
        }

        public override string DisplayName
        {
            // Fallbacks in order: no site gives an empty string, and a hosting service gives the
            // bare member name. A sited base instance with member info gives "Parent.Member".
            // Anything else returns the stored mDisplayName.
            get
            {
                if( this.Site == null )
                    return string.Empty;

                object service;
                if( IsHostingService( out service ) )
                    return this.MemberInfo.Name;

                IComponent parent = GetBaseInstance( this );
                if( parent == null ||
                    parent.Site == null ||
                    MemberInfo == null )
                        return mDisplayName;
                else
                    return parent.Site.Name + "." + this.MemberInfo.Name;
            }
            set
            {
                // The stored name is read back only when the getter finds no sited base instance
                // or no member info.
                mDisplayName = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.ClientView)]
        [System.ComponentModel.DefaultValue(DEFAULT_TIMEOUT)]
        public int Timeout
        {
            get
            {
                return mTimeout;
            }
            set
            {
                // Milliseconds passed straight to the helper's wait.
                mTimeout = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.ClientView)]
        public int DefaultTimeout
        {
            get
            {
                return DEFAULT_TIMEOUT;
            }
        }

        [System.ComponentModel.Browsable(false)]
        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.ClientView)]
        public AutoResetEvent CancelWaitHandle
        {
            get
            {
                return mCancelWaitHandle;
            }
        }

        protected override ExecutionEventArgs CreateExecutionArgs(KeyContainer keyContainer, EventArgs eventArgs, out LocalStack stack)
        {
            // Each event run gets a fresh LocalStack, and its args are parented to the args of the
            // DoWork call that is waiting.
            stack = new LocalStack(this.Automator);
            return new ExecutionEventArgs(keyContainer, stack, mExecutionArgs, eventArgs, false, true);
        }

        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            // A placeholder is resolved before base.Initialize runs.
            if (IsPlaceholder)
                ConnectableHost.CheckAndResolvePlaceholder(this);

            base.Initialize(serviceProvider, initialCreate);

            ComponentSite site = this.Site as ComponentSite;
            // In build mode no helper is created and no fittings are added, so DoWork must not be
            // reached for such a component.
            if (site != null && site.BuildMode)
                return;

            mWaitForEventHelper = new WaitForEventHelper(this);
            mWaitForEventHelper.Initialize(serviceProvider, initialCreate);

            if (!this.Site.DesignMode)
            {
                mExecutionTracker = serviceProvider.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
            }
        }

        protected override void ProcessEvent(object sender, EventArgs args)
        {
            // Runs when the watched event fires, possibly on another thread. It only records the
            // event and raises ProcessEventStarted, which sets the helper's received handle and
            // ends the wait at index 0.
            mSender = sender;
            mArgs = args;

            if (ProcessEventStarted != null)
                ProcessEventStarted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handler for tracking fired events.  Does intermediate processing and then calls ProcessEvent.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DoWork(object sender, ExecutionEventArgs e)
        {
            // Stored first so CreateExecutionArgs can parent new args to this call.
            this.mExecutionArgs = e;
            ConnectableHost.ConnectRuntimeLinks(this);
            // data values may be provided by service attributes
            Hashtable propertyValues = ConnectableHost.PullData(this, e);
            // Each pulled key is applied through reflection, so it must match a public property of
            // WaitForEvent. A Timeout pulled here takes effect before the wait starts.
            foreach (string propertyName in propertyValues.Keys)
            {
                PropertyInfo propInfo = typeof(WaitForEvent).GetProperty(propertyName);
                propInfo.SetValue(this, propertyValues[propertyName], null);
            }

            // Returns true only when the event arrived in time. A cancel or a timeout returns
            // false and raises TimedOut instead.
            if (mWaitForEventHelper.DoWork(sender, e))
            {
                // Uses a VirtualStack over the caller's local stack, and the event args recorded
                // by ProcessEvent.
                ExecutionEventArgs args =
                    new ExecutionEventArgs(e.KeyContainer, new VirtualStack(e.LocalStack), e, mArgs);

                if (mExecutionTracker == null)
                {
                    throw new ApplicationException("mExecutionTracker is null.  Initialize() may not have been called.");
                }

                // Registered for the length of the downstream run, and unregistered in finally
                // even if processing throws.
                mExecutionTracker.RegisterArgs(args);

                try
                {
                    base.ProcessEvent(mSender, mArgs, args);
                }
                finally
                {
                    mExecutionTracker.UnregisterArgs(args);
                }
            }
            else
            {
                this.OnTimedOut(sender, e);
            }
        }

        /// <summary>
        /// Fired as we set things up - used to initialize timeout check.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnStartingSetup(object sender, ExecutionEventArgs e)
        {
            // Nothing is registered or raised when no handler is attached. Otherwise the args
            // carry a clone of e's key container and e as their parent.
            if (StartingSetup != null)
            {
                ExecutionEventArgs args = new ExecutionEventArgs(e.KeyContainer.Clone(), e.LocalStack, e);
                if (mExecutionTracker != null)
                {
                    mExecutionTracker.RegisterArgs(args);
                }

                try
                {
                    StartingSetup(sender, args);
                }
                finally
                {
                    if (mExecutionTracker != null)
                    {
                        try
                        {
                            mExecutionTracker.UnregisterArgs(args);
                        }
                        catch (NullReferenceException ex)
                        {
                            Diagnostic.TraceWarning("Error on UnregisterArgs.  This should only occur at shutdown.");
                            Diagnostic.PublishException(ex, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when tiemout occurs - we don't throw an exception since the user *expected* a maximum possible delay.
        /// </summary>
        public void OnTimedOut(object sender, ExecutionEventArgs e)
        {
            if (TimedOut != null)
                TimedOut(sender, e);
        }

        /// <summary>
        /// Abandon the timeout.
        /// </summary>

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Public)]
        public void CancelWait()
        {
            // Releases the helper's wait at index 1. DoWork then returns false and TimedOut is
            // raised, just as after a timeout.
            mCancelWaitHandle.Set();
        }
    }

    /// <summary>
    /// Used by WaitForEvent and WaitForNonStandardEvent.
    /// </summary>

    public class WaitForEventHelper
    {
        /// <summary>
        /// Index 0 of the wait. Set when ProcessEventStarted is raised, and reset at the start of
        /// each DoWork.
        /// </summary>
        readonly ManualResetEvent mEventReceivedEvent = new ManualResetEvent(false);
        readonly ManualResetEvent mEventProcessedEvent = new ManualResetEvent(false);

        IWaitForEvent mWaitForEvent;
        ConnectableHost mConnectableHost;
        /// <summary>
        /// Cached at Initialize from the base instance's ProvidesKeyAttribute. It decides how
        /// DoWork finds the instance to attach to.
        /// </summary>
        bool mClonesFireEvents;
        private IExecutionTracker mExecutionTracker;
        private IInterruptService mInterruptService;

        /// <summary>
        /// The ctor.
        /// </summary>
        public WaitForEventHelper(IWaitForEvent waitForEvent)
        {
            mWaitForEvent = waitForEvent;
            // The cast requires every IWaitForEvent passed here to also be a ConnectableHost, or
            // the constructor throws InvalidCastException.
            mConnectableHost = (ConnectableHost)waitForEvent;
        }

        /// <summary>
        /// Called when the component is initialized.
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="initialCreate"></param>
        public void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            if (serviceProvider == null) throw new ArgumentNullException("serviceProvider");

            // Both services are fetched only in runtime mode. DoWork uses the tracker without a
            // null check, while the interrupt service is checked before each use.
            if (ComponentSite.InRuntimeMode(mWaitForEvent))
            {
                mExecutionTracker = serviceProvider.GetService<IExecutionTracker>(true);
                mInterruptService = serviceProvider.GetService<IInterruptService>(false);
            }

            // detach us if need be first - this supports instance-derived events.
            mWaitForEvent.DetachFromInstanceEvent(mWaitForEvent.GetInstance(null));

            // Renames the existing first header fitting before the two inserts below move it to
            // index 2.
            mConnectableHost.HeaderFittings[0].DisplayName = "Fired";

            // make starting setup fitting - allows control to time out more efficiently
            EventInfo startingSetupEvent = this.mWaitForEvent.GetType().GetEvent("StartingSetup", BindingFlags.Public | BindingFlags.Instance);
			// Inserted at index 0 and then pushed to index 1 by the DoWork fitting. The final
			// header order is DoWork, Setup, Fired, with Timeout added at the end.
			ExecutionFitting startingSetupFitting = new ExecutionFitting("Setup", ComponentIdentity.Empty, null, 
																			this.mConnectableHost.UniqueId, startingSetupEvent, serviceProvider);
            this.mConnectableHost.HeaderFittings.Insert(0, startingSetupFitting);

			// DoWork is found by its name through reflection, so both wait classes must keep a
			// public instance method with that name.
			MethodInfo executeApplicationMethodInfo = this.mWaitForEvent.GetType().GetMethod("DoWork", BindingFlags.Public | BindingFlags.Instance);
			string methodDisplayName = this.mConnectableHost.InstanceName + "." + this.mConnectableHost.MemberInfo.Name;
			ExecutionFitting methodFitting = new ExecutionFitting(methodDisplayName, this.mConnectableHost.UniqueId, 
				executeApplicationMethodInfo, ComponentIdentity.Empty, null, serviceProvider);
			this.mConnectableHost.HeaderFittings.Insert(0, methodFitting);

            EventInfo timedOutEvent = this.mWaitForEvent.GetType().GetEvent("TimedOut");
            PropertyInfo timeoutProperty = this.mWaitForEvent.GetType().GetProperty("Timeout");
            // The timeout fitting counts as used only when Timeout differs from the default. For
            // example, 30000 against 15000 marks it used.
            bool isUsed = (this.mWaitForEvent.Timeout != this.mWaitForEvent.DefaultTimeout) ? true : false;
            EditableFitting timeoutFitting = new EditableFitting(this.mConnectableHost.UniqueId,
                timeoutProperty, this.mConnectableHost.UniqueId, timedOutEvent,
                FittingEditStyle.WhenNotLinked, "Timeout", "Timeout", isUsed, serviceProvider);
            timeoutFitting.PropertyOnHost = true;
            this.mConnectableHost.HeaderFittings.Add(timeoutFitting);

            // Evaluated once here and reused by every later DoWork.
            mClonesFireEvents = ClonesFireEvents();

            // events will be fired asynchrnously so we need to know when the eventing code is finished
            mWaitForEvent.ProcessEventStarted += new EventHandler(mWaitForEvent_ProcessEventStarted);
        }

        /// <summary>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public bool DoWork(object sender, ExecutionEventArgs e)
        {
            // Cleared before attaching, so a signal left from an earlier run cannot end this wait.
            mEventReceivedEvent.Reset();

            object boundInstance;
            // When clones fire events, the working instance for this run's args is used. Otherwise
            // the bound instance is used, unwrapped from a TypeProxy if needed.
            if (mClonesFireEvents)
                boundInstance = ConnectableHost.GetWorkingInstance((ConnectableHost)mWaitForEvent, e);
            else
            {
                boundInstance = mWaitForEvent.GetInstance(e);
                if (boundInstance is TypeProxy)
                    boundInstance = ((TypeProxy)boundInstance).GetInstance();
            }

            // attach ourselves
            mWaitForEvent.AttachToInstanceEvent(boundInstance);

            mEventProcessedEvent.Reset();
            // set exec event
            ExecutionEventHandler del = new ExecutionEventHandler(mWaitForEvent.OnStartingSetup);
            // OnStartingSetup is not awaited, so the wait below starts while setup handlers may
            // still be running.
            AsyncHelper.FireAndForget(del, this, e);

            // quickly <g> notify that the cancel wait handle has not been cancelled yet.
            mWaitForEvent.CancelWaitHandle.Reset();

            // EnterWait and the interrupt registration are undone in finally, however the wait
            // ends.
            mExecutionTracker.EnterWait(mWaitForEvent);

            int currentThreadId = Thread.CurrentThread.ManagedThreadId;
            if (mInterruptService != null)
            {
                mInterruptService.EnterBlockingWait(currentThreadId);
            }
            int result;
            // The returned index is 0 when the event was received and 1 when cancelled; any other
            // value is treated as a timeout. Timeout is in milliseconds.
            try
            {
                // When a UI Test user runs the generated code, it is run on the UI thread by design (not as a Task) 
                // , so we'll use a special wait that doesn't block the UI Thread; otherwise,
                // the event will never fire and the user will get a timeout where just looking at the app shows
                // that the event has actually been fired (and would have been handled without this change).
                result =
                    ThreadHelper.WaitAnyWithoutUIBlock(mWaitForEvent.Timeout, false, mEventReceivedEvent, mWaitForEvent.CancelWaitHandle);

                // A fixed 300 ms pause follows every wait, whether it ended by event, cancel or
                // timeout, before the tracker and interrupt service are released.
                Thread.Sleep(300);
                // if we don't hang, the user may persist & run code with no-time out and an associated runtime exception
            }
            finally
            {
                if (mInterruptService != null)
                {
                    mInterruptService.ExitBlockingWait(currentThreadId);
                }

                mExecutionTracker.ExitWait();
            }

            // On event or cancel the handler is detached from GetInstance(e). On timeout it is
            // detached from the instance attached earlier, which can differ when clones fire
            // events.
            if (result == 0 || // event was raised
                result == 1)// user manually canceled wait
            {
                mWaitForEvent.DetachFromInstanceEvent(mWaitForEvent.GetInstance(e));
                return result == 0;
            }
            else //result == 2 // timed out
            {
                mWaitForEvent.DetachFromInstanceEvent(boundInstance);
                return false;
            }
        }

        private void mWaitForEvent_ProcessEventStarted(object sender, EventArgs e)
        {
            // Runs on whatever thread raised the watched event, and releases the wait at index 0.
            mEventReceivedEvent.Set();
        }

        private bool ClonesFireEvents()
        {
            // If there is no base instance, a proxy yields no instance, or the type has no
            // ProvidesKeyAttribute, clones are treated as not firing events.
            object proto = ConnectableHost.GetBaseInstance(mWaitForEvent);
            if (proto == null)
                return false;

            if (proto is TypeProxy)
                proto = ((TypeProxy)proto).GetInstance();

            if (proto == null)
                return false;

            ProvidesKeyAttribute attribute = HierarchyHelper.GetSingleAttribute(proto.GetType(), typeof(ProvidesKeyAttribute), true) as ProvidesKeyAttribute;

            if (attribute == null)
                return false;

            return attribute.ClonesFireEvents;
        }
    }
}
