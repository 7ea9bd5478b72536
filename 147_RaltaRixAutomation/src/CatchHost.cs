/*
 * Try/catch block host: it watches chosen event links for thrown exceptions, stores the exception
 * and its message, fires each output whose configured exception type matches, then retries,
 * continues or aborts. On creation it adds a dynamic event and a same-named ExceptionTypeInfo
 * property; each pair becomes an editable fitting placed before the fixed Exception data fitting.
 * At runtime Initialize subscribes to the automator's link events so links with a watched part id
 * get an ExceptionThrown handler. Handlers on a fired output may call Abort, Retry or Continue to
 * override Mode for that exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Reflection;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Utils;
using RaltaRix.DynamicMembers;
using RaltaRix.Security;
using RaltaRix.TypeManagement;
using RaltaRix.Automation.Links;

using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
    /// <summary>
    /// A type that monitors code execution for any exceptions.
    /// </summary>
    [FixupAttribute(FixupMode.BeforeStart)]
    [ToolboxItem(true)]
    [ToolboxItemName("Catch")]
    [ToolboxBitmap(typeof(CatchHost), "Catch.ico")]
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.CatchBlock", "RaltaRix.Automation.Design")]
    [ConnectableDesignInfo("RaltaRix.Automation.Design.CatchHostDesignInfo", "RaltaRix.Automation.Design")]
    [Scope(ConnectableScope.Local, true, false)]
    [MemberRemovedBehavior(false)]
    [DesignerCategory("Code")]
    public class CatchHost : FlexFittingHost, IDynamicEventHandler
    {
        #region Constants
        /// <summary>
        /// Prefix for the dynamic event and property names; GetUniqueEventName appends 1, 2, 3 and
        /// so on, so the first pair created gets FIRST_EXCEPTION_EVENT_NAME.
        /// </summary>
        public const string BASE_EXCEPTION_EVENT_NAME = "_Exception";
        public const string FIRST_EXCEPTION_EVENT_NAME = "_Exception1";
        #endregion

        #region Members
        private ExecutionMode mMode;
        /// <summary>
        /// Written by Abort, Retry or Continue while outputs fire and reset to NotSet at the start
        /// of each handled exception, so a choice made for an earlier exception is not reused.
        /// </summary>
        private ExtendedExecutionMode mCalledMode;

        /// <summary>
        /// Gets/sets how execution will resume when an exection is caught.
        /// 'Abort' - Execution is stopped.
        /// 'Continue' - Execution continues after the block where the exception ocurred.
        /// 'Retry' - The block where exception ocurred is executed again.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(ExecutionMode.Abort)]
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        [Description("Gets or sets how execution will resume when an exection is caught.  'Abort' - Execution is stopped.  'Continue' - Execution continues after the block where the exception ocurred.  'Retry' - The block where exception ocurred is executed again.")]
        public virtual ExecutionMode Mode
        {
            get
            {
                return this.mMode;
            }
            set
            {
                this.mMode = value;
            }
        }

        /// <summary>
        /// Returns the LinkIDs this CatchHost should watch for exceptions on.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<int> CaughtLinkIDs
        {
            get { return this.mCaughtLinkIDs; }
        }
        /// <summary>
        /// Part ids of runtime links to watch; serialized by content, and a link is hooked only if
        /// its RuntimeLink.PartId is listed here when the automator reports it.
        /// </summary>
        private List<int> mCaughtLinkIDs = new List<int>(5);

        /// <summary>
        /// Gets the most recently caught exception.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public Exception Exception
        {
            // Shared by the whole instance and overwritten by each caught exception; per-key
            // copies are also stored in the values table by the exception handler.
            get { return this.mException; }
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override string DisplayName
        {
            get { return "CATCH"; }
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override string InstanceName
        {
            get { return "Try..Catch"; }
        }

        /// <summary>
        /// Gets the message of the most recently caught exception.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public string Message
        {
            get
            {
                // Empty until the first exception has been caught.
                if (this.mException == null)
                {
                    return string.Empty;
                }
                return this.mException.Message;
            }
        }
        #endregion

        #region [dispose]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the Exception data fitting is disposed; the two tables are just released.
                if (this.mExceptionDataFitting != null)
                {
                    this.mExceptionDataFitting.Dispose();
                    this.mExceptionDataFitting = null;
                }

                if (this.mPropValueFromPropName != null)
                {
                    this.mPropValueFromPropName = null;
                }

                if (this.mTriggerFromOutputName != null)
                {
                    this.mTriggerFromOutputName = null;
                }
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Fields
        protected DataFitting mExceptionDataFitting;
        protected Exception mException;
        /// <summary>
        /// Maps each dynamic property name to the value stored through SetPropertyValue, read as an
        /// ExceptionTypeInfo by the exception handler.
        /// </summary>
        protected Hashtable mPropValueFromPropName = new Hashtable();

        /// <summary>
        /// Maps each output name to the EventTrigger made by GetInitialServicingEvent; the handler
        /// looks triggers up by property name, so a property and its event must share a name.
        /// </summary>
        protected Hashtable mTriggerFromOutputName = new Hashtable();

        #endregion

        #region Events

        protected virtual void mAutomator_LinkAdded(object sender, LinkEventArgs e)
        {
            EventLink eventLink = e.Link as EventLink;
            // Only event links already bound to a runtime link whose part id is watched get the
            // handler.
            if (eventLink != null)
            {
                if (((eventLink.RuntimeLink != null)) && (CaughtLinkIDs.Contains(eventLink.RuntimeLink.PartId)))
                {
                    eventLink.ExceptionThrown += new LinkExceptionEventHander(eventLink_ExceptionThrown);
                }
            }
        }

        protected virtual void mAutomator_LinkRemoved(object sender, LinkEventArgs e)
        {
            EventLink eventLink = e.Link as EventLink;
            if (eventLink != null)
            {
                if (((eventLink.RuntimeLink != null)) && (CaughtLinkIDs.Contains(eventLink.RuntimeLink.PartId)))
                {
                    // A new delegate for the same method and target compares equal to the one
                    // added, so this detaches the earlier handler.
                    eventLink.ExceptionThrown -= new LinkExceptionEventHander(eventLink_ExceptionThrown);
                }
            }
        }

        protected virtual void eventLink_ExceptionThrown(object sender, LinkExceptionEventArgs args)
        {
            ConnectRuntimeLinks(this);
            object key;
            // The per-execution values table is keyed by the context key when this host has a
            // clone context, otherwise by the session id, so each session keeps its own Exception
            // and Message entries.
            if (mHasContext)
            {
                key = args.ExecutionEventArgs.KeyContainer.GetKeyForContextId(this.CloneContextId);
            }
            else
            {
                key = args.ExecutionEventArgs.SessionId;
            }

            Hashtable valuesFromKey = mValuesFromKey[key] as Hashtable;
            if (valuesFromKey == null)
            {
                valuesFromKey = new Hashtable(2);
                mValuesFromKey[key] = valuesFromKey;
            }

            Exception exc;
            // An AutomationException is handled only when its throwing link is watched here, and
            // its inner exception is what gets reported; any other exception is reported as it is.
            if (args.Exception is AutomationException)
            {
                AutomationException automationException = (AutomationException)args.Exception;
                if (automationException.ThrowingLink == null || !this.mCaughtLinkIDs.Contains(automationException.ThrowingLink.RuntimeLink.PartId))
                {
                    return;
                }
                exc = args.Exception.InnerException;
            }
            else
            {
                exc = args.Exception;
            }

            this.mException = exc;
            valuesFromKey["Exception"] = exc;
            valuesFromKey["Message"] = exc.Message;

            // Default to the mode specified on the block.  This will be overriden below if a value
            // was set using the dynamic integration.  This is necessary to screen out the 'NotSet' value.
            ExecutionMode action = ExecutionMode.Abort;
            // The lock keeps the NotSet reset, the firing of outputs and the read of the chosen
            // mode together, so the mode seen is the one set while this exception's outputs fired.
            lock (this)
            {
                this.mCalledMode = ExtendedExecutionMode.NotSet; // Make sure this is cleared for this execution.
                // Every output whose type is the exception's type or a base of it fires, in
                // Hashtable order; for example an ArgumentNullException fires outputs set to
                // ArgumentException and to Exception, and the last mode call made wins.
                foreach (string propName in this.mPropValueFromPropName.Keys)
                {
                    ExceptionTypeInfo info = (ExceptionTypeInfo)this.mPropValueFromPropName[propName];
                    Type exceptionType = info.ExceptionType;
                    if (exceptionType.IsAssignableFrom(exc.GetType()))
                    {
                        EventTrigger trigger = (EventTrigger)this.mTriggerFromOutputName[propName];
                        trigger.Fire(args.ExecutionEventArgs);
                    }
                }

                // NotSet falls back to the block's Mode; any explicit call overrides it.
                switch (this.mCalledMode)
                {
                    case ExtendedExecutionMode.NotSet:
                        // Use the default as specified on this block.
                        action = Mode;
                        break;
                    case ExtendedExecutionMode.Abort:
                        action = ExecutionMode.Abort;
                        break;
                    case ExtendedExecutionMode.Continue:
                        action = ExecutionMode.Continue;
                        break;
                    case ExtendedExecutionMode.Retry:
                        action = ExecutionMode.Retry;
                        break;
                    default:
                        break;
                }
            }

            // Retry runs the same link again with the original initiating object and arguments;
            // Continue runs each outgoing event link of the failed link's target host with that
            // host as initiator; Abort records this host on the execution arguments.
            if (action == ExecutionMode.Retry)
            {
                args.EventLink.Execute(args.InitiatingObject, args.ExecutionEventArgs);
            }
            else if (action == ExecutionMode.Continue)
            {
                foreach (BaseLink outLink in args.EventLink.TargetHost.OutputLinks)
                {
                    EventLink outEventLink = outLink as EventLink;
                    if (outEventLink != null)
                    {
                        outEventLink.Execute(args.EventLink.TargetHost, args.ExecutionEventArgs);
                    }
                }
            }
            else
            {
                // Denotes that the code has been caught by this host.
                args.ExecutionEventArgs.CatchHostAborted = this;
            }

            // Set for every mode, Abort included.
            args.Handled = true;

            // If this is Entry Point execution, we need to remove the exception to avoid
            // parsing events on it.
            EntryPointExecutionArgs epArgs = EntryPointExecutionArgs.GetEntryPointArgs(args.ExecutionEventArgs);
            // Present only for entry point executions, where the exception is removed from the
            // entry point so it is not processed again.
            if (epArgs != null)
            {
                epArgs.EntryPoint.RemoveException(epArgs);
            }
        }


        #endregion

        #region [private helper methods]

        protected virtual void AddExceptionEventFitting(PropertyInfo propInfo, EventInfo eventInfo, bool deletable)
        {
            // Without an ExceptionTypeInfo value the fitting shows the placeholder and is flagged
            // as not valid.
            string defaultValue = "(None Chosen)";
            bool propStillValid = false;
            object propValue = propInfo.GetValue(this, null);
            ExceptionTypeInfo info = propValue as ExceptionTypeInfo;
            if (info != null)
            {
                // Resolving here fills ExceptionType, which the exception handler later tests with
                // IsAssignableFrom.
                info.ResolveExceptionType(this.ServiceProvider);
                defaultValue = info.ShortName;
                propStillValid = true;
            }

            EditableFitting exceptionFitting = new EditableFitting(this.UniqueId, propInfo, this.UniqueId, eventInfo, FittingEditStyle.Always, defaultValue, "(None Chosen)", propStillValid, this.Site);
            // The in member is the type property and the out member is the event; hiding the in
            // port leaves the event as the connectable output.
            exceptionFitting.HideInPort = true;
            exceptionFitting.Deletable = deletable;
            // Inserting before the Exception data fitting puts every exception output ahead of
            // both fixed data fittings.
            this.BodyFittings.InsertBefore(exceptionFitting, this.mExceptionDataFitting);
        }

        private string GetUniqueEventName()
        {
            // Probes names from 1 upward and returns the first with no dynamic event, so a gap
            // left by a removed pair is reused: with _Exception1 and _Exception3 present the
            // result is _Exception2.
            int i = 1;
            string eventName = string.Empty;
            while (eventName == string.Empty)
            {
                if (Reflector.GetDynamicEvent(BASE_EXCEPTION_EVENT_NAME + i.ToString(), this) == null)
                {
                    eventName = BASE_EXCEPTION_EVENT_NAME + i.ToString();
                    break;
                }
                i++;
            }

            return eventName;
        }
        #endregion

        #region [host impl]

        /// <summary>
        /// Empty on purpose: the block acts only through its exception handler and outputs.
        /// </summary>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
        }

        protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            // Only on first creation, and before base.Initialize, is one event/property pair added
            // and set to catch System.Exception; reloaded instances keep their stored dynamic
            // members.
            if (initialCreate)
            {
                string eventName = GetUniqueEventName();
                this.DynamicMembers.AddEvent(eventName, typeof(ExecutionEventHandler), MemberVisibilityLevel.Private);

                PropertyInfo exceptionPI = this.DynamicMembers.AddProperty(eventName, typeof(ExceptionTypeInfo), true, true, true, MemberVisibilityLevel.Private);
                exceptionPI.SetValue(this, new ExceptionTypeInfo(typeof(Exception)), null);
            }
            base.Initialize(serviceProvider, initialCreate);

            // Link monitoring is wired only at runtime, never in the designer.
            if (!this.Site.DesignMode)
            {
                this.mAutomator = (Automator)HierarchyHelper.GetDesignComponentForInstance(this);
                this.mAutomator.LinkAdded += new EventHandler<LinkEventArgs>(mAutomator_LinkAdded);
                this.mAutomator.LinkRemoved += new EventHandler<LinkEventArgs>(mAutomator_LinkRemoved);
            }

        }

        protected override void CreateDataFittings()
        {
            // Exception and Message data fittings come first; the Exception fitting cannot be
            // deleted and serves as the insertion anchor for exception outputs.
            PropertyInfo exceptionPI = typeof(CatchHost).GetProperty("Exception");
            mExceptionDataFitting = new DataFitting(this.UniqueId, exceptionPI, this.Site);
            mExceptionDataFitting.Deletable = false;
            this.BodyFittings.Add(mExceptionDataFitting);

            PropertyInfo messagePI = typeof(CatchHost).GetProperty("Message");
            DataFitting messageFitting = new DataFitting(this.UniqueId, messagePI, this.Site);
            this.BodyFittings.Add(messageFitting);

            // The first dynamic event's fitting is not deletable, so one exception output always
            // remains; later ones can be removed.
            bool first = true;
            foreach (DynamicEventInfo de in this.DynamicMembers.GetEvents())
            {
                PropertyInfo catchFitting = Reflector.GetProperty(de.Name, this);
                if (catchFitting == null)
                {
                    // Every dynamic event needs a property of the same name; a missing one stops
                    // fitting creation with an exception.
                    throw new NullReferenceException("Could not get a DynamicPropertyInfo matching DynamicEventInfo named: " + de.Name);
                }
                AddExceptionEventFitting(catchFitting, de, !first);
                first = false;
            }
        }

        public override void RemoveFittings(BaseFitting[] fittings)
        {
            // Only fittings held in BodyFittings are removed, together with the stored value and
            // the dynamic property and event named by OutMember; FittingsChanged fires once if
            // anything was removed.
            bool removedFittings = false;
            foreach (BaseFitting fit in fittings)
            {
                if (this.BodyFittings.Contains(fit))
                {
                    this.mPropValueFromPropName.Remove(fit.OutMember.Name);
                    this.DynamicMembers.RemoveProperty(fit.OutMember.Name);
                    this.DynamicMembers.RemoveEvent(fit.OutMember.Name);

                    this.BodyFittings.Remove(fit);

                    removedFittings = true;
                }
            }

            if (removedFittings)
            {
                this.FireFittingsChanged();
            }
        }

        public override void AddFitting()
        {
            // Both members share the new unique name, which GetInitialServicingEvent and the
            // exception handler rely on.
            string eventName = GetUniqueEventName();
            PropertyInfo newPI = this.DynamicMembers.AddProperty(eventName, typeof(ExceptionTypeInfo), true, true, true, MemberVisibilityLevel.Private);
            EventInfo newEI = this.DynamicMembers.AddEvent(eventName, typeof(ExecutionEventHandler), MemberVisibilityLevel.Private);

            this.AddExceptionEventFitting(newPI, newEI, true);
            this.FireFittingsChanged();
        }

        public override object GetPropertyValue(string propertyName, string source)
        {
            // Unknown names give null, as a Hashtable lookup does.
            return this.mPropValueFromPropName[propertyName];
        }

        public override void SetPropertyValue(string propertyName, object newValue, string source)
        {
            this.mPropValueFromPropName[propertyName] = newValue;
        }

        /// <summary>
        /// Lets other types in the assembly raise this host's completion with given execution
        /// arguments.
        /// </summary>
        internal void FireCompleteEvent(ExecutionEventArgs executionArgs)
        {
            this.FireComplete(executionArgs);
        }

        [ExecutionOutput(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual void Abort()
        {
            // Only records the choice; the exception handler reads it after the outputs have
            // fired.
            this.mCalledMode = ExtendedExecutionMode.Abort;
        }

        [ExecutionOutput(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual void Retry()
        {
            this.mCalledMode = ExtendedExecutionMode.Retry;
        }

        [ExecutionOutput(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual void Continue()
        {
            this.mCalledMode = ExtendedExecutionMode.Continue;
        }
        #endregion [host impl]

        #region [IDynamicEventHandler impl]
        /// <summary>
        /// Gets the event information about the specified event.
        /// </summary>
        /// <param name="name">The name of the event.</param>
        /// <param name="source">The source of the change.</param>
        /// <returns>A structure containing the event details.  The 'instance' parameter should be an instance of <see cref="RaltaRix.Automation.EventTrigger"/>.</returns>
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public void GetInitialServicingEvent(string name, out object instance, out EventInfo eventInfo, string source)
        {
            // One trigger per output name, created on first request and reused afterwards; the
            // event handed back is always EventTrigger.Fired.
            object triggerObj = this.mTriggerFromOutputName[name];
            EventTrigger trigger = triggerObj as EventTrigger;
            if (trigger == null)
            {
                trigger = new EventTrigger(this);
                this.mTriggerFromOutputName.Add(name, trigger);
            }

            instance = trigger;

            eventInfo = typeof(EventTrigger).GetEvent("Fired");
        }
        #endregion

        #region enums
        /// <summary>
        /// Modes offered through Mode; the private ExtendedExecutionMode adds NotSet so the handler
        /// can tell whether any output handler chose one.
        /// </summary>
        public enum ExecutionMode
        {
            Abort,
            Continue,
            Retry
        }

        private enum ExtendedExecutionMode
        {
            NotSet,
            Abort,
            Continue,
            Retry
        }
        #endregion
    }
}
