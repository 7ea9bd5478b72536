/*
 * Performs the same timed wait as WaitForEvent, for an event described by an event type, an
 * instance and an argument array. It reuses WaitForEventHelper for attaching, setup, fittings and
 * the wait. ProcessEvent first runs when the event arrives: it stores the values and signals the
 * helper. After a successful wait, DoWork passes the stored values back to ProcessEvent. A cancel
 * or a timeout raises TimedOut instead.
 */
using System;
using System.ComponentModel;
using System.Threading;
using RaltaRix.Automation.Debugging;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Automation
{
    /// <summary>
    /// WaitForEvent represents the automation object with which runtime users will
    /// wait for Torrovio raising events prior to any downstream actions that need to occur.
    /// </summary>
    [RestrictStepInto( true )]
    [Scope( ConnectableScope.Local, true )]
    public class WaitForNonStandardEvent : NonStandardEvent, IWaitForEvent, ICancelableWait
    {
        public event ExecutionEventHandler StartingSetup;
        public event ExecutionEventHandler TimedOut;
        public event EventHandler ProcessEventStarted;

        /// <summary>
        /// Milliseconds. The helper marks the timeout fitting as used only when Timeout differs
        /// from this value.
        /// </summary>
        private const int DEFAULT_TIMEOUT = 15000 ; // 15 seconds
        private int mTimeout = DEFAULT_TIMEOUT;
        /// <summary>
        /// Reset by the helper before each wait and set by CancelWait; a set releases the wait at
        /// index 1.
        /// </summary>
        readonly AutoResetEvent mCancelWaitHandle = new AutoResetEvent(false);

        WaitForEventHelper mWaitForEventHelper;

        /// <summary>
        /// Args of the current DoWork; CreateExecutionArgs uses them as the parent of new args.
        /// </summary>
        ExecutionEventArgs mExecutionArgs;
        
        /// <summary>
        /// Event data recorded by ProcessEvent when the event arrives, and handed back to
        /// ProcessEvent after the wait succeeds.
        /// </summary>
        Type mEventType;
        object mInstance;
        object[] mArgs;

        /// <summary>
        /// Fetched only outside design mode. OnStartingSetup checks it for null before use.
        /// </summary>
        private IExecutionTracker mExecutionTracker;


        public override string InstanceName
        {
            get
            {
                return "WaitForEvent";
            }
        }

        public override string DisplayName
        {
            get
            {
                // Returns empty when GetInstance(null) yields nothing. Otherwise the instance must
                // be an IComponent with a site, and MemberInfo must be set, or the getter throws.
                object instance = this.GetInstance(null);
                if (instance == null)
                    return string.Empty;
              return ((IComponent)instance).Site.Name + "." + this.MemberInfo.Name;
            }
        }

        [System.ComponentModel.Browsable(false)]
        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.ClientView)]
        public int Timeout
        {
            get
            {
                return mTimeout;
            }
            set
            {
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
            stack = new LocalStack(this.Automator);
            return new ExecutionEventArgs(keyContainer, stack, mExecutionArgs, eventArgs, false, true);
        }

        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            // Unlike WaitForEvent, no placeholder is resolved before base initialization.
            base.Initialize(serviceProvider, initialCreate);

            ComponentSite site = this.Site as ComponentSite;
            // In build mode no helper or fittings are created, so DoWork must not be reached.
            if (site != null && site.BuildMode)
                return;

            mWaitForEventHelper = new WaitForEventHelper(this);
            mWaitForEventHelper.Initialize(serviceProvider, initialCreate);

            if (!this.Site.DesignMode)
            {
                mExecutionTracker = serviceProvider.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
            }
        }

        protected override void ProcessEvent(Type eventType, object instance, object[] args)
        {
            // Storing before raising ProcessEventStarted ensures the values are in place when the
            // helper's wait ends at index 0.
            mEventType = eventType;
            mInstance = instance;
            mArgs = args;

            if (ProcessEventStarted != null)
                ProcessEventStarted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handler for  events.  Does intermediate processing and then calls ProcessEvent.
        /// required for non-standard event wait for
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DoWork(object sender, ExecutionEventArgs e)
        {
            this.mExecutionArgs = e;

            // True only when the event arrived in time. A cancel or a timeout both lead to
            // TimedOut.
            if (mWaitForEventHelper.DoWork(sender, e))
            {
                ProcessEvent(mEventType, mInstance, mArgs);
            }
            else
            {
                this.OnTimedOut(sender, e);
            }
        }

        /// <summary>
        /// Fired as we set things up - used to initialize timeout check.
        /// required for non-standard event wait for
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnStartingSetup(object sender, ExecutionEventArgs e)
        {
            if (StartingSetup != null)
            {
                // Nothing happens without handlers. Unlike WaitForEvent, any exception from
                // UnregisterArgs propagates here.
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
                        mExecutionTracker.UnregisterArgs(args);
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when timeout occurs - we don't throw an exception since the user *expected* a maximum possible delay.
        /// particularly useful for non-standard event wait for 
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
            // Releases the helper's wait at index 1, so DoWork raises TimedOut.
            mCancelWaitHandle.Set();
        }
    }
}
