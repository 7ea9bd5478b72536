/*
 * Wraps one .NET event so an automation can react to it. Initialize reads the event's handler
 * signature and builds a sender property plus one dynamic property per EventArgs property, each
 * exposed as a data fitting. It then attaches one shared handler delegate to the primary source
 * and to any extra sources, reaching each one either directly, through a TypeProxy that reports
 * instance swaps, or through a remote proxy subscription. When the event fires,
 * GenericEventReceived passes control to ProcessEvent. ProcessEvent stores the sender and argument
 * values under a per-execution key, pushes them to linked members, raises Raised, writes changed
 * values back into the EventArgs and runs decision links. Values stored without a clone context
 * are removed when the execution tracker reports the session complete, and Dispose detaches every
 * subscription.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torrovio.Shared.Remoting.Common;
using RaltaRix.Automation.Links;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Automation
{
	/// <summary>
	/// This class represents a connectable .NET event.
	/// </summary>
	[ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.EventBlock", "RaltaRix.Automation.Design")]
	[Serializable]
    [RaltaRix.Design.Replacable(true)]
    [Fixup(FixupMode.BeforeStart)]
    [ConnectableDesignInfo("RaltaRix.Automation.Design.ConnectableEventDesignInfo", "RaltaRix.Automation.Design")]
	public class ConnectableEvent : ConnectableHost, IConnectableEvent
	{
		/// <summary>
		/// Set from MemberInfo in Initialize. While it is null, Initialize stops early and nothing
		/// is attached or built.
		/// </summary>
		protected EventInfo mPrimaryEventInfo;
		/// <summary>
		/// Caches the EventInfo to use for each runtime source type, seeded with the primary
		/// event's declaring type. A cached value can be null when the member service found no such
		/// event on that type.
		/// </summary>
		readonly Dictionary<Type, EventInfo> mEventInfoDictionary = new Dictionary<Type, EventInfo>();

		/// <summary>
		/// One delegate, bound to GenericEventReceived, is reused for every add and remove, so
		/// RemoveEventHandler finds the same handler instance that AddEventHandler registered.
		/// </summary>
		Delegate mEventHandler;
        DynamicPropertyInfo mSenderPropInfo;
        /// <summary>
        /// Maps dynamic property names to their DynamicPropertyInfo. ProcessEvent looks up the
        /// EventArgs property in mArgPropInfoFromName by the same name, so both tables must keep
        /// matching keys.
        /// </summary>
        readonly Hashtable mPropInfoFromName = new Hashtable();
        readonly Hashtable mArgPropInfoFromName = new Hashtable();
        /// <summary>
        /// Per-execution key, holds a Hashtable of output name to value for one firing. The
        /// Synchronized wrapper serializes writes from concurrent firings.
        /// </summary>
        readonly Hashtable mValuesFromKey = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Instances whose event currently carries mEventHandler. A null entry stands for a static
		/// event attached with no target.
		/// </summary>
		readonly ArrayList mAttachedInstances = new ArrayList();
        /// <summary>
        /// Per-execution key, lists the names written through SetDataValue during the current
        /// firing. ProcessEvent copies these names back into the EventArgs object.
        /// </summary>
        readonly Hashtable mValuesChangedFromKey = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// Set when disposing starts. From then on ProcessEvent returns at once, and exceptions
		/// raised by teardown are logged rather than rethrown.
		/// </summary>
		bool mDisposing;
		bool mForceOnNewThread;

		IExecutionTracker mExecutionTracker;
		IMemberChangeService mMemberChangeService;
		IProxyObject mEventProxy;
		IList<TypeProxy> mTypeProxies = new List<TypeProxy>();

		public event ExecutionEventHandler Raised;
		public event EventHandler EventReceived;

		public ConnectableEvent()
		{
			this.RequiresExecution = false;
		}

		/// <summary>
		/// The teardown order mirrors Initialize: direct instance subscriptions first, then proxy
		/// watchers, member-change and tracker subscriptions, and finally the remote proxy.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			mDisposing = disposing;
			if (disposing)
			{
                // Takes a snapshot because DetachFromInstanceEvent removes entries from
                // mAttachedInstances, which would break enumeration of the live list. Null entries
                // are skipped because DetachFromInstanceEvent throws on null; the Clear below
                // still drops them.
                object[] instancesToDetachFrom = this.mAttachedInstances.ToArray();
                foreach (object attachedInstance in instancesToDetachFrom)
                {
                    if (attachedInstance != null)
                    {
                        (this as ConnectableEvent).DetachFromInstanceEvent(attachedInstance);
                    }
                }
                this.mAttachedInstances.Clear();
				foreach (TypeProxy typeProxy in this.mTypeProxies)
				{
					typeProxy.InstanceChanged -= this.TypeProxy_InstanceChanged;
				}
				this.mTypeProxies.Clear();
                if (this.mMemberChangeService != null)
                {
                    this.mMemberChangeService.MemberRenamed -= mMemberChangeService_MemberRenamed;
                    this.mMemberChangeService.MemberChanged -= mMemberChangeService_MemberChanged;
                }
                if (this.mExecutionTracker != null)
                {
                    this.mExecutionTracker.SessionCompleted -= this.mExecutionTracker_SessionCompleted;
                }
                if (mEventProxy != null)
                {
                    // mEventProxy is only assigned after mPrimaryEventInfo is known to be
                    // non-null, so the event name can be read here.
                    mEventProxy.UnsubscribeFromEvent(this.mPrimaryEventInfo.Name);
                    mEventProxy.EventFired -= Proxy_EventFired;
                    mEventProxy = null;
                }
			}
			base.Dispose(disposing);
		}

        [Browsable(false)]
        public EventInfo Event
        {
            get { return mPrimaryEventInfo; }
        }

		[Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.MARSHAL_BY_VALUE)]
		public override bool BoundToInstance
		{
			// True only when the base is bound and every id in OtherEventSourceIds resolves to a
			// component. With an empty list this reduces to the base result.
			get
			{
				if (!base.BoundToInstance)
				{
					return false;
				}
				if (mOtherEventSourceIds.Count > 0)
				{
					foreach (string sourceId in mOtherEventSourceIds)
					{
                        IComponent instance = ConnectableHost.GetComponentIndexService(this).GetInstance(new ComponentIdentity(sourceId));
						if (instance == null)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		#region Event Helper
		public override string MemberDetails
		{
			get
			{
				// The setter stores the raw text while the getter appends a suffix, so setting
				// "Click" reads back as "Click Event".
				return base.MemberDetails + " Event";
			}
			set
			{
				base.MemberDetails = value;
			}
		}
		public override string DisplayName
		{
			get
			{
				// Example: an event Changed declared on interface IWatcher shows as
				// "Watcher.Changed". An interface whose name lacks a leading 'I', or any class,
				// gives InstanceName + "." + event name.
				if (mPrimaryEventInfo == null || mPrimaryEventInfo.DeclaringType == null)
				{
					return "null";
				}
				if (String.IsNullOrEmpty(mPrimaryEventInfo.DeclaringType.Name))
				{
					return "null";
				}
				if (mPrimaryEventInfo.DeclaringType.IsInterface)
				{
					if (mPrimaryEventInfo.DeclaringType.Name[0].Equals('I'))
					{
						return mPrimaryEventInfo.DeclaringType.Name.Substring(1) + "." + mPrimaryEventInfo.Name;
					}
				}
				return InstanceName + "." + mPrimaryEventInfo.Name;
			}
		}
		/// <summary>
		/// These three names are filled in at the end of Initialize and are copied into log
		/// messages. mEventName is also the event name passed to IDynamicEventArgProvider and used
		/// by GetPlaybackDescription.
		/// </summary>
		string mEventName = "(not assigned)";
		string mCompName = "(not assigned)";

		string mAutomationName = "(not assigned)";
		#endregion

        private List<string> mOtherEventSourceIds = new List<string>();
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [MemberVisibility(MemberVisibilityLevel.MARSHAL_BY_VALUE)]
        public List<string> OtherEventSourceIds
        {
            get { return mOtherEventSourceIds; }
            // Copies into the existing list instead of replacing it, so a list obtained earlier
            // from the getter stays current. A null value throws in the foreach before any change
            // event is raised.
            set
            {
                mOtherEventSourceIds.Clear();
                foreach (string sourceId in value)
                {
                    mOtherEventSourceIds.Add(sourceId);
                }
                if (EventSourcesChanged != null)
                {
                    EventSourcesChanged(this, new ComponentIdDictionaryEventArgs(this.InstanceUniqueId, this.GetType()));
                }
            }
        }
        public event EventHandler<ComponentIdDictionaryEventArgs> EventSourcesChanged;

        public override void ApplyTypeCast(string memberName, Type newType)
        {
            // Casts are stored on the first member prototype. Removing any old entry before adding
            // keeps entries made here unique per name, which the SingleOrDefault in
            // GetCastTypeName relies on.
            if (string.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException("memberName");
            }

            mMemberPrototypes[0].ChildPropertyCastTypes.RemoveAll(c => c.MemberName == memberName);
            ChildMemberCastInfo castInfo = new ChildMemberCastInfo { MemberName = memberName, CastTypeName = newType.AssemblyQualifiedName };
            mMemberPrototypes[0].ChildPropertyCastTypes.Add(castInfo);
        }

        public override void RemoveTypeCast(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException("memberName");
            }
            mMemberPrototypes[0].ChildPropertyCastTypes.RemoveAll(c => c.MemberName == memberName);
        }

        public override string GetCastTypeName(string memberName)
        {
            if (string.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException("memberName");
            }
            // Returns null when no cast is recorded for the name.
            var settings = mMemberPrototypes[0].ChildPropertyCastTypes.SingleOrDefault(c => c.MemberName == memberName);
            if (settings != null)
            {
                return settings.CastTypeName;
            }
            return null;
        }

		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			// The order of steps matters: the signature is checked before the sender property is
			// built, mEventArgParamInfo is set before CreateEventArgFittings reads it, and
			// mEventHandler exists before any attach call uses it.
			base.Initialize(serviceProvider, initialCreate);
            // In build mode nothing is resolved, subscribed or attached.
            if (this.Site is RaltaRix.Design.ComponentSite && (this.Site as RaltaRix.Design.ComponentSite).BuildMode)
            {
                return;
            }


			this.mPrimaryEventInfo = this.MemberInfo as EventInfo;

			if (this.mPrimaryEventInfo == null)
			{
                return;
			}

			// Outside design mode an execution tracker is mandatory, because ProcessEvent
			// registers every execution with it.
			if (!this.Site.DesignMode)
			{
				this.mExecutionTracker = serviceProvider.GetService(typeof(IExecutionTracker)) as IExecutionTracker;
				if (this.mExecutionTracker == null)
				{
				    throw new ServiceNotAvailableException(typeof(IExecutionTracker));
				}
				// Removing before adding keeps exactly one subscription if Initialize runs more
				// than once.
				this.mExecutionTracker.SessionCompleted -= this.mExecutionTracker_SessionCompleted;
				this.mExecutionTracker.SessionCompleted += this.mExecutionTracker_SessionCompleted;

                // Searches inherited attributes too. Without the attribute, events run on the
                // raising thread.
                ForceOnNewThreadAttribute forceAttribute = System.Attribute.GetCustomAttribute(this.mPrimaryEventInfo, typeof(ForceOnNewThreadAttribute), true) as ForceOnNewThreadAttribute;

				if (forceAttribute != null)
				{
					this.mForceOnNewThread = forceAttribute.UseNewThread;
				}
			}

            // Lets ids of removed components drop out of OtherEventSourceIds.
            ConnectableHost.GetComponentIndexService(this).ComponentRemoved += ComponentChangeService_ComponentRemoved;

			mEventInfoDictionary.Add(this.mPrimaryEventInfo.DeclaringType, this.mPrimaryEventInfo);
            if (this.ClonedInstanceBroker != null)
            {
                this.ClonedInstanceBroker.RegisterConnectableEvent(this);
            }

			Type eventType = EventInfoHelper.GetEventHandlerType(this.mPrimaryEventInfo);
			MethodInfo methodInfo = eventType.GetMethod("Invoke");
			ParameterInfo[] invokeParams = methodInfo.GetParameters();
			EventInfo eventArgs = this.GetType().GetEvent("Raised", BindingFlags.Instance | BindingFlags.Public);
			this.HeaderFittings.Add(new ExecutionFitting(HierarchyHelper.GetMemberDisplayName(this.mPrimaryEventInfo), this.InstanceUniqueId, null, this.UniqueId, eventArgs, serviceProvider));
			// Accepts handlers such as (object sender, CancelEventArgs e): two parameters, the
			// second assignable to EventArgs. A single-parameter delegate throws here.
			if (invokeParams.Length != 2 || !typeof(EventArgs).IsAssignableFrom(invokeParams[1].ParameterType))
			{
				throw new System.ApplicationException("Non-standard Event signature.");
			}

			// The sender property takes the delegate's first parameter name and declared type. Its
			// fitting is body fitting 0, which CreateEventArgFittings never removes.
			this.mSenderPropInfo = this.DynamicMembers.AddProperty(invokeParams[0].Name, invokeParams[0].ParameterType, true, false);
            this.mSenderPropInfo.IsSerializable = false;
			this.BodyFittings.Add(new DataFitting(UniqueId, this.mSenderPropInfo, serviceProvider));

			this.mEventArgParamInfo = invokeParams[1];
			this.CreateEventArgFittings();

			// Only sources that supply dynamic EventArgs properties subscribe to member changes,
			// since only those properties can change after start.
			object instance = ConnectableHost.GetBaseInstance(this, null);
			if (instance is IDynamicEventArgProvider)
			{
                this.mMemberChangeService = this.mServiceProvider.GetService(typeof(IMemberChangeService)) as IMemberChangeService;
				if (this.mMemberChangeService != null)
				{
                    this.mMemberChangeService.MemberRenamed += mMemberChangeService_MemberRenamed;
                    this.mMemberChangeService.MemberChanged += mMemberChangeService_MemberChanged;
				}
			}

			// GenericEventReceived is protected, hence the NonPublic lookup. CreateDelegate relies
			// on parameter contravariance: a handler declared with a derived EventArgs can bind to
			// a method taking EventArgs.
			MethodInfo method = this.GetType().GetMethod("GenericEventReceived", BindingFlags.Instance | BindingFlags.NonPublic);

			Type handlerType = EventInfoHelper.GetEventHandlerType(this.mPrimaryEventInfo);
			this.mEventHandler = Delegate.CreateDelegate(handlerType, this, method);

			// Marks only the first key info whose clone context is this instance as upstream.
			foreach (KeyInfo keyInfo in this.KeyInfos)
			{
				if (keyInfo.CloneContextId == this.InstanceUniqueId)
				{
					keyInfo.SetUpstream = true;
					break;
				}
			}
            // The primary source takes one of three paths. A remote IProxyObject gets a
            // subscription by event name, a TypeProxy is watched for instance swaps, and anything
            // else, including null for a static event, is attached directly.
            object primaryEventSource = this.GetInstance(null);
            IProxyObject ipo = primaryEventSource as IProxyObject;
            if (ipo != null)
            {
                mEventProxy = ipo;
                this.mEventProxy.SubscribeToEvent(mPrimaryEventInfo.Name);
                this.mEventProxy.EventFired += Proxy_EventFired;
            }
            else
            {
                TypeProxy primaryTypeProxy = primaryEventSource as TypeProxy;
                if (primaryTypeProxy == null)
                {
                    this.AttachToInstanceEvent(primaryEventSource);
                }
                else
                {
                    this.mTypeProxies.Add(primaryTypeProxy);
                    primaryTypeProxy.InstanceChanged += TypeProxy_InstanceChanged;
                }
            }
            
			// Ids that do not resolve are skipped here; BoundToInstance reports false for them.
			foreach (string sourceId in this.mOtherEventSourceIds)
			{
                IComponent otherEventSource = ConnectableHost.GetComponentIndexService(this).GetInstance(new ComponentIdentity(sourceId));

				if (otherEventSource != null)
				{
					TypeProxy otherTypeProxy = otherEventSource as TypeProxy;
					if (otherTypeProxy == null)
					{
						this.AttachToInstanceEvent(otherEventSource);
					}
					else
					{
						this.mTypeProxies.Add(otherTypeProxy);
						otherTypeProxy.InstanceChanged += new ProxyInstanceChangedEventHandler(this.TypeProxy_InstanceChanged);
					}
				}
			}

            if (this.Automator != null)
            {
                this.mAutomationName = this.Automator.Name;
            }
            else
            {
                this.mAutomationName = "<EMPTY AUTX NAME>";
            }

            if (Site != null)
            {
                this.mCompName = Site.Name;
            }
            else
            {
                this.mCompName = "<EMPTY COMP NAME>";
            }

            if (this.mPrimaryEventInfo != null)
            {
                this.mEventName = this.mPrimaryEventInfo.Name;
            }
            else
            {
                this.mEventName = "<EMPTY EVENT NAME>";
            }
		}

        private void Proxy_EventFired(object sender, RemoteEventArgs e)
        {
            // The remote arguments are discarded. ProcessEvent receives a null sender, which
            // triggers its null-sender warning, and EventArgs.Empty as the source of argument
            // values.
            GenericEventReceived(null, EventArgs.Empty);
        }

        void ComponentChangeService_ComponentRemoved(object sender, ComponentIdDictionaryEventArgs e)
        {
            // Concatenating with "" turns the id into a string, and a null id into "", to match
            // the stored string ids.
            string cid = e.ComponentId + "";
            if (this.mOtherEventSourceIds.Contains(cid))
            {
                this.mOtherEventSourceIds.Remove(cid);
                if (EventSourcesChanged != null)
                {
                    EventSourcesChanged(this, new ComponentIdDictionaryEventArgs(this.InstanceUniqueId, this.GetType()));
                }
            }
        }

		#region EventArg Fittings

		/// <summary>
		/// Rebuilds the argument properties from scratch. It removes the previous dynamic
		/// properties by their EventArgs names, clears both maps, and removes body fittings from
		/// the end down to index 1, keeping the sender at index 0. Going backwards keeps the
		/// remaining indices valid while removing.
		/// </summary>
		protected void CreateEventArgFittings()
		{
            foreach (string propName in this.mArgPropInfoFromName.Keys)
            {
                this.mDynamicMembers.RemoveProperty(propName);
            }
            this.mPropInfoFromName.Clear();
            this.mArgPropInfoFromName.Clear();
			for (int i = this.BodyFittings.Count - 1; i > 0; i--)
			{
				this.BodyFittings.Remove(i);
			}

			// Uses the declared parameter type, so properties found only on a runtime subclass are
			// not exposed. Example: CancelEventArgs contributes Cancel as fitting 1.
			List<PropertyInfo> propertyInfos = new List<PropertyInfo>(this.mEventArgParamInfo.ParameterType.GetProperties(BindingFlags.Public | BindingFlags.Instance));

            IDynamicEventArgProvider eventProvider = ConnectableHost.GetBaseInstance(this, null) as IDynamicEventArgProvider;
			if (eventProvider != null)
			{
				// Provider properties are appended after the reflected ones and get fittings in
				// that order.
				propertyInfos.AddRange(eventProvider.GetEventArgPropertyInfos(this.mPrimaryEventInfo.Name).Cast<PropertyInfo>());
			}

			foreach (PropertyInfo propertyInfo in propertyInfos)
			{
				DynamicPropertyInfo newPropertyInfo = this.DynamicMembers.AddProperty(propertyInfo);
                newPropertyInfo.IsSerializable = false;
                this.mPropInfoFromName[newPropertyInfo.Name] = newPropertyInfo;
                this.mArgPropInfoFromName[propertyInfo.Name] = propertyInfo;
				this.BodyFittings.Add(new DataFitting(this.UniqueId, newPropertyInfo, this.mServiceProvider));
			} 
		}
		#endregion

		#region IConnectableEvent Members

		protected virtual ExecutionEventArgs CreateExecutionArgs(KeyContainer keyContainer, EventArgs eventArgs, out LocalStack stack)
		{
			// Each firing that arrives without execution arguments gets a fresh local stack for
			// its automator.
			stack = new LocalStack(this.Automator);
			return new ExecutionEventArgs(keyContainer, stack, null, eventArgs, false, true);
		}

		protected virtual void ProcessEvent(object sender, EventArgs args)
		{
			this.ProcessEvent(sender, args, null);
		}

		protected virtual void ProcessEvent(object sender, EventArgs args, ExecutionEventArgs executionArgs)
		{
            // Copied before the try block so the catch handler can log them.
            string autName = this.mAutomationName;
            string compName = this.mCompName;
            string evtName = this.mEventName;
            try
            {
                if (this.mDisposing)
                {
                    return;
                }

                if (EventReceived != null)
                {
                    EventReceived(this, EventArgs.Empty);
                }

                // Set up the Key going in as well as a hastable holding our output values.

                KeyContainer keyContainer = new KeyContainer(this.ClonedInstanceBroker);
                Hashtable outputValues = new Hashtable();

                if (sender == null)
                {
                    Diagnostic.TraceWarning(TraceCategory.AUTOMATION, this.Automator, ConnectableHost.GetBaseInstance(this, null), DisplayName + ": Received event will null sender.  May not be able to reconcile correct Cloned Context.");
                }

                // With a clone context, the loop walks from the sender up through its clone
                // parents. It records each level's key so GetKey can find the key for this event's
                // context. The walk ends when no parent is returned; a sender with no key throws.
                if (CloneContextId != ComponentIdentity.Empty)
                {
                    IComponent curSender = sender as IComponent;
                    if (curSender == null)
                    {
                        throw new NullReferenceException("Sender must be an IComponent.");
                    }
                    while (curSender != null)
                    {
                        Guid cloneKey = this.ClonedInstanceBroker.GetKey(curSender);
                        if (cloneKey == Guid.Empty)
                        {
                            throw new ApplicationException("Could not get Key from ClonedInstanceBroker for: " + curSender.Site.Name);
                        }
                        keyContainer.SetKeyForContextId(cloneKey);
                        curSender = this.ClonedInstanceBroker.GetClonedInstanceParent(cloneKey);
                    }
                }

                IDynamicEventArgProvider eventProvider = ConnectableHost.GetBaseInstance(this, null) as IDynamicEventArgProvider;

                // The sender is stored under its parameter name, for example "sender", next to the
                // argument values.
                outputValues.Add(this.mSenderPropInfo.Name, sender);

                foreach (DynamicPropertyInfo propInfo in this.mPropInfoFromName.Values)
                {
                    PropertyInfo arg = (PropertyInfo)this.mArgPropInfoFromName[propInfo.Name];
                    if (arg == null)
                    {
                        throw new NullReferenceException("Could not find a property on the EventArg object named: " + propInfo.Name);
                    }

                    object propVal;
                    // Provider-backed properties are read through the provider. Other properties
                    // are read by reflection from the args object.
                    if (eventProvider != null && eventProvider.SupportsEventArgProperty(this.mEventName, propInfo.Name))
                    {
                        propVal = eventProvider.GetEventArgPropertyValue(this.mEventName, propInfo.Name, args);
                    }
                    else
                    {
                        propVal = SafeInvokeHelper.GetPropertyValue(args, arg);
                    }
                    outputValues.Add(propInfo.Name, propVal);
                }

                LocalStack tmpstack = null;

                // Setting up the ExecutionArgs (if we need to)
                if (executionArgs == null)
                {
                    executionArgs = this.CreateExecutionArgs(keyContainer, args, out tmpstack);
                }

                object key = GetKey(executionArgs);

                // A repeated key overwrites the earlier values. The change list is reused but
                // cleared so names from a previous firing are not written back.
                this.mValuesFromKey[key] = outputValues;
                System.Collections.ArrayList arrOfUpdatedOutputArgs = this.mValuesChangedFromKey[key] as ArrayList;
                if (arrOfUpdatedOutputArgs == null)
                {
                    arrOfUpdatedOutputArgs = new ArrayList();
                    this.mValuesChangedFromKey[key] = arrOfUpdatedOutputArgs;
                }
                else
                {
                    arrOfUpdatedOutputArgs.Clear();
                }

                // Registering lets the tracker's session completion clear the unkeyed values
                // later. UnregisterArgs runs in the finally block even when a step throws.
                this.mExecutionTracker.RegisterExecution(args, executionArgs.SessionId);
                this.mExecutionTracker.RegisterArgs(executionArgs);

                try
                {
                    // Order matters: linked members get the values before Raised handlers run, and
                    // the values are pulled back only after those handlers finish.
                    ConnectableHost.PushValues(this, outputValues, executionArgs);

                    try
                    {
                        this.FireRaised(executionArgs);
                    }
                    catch (NullReferenceException nullReferenceException)
                    {
                        // During disposal a NullReferenceException from the handlers is logged and
                        // the rest of processing is skipped.
                        if (!this.mDisposing)
                        {
                            throw;
                        }
                        Diagnostic.TraceInfo(TraceCategory.AUTOMATION, "ConnectableEvent caught NullReferenceException after disposed.  This may be ok.");
                        Diagnostic.PublishException(nullReferenceException, null);
                        return;
                    }
                    

                    // Reset our hashtable.  We pull all of the linked in InOut's back out.
                    // for every one that we pull back out, we need to push its value back into
                    // the args object if it is one of our updated output values.

                    Hashtable newOutputValues = ConnectableHost.PullData(this, executionArgs, true);

                    foreach (string outputName in newOutputValues.Keys)
                    {
                        SetDataValue(outputName, newOutputValues[outputName], executionArgs);
                    }

                    // Names with no EventArgs property, such as the sender, are stored only. A
                    // name listed twice is simply written twice with the same current value.
                    foreach (string outputName in arrOfUpdatedOutputArgs)
                    {
                        object value = GetDataValue(outputName, executionArgs);
                        PropertyInfo argProp = this.mArgPropInfoFromName[outputName] as PropertyInfo;
                        if (argProp != null)
                        {
                            if (eventProvider != null && eventProvider.SupportsEventArgProperty(this.mEventName, argProp.Name))
                            {
                                eventProvider.SetEventArgPropertyValue(this.mEventName, argProp.Name, value, args);

                            }
                            else
                            {
                                argProp.SetValue(args, value, null);
                            }
                        }
                    }

                    // Decision links run after the write-back, so they see the updated EventArgs
                    // values.
                    ICollection<EventLink> links = ConnectableHost.GetDecisionLinksToFire(this, executionArgs);

                    if (links != null)
                    {
                        foreach (EventLink link in links)
                        {
                            link.Execute(this, executionArgs);
                        }
                    }
                }
                finally
                {
                    this.mExecutionTracker.UnregisterArgs(executionArgs);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are suppressed while disposing, while unsited, or while the runtime
                // is stopping or stopped. Outside those cases a NullReferenceException is logged,
                // and any other exception is rethrown to whoever raised the event.
                Torrovio.RaltaRix.Services.IRuntimeStatusService runtimeStatusService = this.mRuntimeStatusService;
                Torrovio.RaltaRix.Services.RuntimeStatus status = runtimeStatusService.GetStatus();
                bool isStateTransition = this.mDisposing 
                                        || this.Site == null
                                        || status == Torrovio.RaltaRix.Services.RuntimeStatus.Stopping
                                        || status == Torrovio.RaltaRix.Services.RuntimeStatus.Stopped;

                
                if (isStateTransition)
                {
                    Diagnostic.TraceWarning(TraceCategory.AUTOMATION, this,
                                string.Format("AutomationName: '{0}' CompName: '{1}' EventName: '{2}'. Exception was thrown while stopping project.  Suppressed for clean shut down.",
                                        autName, compName, evtName));
                   Diagnostic.PublishException(ex, null);
                }
                else if (ex is NullReferenceException)
                {
                    Diagnostic.TraceWarning(TraceCategory.AUTOMATION, this.Automator, this,
                                string.Format("NullReference exception thrown in ProcessEvent, msg={0}.  AutomationName: '{1}' CompName: '{2}' EventName: '{3}'",
                                ex.Message,
                                autName, compName, evtName));
                    Diagnostic.PublishException(ex, null);
                }
                else
                {
                    throw;
                }
                
            }
		}

		// The values of an event fired without a clone context are kept until its session
		// completes, as links that run asynchronously may still read them.
		private void mExecutionTracker_SessionCompleted(object sender, SessionEventArgs args)
		{
			if (CloneContextId != ComponentIdentity.Empty || args.ExecutionArgs == null)
			{
				return;
			}
			// Must produce the same key as GetKey's no-context branch, the hash of InnerMostArgs,
			// or the values would never be removed.
			object key = args.ExecutionArgs.InnerMostArgs.GetHashCode();
			this.mValuesFromKey.Remove(key);
			this.mValuesChangedFromKey.Remove(key);
		}

		protected void GenericEventReceived(object sender, EventArgs args)
		{
            // Runtime links are connected before each firing is processed.
            ConnectableHost.ConnectRuntimeLinks(this);

			if (this.mForceOnNewThread)
			{
                // With the attribute set, processing is handed to AsyncHelper.FireAndWait instead
                // of running on the caller's thread.
                AsyncHelper.FireAndWait(new EventHandler(this.ProcessEvent), sender, args);
				return;
			}
			this.ProcessEvent(sender, args);
		}

		protected void FireRaised(ExecutionEventArgs e)
		{
			if (this.Raised != null)
			{
				// The sender passed to Raised handlers is the current base instance, not the
				// object that raised the .NET event.
				this.Raised(this.GetInstance(null), e);
			}
		}

		#endregion

		void TypeProxy_InstanceChanged(object sender, ProxyInstanceChangedEventArgs args)
		{
			// A null NewInstance goes to AttachToInstanceEvent(null), which attaches through the
			// primary event with no target.
			if (args.OldInstance != null)
			{
				this.DetachFromInstanceEvent(args.OldInstance);
			}
			this.AttachToInstanceEvent(args.NewInstance);
		}

		#region IMemberChangeService Handlers

        void mMemberChangeService_MemberRenamed(object sender, MemberRenameEventArgs e)
		{
			// Only event renames on this same instance are handled. Only the first body fitting
			// whose in or out member carries the old name is updated before returning.
			if (e.MemberInfo.MemberType != MemberTypes.Event)
			{
				return;
			}

			if (e.InstanceUniqueId != this.InstanceUniqueId)
			{
				return;
			}

			foreach (BaseFitting fitting in this.BodyFittings)
			{
				bool renamed = false;
				
				if (fitting.InMember != null && fitting.InMember.Name == e.OldName)
				{
					fitting.InMember = e.MemberInfo;
					renamed = true;
				}
				
				if (fitting.OutMember != null && fitting.OutMember.Name == e.OldName)
				{
					fitting.OutMember = e.MemberInfo;
					renamed = true;
				}
				if (renamed)
				{
					// The member infos and prototypes are rebuilt before the rename is announced,
					// so listeners see the new member.
					ConnectableHost.SetMemberInfos(this, new MemberInfo[] {e.MemberInfo});
					this.BuildMemberPrototypes();

					fitting.DisplayName = e.NewName;

					this.FireFittingRenamed(fitting, e.OldName, e.NewName);
					return;
				}
			}
		}

		void mMemberChangeService_MemberChanged(object sender, MemberEventArgs memberEventArgs)
		{
			// Reacts only to a change of this instance's own event, matched by name. It then swaps
			// in the new member info and rebuilds the argument fittings, for example after a
			// provider adds a property.
			if (this.MemberInfo == null)
			{
				return;
			}

			if (memberEventArgs.InstanceUniqueId != this.InstanceUniqueId)
			{
				return;
			}

			if (memberEventArgs.MemberInfo.MemberType != MemberTypes.Event)
			{
				return;
			}

			if (memberEventArgs.MemberInfo.Name != this.MemberInfo.Name)
			{
				return;
			}

			this.MemberInfos[0] = memberEventArgs.MemberInfo;
			this.CreateEventArgFittings();

			FireFittingsChanged();
		}

		#endregion

		private object GetKey(ExecutionEventArgs executionArgs)
		{         
            // Without a clone context the key is the boxed hash code of InnerMostArgs. With one,
            // it is the key ProcessEvent recorded for CloneContextId in the key container.
            if (CloneContextId == ComponentIdentity.Empty)
            {
                Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, this, nameof(ConnectableEvent) + ".GetKey returning [" + executionArgs.InnerMostArgs.GetHashCode() + "]");
                return executionArgs.InnerMostArgs.GetHashCode();
            }
            return executionArgs.KeyContainer.GetKeyForContextId(CloneContextId);
		}

		#region IAttach to Object

		public void AttachToInstanceEvent(object instance)
		{
			// Does nothing in design mode, for TypeProxy objects, or for an instance that is
			// already attached (ArrayList.Contains compares with Equals).
			if (this.DesignMode)
			{
				return;
			}

			if (instance is TypeProxy)
			{
				return;
			}

			if (this.mAttachedInstances.Contains(instance))
			{
				Diagnostic.TraceInfo(TraceCategory.AUTOMATION, (IDesignComponent)this.Automator, ConnectableHost.GetBaseInstance(this, null), DisplayName + ": Already attached to event for this instance.");
				return;
			}
			// A null instance means a static event, attached through the primary event info.
			if (instance == null)
			{
                IDynamicEventInfo dynamicEventInfo = mPrimaryEventInfo as IDynamicEventInfo;
                if (dynamicEventInfo != null)
                {
                    dynamicEventInfo.AddEventHandler(instance, this.mEventHandler);
                }
                else
                {
                    this.mPrimaryEventInfo.AddEventHandler(instance, this.mEventHandler);
                }
			}
			else
			{
				EventInfo instanceEventInfo;
				// Lookup is by runtime type, so every instance of one type shares a single cached
				// EventInfo. Where an event info implements IDynamicEventInfo, its own add method
				// is used instead of reflection.
				if (this.mEventInfoDictionary.TryGetValue(instance.GetType(), out instanceEventInfo))
				{
                    IDynamicEventInfo dynamicEventInfo = instanceEventInfo as IDynamicEventInfo;
                    if (dynamicEventInfo != null)
                    {
                        dynamicEventInfo.AddEventHandler(instance, this.mEventHandler);
                    }
                    else
                    {
                        instanceEventInfo?.AddEventHandler(instance, this.mEventHandler);
                    }
				}
				else
				{
					IMemberService memberService = ((IServiceProvider)this.Site).GetService<IMemberService>(true);
					EventInfo eventInfo = memberService.GetEvent(this.mPrimaryEventInfo.Name, instance);

                    if (eventInfo != null)
                    {
                        IDynamicEventInfo dynamicEventInfo = eventInfo as IDynamicEventInfo;
                        if (dynamicEventInfo != null)
                        {
                            dynamicEventInfo.AddEventHandler(instance, this.mEventHandler);

                        }
                        else
                        {
                            eventInfo.AddEventHandler(instance, this.mEventHandler);
                        }
                    }
					
					// A null result is cached too, so later instances of that type skip the lookup
					// and get no handler.
					this.mEventInfoDictionary.Add(instance.GetType(), eventInfo);
				}
			}
			this.mAttachedInstances.Add(instance);
		}

		public void DetachFromInstanceEvent(object instance)
		{
			if (this.DesignMode)
			{
				return;
			}
            // Unlike attaching, detaching also does nothing in build mode.
            if (this.Site is RaltaRix.Design.ComponentSite && (this.Site as RaltaRix.Design.ComponentSite).BuildMode)
            {
                return;
            }

			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}

			if (instance is TypeProxy)
			{
				return;
			}

			EventInfo instanceEventInfo;
			// Types that were never resolved are only removed from the list, with no handler
			// removal.
			if (this.mEventInfoDictionary.TryGetValue(instance.GetType(), out instanceEventInfo))
			{
                IDynamicEventInfo dynamicEventInfo = instanceEventInfo as IDynamicEventInfo;
                if (dynamicEventInfo != null)
                {
                    dynamicEventInfo.RemoveEventHandler(instance, this.mEventHandler);
                }
                else
                {
                    instanceEventInfo?.RemoveEventHandler(instance, this.mEventHandler);
                }
			}
			this.mAttachedInstances.Remove(instance);
		}

		#endregion

		#region IConnectableCore Members

		[MemberVisibility(MemberVisibilityLevel.MARSHAL_BY_VALUE)]
		public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
		{
            return GetDataValue(outputName, executionArgs, watchEvaluation: false);
		}

        [MemberVisibility(MemberVisibilityLevel.MARSHAL_BY_VALUE)]
        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation)
        {
            // Throws KeyException when no values exist for the key, for example when reading
            // before the event is processed or after its session cleanup. An unknown name returns
            // null.
            object key = GetKey(executionArgs);
            Hashtable outputValues = mValuesFromKey[key] as Hashtable;
            if (outputValues == null)
            {
                string message = "Trying to get an EventArg value for a key that has not been processed.  Event: {0}.{1} Key: {2}.";
                message = string.Format(message, this.InstanceName, this.mPrimaryEventInfo.Name, key);
                throw new KeyException(message, this.CloneContextId, key);
            }
            RaltaRix.Diagnostics.Diagnostic.TraceVerbose(RaltaRix.Diagnostics.TraceCategory.AUTOMATION, this, nameof(ConnectableEvent) + ".GetDataValue [" + outputName + "] returning [" + outputValues[outputName] + "]");

            return outputValues[outputName];
        }

        [MemberVisibility(MemberVisibilityLevel.MARSHAL_BY_VALUE)]
        public override string GetPlaybackDescription(bool eventLink)
        {
            return InstanceName + "." + mEventName;
        }

        public override void SetDataValue(string inputName, object value, ExecutionEventArgs executionArgs)
		{

            // Both per-key tables must already exist; only ProcessEvent creates them. The name is
            // appended even when it is already listed.
            object key = GetKey(executionArgs);
            Hashtable outputValues = mValuesFromKey[key] as Hashtable;
            if (outputValues == null)
            {
                string message = "Trying to set EventArg value for a key that has not been processed.  Event: {0}.{1} Key: {2}.";
                message = string.Format(message, this.InstanceName, this.mPrimaryEventInfo.Name, key);
                throw new KeyException(message, this.CloneContextId, key);
            }

            ArrayList arrOfUpdatedOutputArgs = mValuesChangedFromKey[key] as ArrayList;
            if (arrOfUpdatedOutputArgs == null)
            {
                string message = "Trying to set EventArg valuesChange for a key that has not been processed.  Event: {0}.{1} Key: {2}.";
                message = string.Format(message, this.InstanceName, this.mPrimaryEventInfo.Name, key);
                throw new KeyException(message, this.CloneContextId, key);
            }
            outputValues[inputName] = value;
            arrOfUpdatedOutputArgs.Add(inputName);
		}

		#endregion

		[ToolboxItem(false)]
		public static bool IsStandardEvent(EventInfo eventInfo)
		{
			if (eventInfo == null)
			{
				throw new ArgumentNullException("eventInfo");
			}
			// The same test Initialize applies, but it returns false instead of throwing. A null
			// event throws.
			Type eventType = EventInfoHelper.GetEventHandlerType(eventInfo);
			MethodInfo methodInfo = eventType.GetMethod("Invoke");
			System.Reflection.ParameterInfo[] invokeParams = methodInfo.GetParameters();
			if (invokeParams.Length != 2 || !typeof(EventArgs).IsAssignableFrom(invokeParams[1].ParameterType))
			{
				return false;
			}
			return true;
		}

		public override void ReplaceMemberInfos(MemberInfo[] memberInfos)
		{
			base.ReplaceMemberInfos(memberInfos);

			// Header fitting 0 is the event fitting added in Initialize and takes the new member's
			// name.
			this.HeaderFittings[0].DisplayName = memberInfos[0].Name;

			this.FireFittingsChanged();
		}

		public override void PostContainerAdd()
		{
		}

        /// <summary>
        /// The handler's second Invoke parameter, set in Initialize before CreateEventArgFittings
        /// reads its type.
        /// </summary>
        private ParameterInfo mEventArgParamInfo;
    }		
}
