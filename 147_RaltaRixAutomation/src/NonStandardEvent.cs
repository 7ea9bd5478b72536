/*
 * Bridges an event of a target instance, ordinary or dynamic, into the automation runtime.
 * Initialize reads the handler's Invoke signature and exposes each parameter as a dynamic property
 * with a data fitting. It then attaches a generated handler object whose own event funnels every
 * raise into GenericEventReceived. ProcessEvent stores the argument values in a table keyed per
 * execution, pushes them to links, fires Raised, copies back parameters that links changed, and
 * executes the decision links. GetDataValue and SetDataValue read and write that same table, and a
 * completed session drops the entries that have no clone context.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Diagnostics;
using RaltaRix.Automation.Links;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils;
using RaltaRix.Serialization;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Automation
{
	#region ConnectableEvent

    [Serializable]
    [ReplacableAttribute(true)]
	[ConnectableDesignInfo("RaltaRix.Automation.Design.ConnectableEventDesignInfo", "RaltaRix.Automation.Design")]
    [FixupAttribute(FixupMode.BeforeStart)]
	public class NonStandardEvent: ConnectableHost, IConnectableEvent 
	{
		/// <summary>
		/// Raised fires once per processed event with the execution args, after values are pushed.
		/// EventReceived fires earlier, before any key or value work.
		/// </summary>
		public event ExecutionEventHandler Raised;
        public event EventHandler EventReceived;

        /// <summary>
        /// Shared by all instances and locked while in use, since it generates the handler objects
        /// for every attachment.
        /// </summary>
        static RaltaRix.ComponentModel.EventHandlerTypeFactory mEventHandlerTypeFactory = new RaltaRix.ComponentModel.EventHandlerTypeFactory("RaltaRix");
        /// <summary>
        /// Maps each attached instance to the EventRecord needed to detach from it again.
        /// </summary>
        private Hashtable mEventRecFromInstance = new Hashtable();
        protected Hashtable mParameterMembers = new Hashtable(4);
        protected EventInfo mEventInfo;
        protected ParameterInfo[] mParameters;
        protected PropertyConnectionInfo mResult;
        /// <summary>
        /// Parameter tables per execution key, meaning the clone context key or the hash of the
        /// innermost args. The table is synchronized because events may be processed on other
        /// threads.
        /// </summary>
        private Hashtable mValuesFromKey = Hashtable.Synchronized(new Hashtable());
        private Hashtable mPropInfoFromName = new Hashtable();
        /// <summary>
        /// Per key, the names of parameters written through SetDataValue during the current
        /// processing. ProcessEvent clears this list at the start and reads it to copy values back
        /// into the argument array.
        /// </summary>
        private Hashtable mValuesChangedFromKey = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// Set from ForceOnNewThreadAttribute on the event. When true, processing is handed off
        /// instead of running on the raising thread.
        /// </summary>
        private bool mForceOnNewThread;
        /// <summary>
        /// Once Dispose(true) sets this, ProcessEvent returns at once and any exception is treated
        /// as shutdown.
        /// </summary>
        private bool mDisposing;
        private IExecutionTracker mExecutionTracker;

		public NonStandardEvent()
		{
			RequiresExecution = false;
		}

        protected override void Dispose(bool disposing)
        {
            mDisposing = disposing;
            if (disposing)
            {
                // Keys are copied first because DetachFromInstanceEvent removes entries from the
                // table, which would break a live enumerator over it.
                object[] keys = new object[mEventRecFromInstance.Count];
                mEventRecFromInstance.Keys.CopyTo(keys, 0);
                foreach (object key in keys)
                {
                    DetachFromInstanceEvent(key);
                }
                mEventRecFromInstance.Clear();
                if (mExecutionTracker != null)
                    mExecutionTracker.SessionCompleted -= mExecutionTracker_SessionCompleted;
                mParameters = null;
                mParameterMembers = null;
                mResult = null;
            }
            base.Dispose(disposing);
        }

        public override string MemberDetails
        {
            get { return base.MemberDetails + " Event"; }
            set { base.MemberDetails = value; }
        }

        public EventInfo Event
        {
            get { return mEventInfo; }
        }

        public override string DisplayName
        {
            get
            {
                // Joins the declaring type name and the event name with a dot. Before Initialize
                // finds an event, the literal "null" is returned.
                if (mEventInfo != null)
                    return string.Format("{0}.{1}", mEventInfo.DeclaringType.Name, mEventInfo.Name);
                else
                    return "null";
            }
        }

        /// <summary>
        /// The four pieces needed to undo an attachment: the generated object, its event, the
        /// delegate added to the target instance, and the delegate added to the generated object.
        /// </summary>
        private struct EventRecord
		{
			public object EmittedObject;
			public EventInfo EmittedEventInfo;
            public Delegate EmittedEventHandler;
            public Delegate GenericEventHandler;
		}

        /// <summary>
        /// With a clone context, the key comes from the key container, so each cloned instance
        /// keeps its own values. Without one, the boxed hash code of the innermost args is the key,
        /// and a later call on the same args finds the same entry because Hashtable compares boxed
        /// ints by value.
        /// </summary>
        private object GetKey(ExecutionEventArgs executionArgs)
        {
            if (CloneContextId != ComponentIdentity.Empty)
            {
                return executionArgs.KeyContainer.GetKeyForContextId(CloneContextId);
            }
            Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, this, $"{nameof(NonStandardEvent)}.GetKey returning [{executionArgs.InnerMostArgs.GetHashCode()}]");
            return executionArgs.InnerMostArgs.GetHashCode();
        }

        // The values of an event fired without a clone context are kept until its session
        // completes, as links that run asynchronously may still read them.
        private void mExecutionTracker_SessionCompleted(object sender, SessionEventArgs args)
        {
            // Only context-free entries are cleared here, and events with null args are skipped.
            if (CloneContextId != ComponentIdentity.Empty || args.ExecutionArgs == null)
                return;
            // This recomputes the key GetKey gave ProcessEvent for these args, so exactly those
            // entries are removed.
            object key = args.ExecutionArgs.InnerMostArgs.GetHashCode();
            mValuesFromKey.Remove(key);
            mValuesChangedFromKey.Remove(key);
        }

        private delegate void ProcessEventDelegate(Type eventType, object instance, object[] args);
        private void GenericEventReceived(Type eventType, object instance, object[] args)
        {
            // Runtime links are connected first, then the event is processed either on this thread
            // or fire-and-forget on another.
            ConnectableHost.ConnectRuntimeLinks(this);
            if (mForceOnNewThread)
                AsyncHelper.FireAndForget(new ProcessEventDelegate(ProcessEvent), eventType, instance, args);
            else
                ProcessEvent(eventType, instance, args);
        }

        protected virtual ExecutionEventArgs CreateExecutionArgs(KeyContainer keyContainer, EventArgs eventArgs, out LocalStack stack)
        {
            // The new LocalStack is also returned through stack so the caller holds it alongside
            // the args.
            stack = new LocalStack(this.Automator);
            return new ExecutionEventArgs(keyContainer, stack, null, eventArgs, false, true);
        }

        protected virtual void ProcessEvent(Type eventType, object instance, object[] args)
        {
            try
            {
                // Checked first so that events arriving during disposal do nothing.
                if (mDisposing)
                    return;
                if (EventReceived != null)
                    EventReceived(this, EventArgs.Empty);


                KeyContainer keyContainer = new KeyContainer(ClonedInstanceBroker);

                // For a cloned context, this walks from the sender up through its cloned-instance
                // parents and records each level's key. The container can then answer
                // GetKeyForContextId for any enclosing context. A sender that is not a component,
                // or any level without a key, throws.
                if (CloneContextId != ComponentIdentity.Empty)
                {
                    IComponent sender = instance as IComponent;
                    if (sender == null)
                        throw new NullReferenceException("Sender must be an IComponent.");

                    while (sender != null)
                    {
                        Guid currKey = ClonedInstanceBroker.GetKey(sender);
                        if (currKey == Guid.Empty)
                            throw new ApplicationException("Could not get Key from ClonedInstanceBroker for: " +
                                                           sender.Site.Name);

                        keyContainer.SetKeyForContextId(currKey);
                        sender = ClonedInstanceBroker.GetClonedInstanceParent(currKey);
                    }
                }

                // Values are keyed by the name ParamInfoHelper gives each parameter and taken by
                // position. For example, with (sender, e), args[0] goes under the first name and
                // args[1] under the second.
                Hashtable values = new Hashtable();
                foreach (ParameterInfo pi in mParameters)
                {
                    string paramName = ParamInfoHelper.GetName(pi);
                    object paramValue = args[pi.Position];
                    values[paramName] = paramValue;
                }

                LocalStack stack = new LocalStack(this.Automator);
                ExecutionEventArgs executionArgs = new ExecutionEventArgs(keyContainer, stack, null);

                object key = GetKey(executionArgs);
                // The table is stored before PushValues, so links can call GetDataValue while
                // values are pushed and while links execute.
                mValuesFromKey[key] = values;

                // The list is reused per key and cleared, so only writes made during this run are
                // copied back.
                ArrayList modifiedParams = mValuesChangedFromKey[key] as ArrayList;
                if (modifiedParams == null)
                {
                    modifiedParams = new ArrayList();
                    mValuesChangedFromKey[key] = modifiedParams;
                }
                else
                    modifiedParams.Clear();

                // The args are registered for the whole run and unregistered in finally, even when
                // a link throws.
                mExecutionTracker.RegisterArgs(executionArgs);
                try
                {
                    ConnectableHost.PushValues(this, values, executionArgs);

                    // Fire Raised event
                    FireRaised(executionArgs);

                    // Only in-parameters that were written through SetDataValue during this run
                    // are put back into args at their positions.
                    foreach (ParameterInfo pi in mParameters)
                    {
                        if (pi.IsIn)
                        {
                            string paramName = ParamInfoHelper.GetName(pi);
                            if (modifiedParams.Contains(paramName))
                            {
                                args[pi.Position] = values[paramName];
                            }
                        }
                    }

                    // Get Links to Fire
                    ICollection<EventLink> linksToFire = ConnectableHost.GetDecisionLinksToFire(this, executionArgs);
                    if (linksToFire != null)
                    {
                        foreach (EventLink link in linksToFire)
                        {
                            link.Execute(this, executionArgs);
                        }
                    }
                }
                finally
                {
                    mExecutionTracker.UnregisterArgs(executionArgs);
                }
            }
            catch (Exception e)
            {
                // During shutdown or disposal, the exception is traced, published and swallowed.
                // Otherwise it is rethrown with its stack intact.
                RuntimeStatus status = mRuntimeStatusService.GetStatus();

                bool unloading = mDisposing || Site == null || status == RuntimeStatus.Stopping || status == RuntimeStatus.Stopped;
                if (unloading)
                {
                    Diagnostic.TraceWarning(TraceCategory.AUTOMATION, this, "Exception was thrown while stopping project.  Suppressed for clean shut down.");
                    Diagnostic.PublishException(e);
                    return;
                }
                throw;
            }
        }

        protected void FireRaised(ExecutionEventArgs e)
        {
            // The sender passed to Raised is the value of GetInstance(null), not this component.
            if (Raised != null)
                Raised(GetInstance(null), e);
        }

        /// <summary>
        /// Invokes each subscriber separately, so a throwing handler is published and the remaining
        /// ones still run.
        /// </summary>
        protected void RaiseEvent(Delegate handler, params object[] args)
        {
            if (handler==null)
                return;

            foreach (Delegate receiver in handler.GetInvocationList())
            {
                try
                {
                    receiver.DynamicInvoke(args);
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                }
            }
        }

		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize (serviceProvider, initialCreate);

			mEventInfo = this.MemberInfo as EventInfo;
			// When MemberInfo is not an event, Initialize stops here and mParameters stays null.
			if (mEventInfo == null)
				return;

			// Will not run in design mode
			if (!DesignMode && !ComponentSite.InBuildMode(this))
			{
				mExecutionTracker = serviceProvider.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
				if (mExecutionTracker == null)
					throw new ServiceNotAvailableException(typeof(IExecutionTracker));
				// Unsubscribing first keeps a repeated Initialize from registering the session
				// handler twice.
				mExecutionTracker.SessionCompleted -= mExecutionTracker_SessionCompleted;
				mExecutionTracker.SessionCompleted += mExecutionTracker_SessionCompleted;

                ForceOnNewThreadAttribute forceOnNewThreadAttrib = Attribute.GetCustomAttribute(mEventInfo, typeof(ForceOnNewThreadAttribute), true) as ForceOnNewThreadAttribute;
                if (forceOnNewThreadAttrib != null)
                    mForceOnNewThread = forceOnNewThreadAttrib.UseNewThread;
			}

			ClonedInstanceBroker.RegisterConnectableEvent(this);

            Type eventHandlerType;
            IDynamicEventInfo dynEventInfo = mEventInfo as IDynamicEventInfo;
            if (dynEventInfo != null)
                eventHandlerType = dynEventInfo.EventHandlerType;
            else
                eventHandlerType = mEventInfo.EventHandlerType;

            // Dynamic events report their own handler type. Its Invoke signature gives the
            // parameter list used for fittings and for reading values by position.
            MethodInfo mi = eventHandlerType.GetMethod("Invoke");
            mParameters = mi.GetParameters();
            EventInfo raisedEvent = this.GetType().GetEvent("Raised", BindingFlags.Public | BindingFlags.Instance);

            // One header fitting ties the event name to Raised. Each parameter then gets a
            // non-serialized dynamic property and a data fitting.
            base.HeaderFittings.Add(new ExecutionFitting(this.mEventInfo.Name, this.InstanceUniqueId,
                                                         null, this.UniqueId, raisedEvent, serviceProvider));
            foreach (ParameterInfo pi in mParameters)
			{
				bool isOut = !pi.IsOut;
				bool isIn = !pi.IsIn;
                string parameterName = ParamInfoHelper.GetName(pi);
                DynamicPropertyInfo dpi = DynamicMembers.AddProperty(parameterName, pi.ParameterType, isOut, isIn);
                dpi.IsSerializable = false;
                mPropInfoFromName[dpi.Name] = dpi;

                base.BodyFittings.Add(new DataFitting(this.UniqueId, dpi, serviceProvider));
			}

            // Attaching comes last, after mParameters is ready for any event that is processed.
            AttachToInstanceEvent(GetInstance(null));
        }

        /// <summary>
        /// Chains three handlers. The factory builds an object whose handler method matches the
        /// event's signature, and a delegate to that method is added to the target instance's
        /// event. GenericEventReceived is then added to the generated object's own event. A
        /// repeated call for the same instance only traces.
        /// </summary>
        public void AttachToInstanceEvent(object instance)
        {
            if (DesignMode)
                return;

            if (mEventRecFromInstance.ContainsKey(instance))
            {
                Diagnostic.TraceInfo(TraceCategory.AUTOMATION, Automator, GetBaseInstance(this, null), DisplayName + ": Already attached to event for this instance.");
                return; // Already attached
            }

            object emittedObject;
            EventInfo emittedEvent;

            // The shared factory is locked while it builds the object and looks up its event.
            lock(mEventHandlerTypeFactory)
            {
                emittedObject = mEventHandlerTypeFactory.GetEventHandler(mEventInfo, instance);
                emittedEvent = emittedObject.GetType().GetEvent(mEventHandlerTypeFactory.EventReceivedEventName);
            }

            Delegate emittedDel;
            DynamicEventInfo dynEventInfo = mEventInfo as DynamicEventInfo;
            if (dynEventInfo != null)
            {
                emittedDel = Delegate.CreateDelegate(dynEventInfo.EventHandlerType, emittedObject,
                                                     mEventHandlerTypeFactory.EventHandlerMethodName);
            }
            else
            {
                emittedDel = Delegate.CreateDelegate(mEventInfo.EventHandlerType, emittedObject,
                                                     mEventHandlerTypeFactory.EventHandlerMethodName);
            }

            // Dynamic events are attached through their own AddEventHandler.
            IDynamicEventInfo dynEvtInfo = mEventInfo as IDynamicEventInfo;
            if (dynEvtInfo != null)
                dynEvtInfo.AddEventHandler(instance, emittedDel);
            else
                mEventInfo.AddEventHandler(instance, emittedDel);

            Delegate genericDel = new GenericEventHandler(GenericEventReceived);
            emittedEvent.AddEventHandler(emittedObject, genericDel);

            EventRecord rec;
            rec.EmittedObject = emittedObject;
            rec.EmittedEventInfo = emittedEvent;
            rec.EmittedEventHandler = emittedDel;
            rec.GenericEventHandler = genericDel;

            // Hashtable.Add would throw on a duplicate instance, but the ContainsKey check above
            // returns first.
            mEventRecFromInstance.Add(instance, rec);      
        }

        /// <summary>
        /// Removes both delegates recorded at attach time and forgets the instance. An unknown
        /// instance only traces, and a null instance throws.
        /// </summary>
        public void DetachFromInstanceEvent(object instance)
        {
            if (DesignMode)
                return;

            if (instance == null)
                throw new ArgumentNullException("instance");

            if (!mEventRecFromInstance.ContainsKey(instance))
            {
                Diagnostic.TraceInfo("Cannot detach from event.  Never attached to this instance's event.");
                return;
            }

            EventRecord rec = (EventRecord)mEventRecFromInstance[instance];
            mEventInfo.RemoveEventHandler(instance, rec.EmittedEventHandler);
            rec.EmittedEventInfo.RemoveEventHandler(rec.EmittedObject, rec.GenericEventHandler);

            mEventRecFromInstance.Remove(instance);
        }

        [MemberVisibility(MemberVisibilityLevel.Runtime)]
        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
        {
            return GetDataValue(outputName, executionArgs, false);
        }

        /// <summary>
        /// Reads from the table ProcessEvent stored for the same key. A key with no table throws
        /// KeyException with the context id and key, and an unknown name returns null.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Runtime)]
        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation)
        {
            object key = GetKey(executionArgs);
            Hashtable values = mValuesFromKey[key] as Hashtable;
            if (values == null)
            {
                string message = "Trying to get an EventArg value for a key that has not been processed.  Event: {0}.{1} Key: {2}.";
                message = string.Format(message, InstanceName, mEventInfo.Name, key);
                throw new KeyException(message, CloneContextId, key);
            }
            object value = values[outputName];
            Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, this, $"{nameof(NonStandardEvent)}.GetDataValue [{outputName}] returning [{value}]");
            return values[outputName];
        }

        /// <summary>
        /// Writes into the same table and records the name, so ProcessEvent copies the value back
        /// into args. A key that has not been processed throws, as in GetDataValue.
        /// </summary>
        public override void SetDataValue(string paramName, object value, ExecutionEventArgs executionArgs)
        {
            object key = GetKey(executionArgs);
            Hashtable values = mValuesFromKey[key] as Hashtable;
            if (values == null)
            {
                string message = "Trying to set EventArg value for a key that has not been processed.  Event: {0}.{1} Key: {2}.";
                message = string.Format(message, InstanceName, mEventInfo.Name, key);
                throw new KeyException(message, CloneContextId, key);
            }
            values[paramName] = value;
            ArrayList modifiedParams = mValuesChangedFromKey[key] as ArrayList;
            if (modifiedParams != null)
                modifiedParams.Add(paramName);
        }

        public override void ReplaceMemberInfos(MemberInfo[] memberInfos)
        {
            base.ReplaceMemberInfos(memberInfos);
            // The first header fitting is the one Initialize added for the event, so its display
            // name follows the new first member.
            HeaderFittings[0].DisplayName = memberInfos[0].Name;

            FireFittingsChanged();
        }

        public override void PostContainerAdd()
        {
        }

        /// <summary>
        /// Case-insensitive search of the data fittings, checking the in member before the out
        /// member. Returns null when nothing matches or the match is not a PropertyInfo.
        /// </summary>
        public PropertyInfo GetDynamicProperty(string name)
        {
            PropertyInfo dynamicProperty = null;

            foreach (BaseFitting fitting in BodyFittings)
            {
                if (fitting is DataFitting)
                {
                    if (fitting.InMember != null && string.Compare(fitting.InMember.Name, name, true) == 0)
                    {
                        dynamicProperty = fitting.InMember as PropertyInfo;
                        break;
                    }

                    if (fitting.OutMember != null && string.Compare(fitting.OutMember.Name, name, true) == 0)
                    {
                        dynamicProperty = fitting.OutMember as PropertyInfo;
                        break;
                    }
                }
            }
            return dynamicProperty;
        }
    }
	#endregion
}
