/*
 * Publishes start methods for one named activity and forwards them to the interaction host, which
 * runs the activity against an interaction key. GetStartMethods builds the method signatures from
 * the control's dynamic properties. InvokeMethod matches the requested method name against the
 * same constants and calls StartActivity or StartActivityNow on the host. Once deserialization
 * finishes, the control subscribes to the host's activity events, re-raises only those whose
 * activity name and type match its own, and uses the post-completed event to release callers
 * blocked in the wait variants. Those callers are tracked in a dictionary keyed by work item id
 * and guarded by one lock. Property reads and writes go to the host's values for the current
 * activity.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Automation;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using System.Reflection;
using RaltaRix.Reflection;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel.Design;
using System.ComponentModel;
using RaltaRix.DynamicMembers;
using RaltaRix.Diagnostics;

namespace RaltaRix.Interactions.Controls
{
	/// <summary>
	/// A control that manages the current activity in an interaction on behalf of an automator
	/// </summary>
    [Scope(ConnectableScope.Global, true)]
    [System.Drawing.ToolboxBitmap(typeof(Activity), "Activity.bmp")]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", System.ComponentModel.ToolboxItemFilterType.Require)]
    public class Activity : BaseActivity, IBeforeRaiseEvent
    {
		#region Constants

        /// <summary>
        /// These names are published by GetStartMethods and compared by plain string equality in
        /// InvokeMethod, so a rename must stay consistent in both places.
        /// </summary>
        private const string START_ACTIVITY_METHOD = "StartActivity";
        private const string START_ACTIVITY_FOR_KEY_METHOD = "StartActivityForKey";
        private const string START_ACTIVITY_NOW_METHOD = "StartActivityNow";
        private const string START_ACTIVITY_NOW_FOR_KEY_METHOD = "StartActivityNowForKey";
        private const string START_METHOD = "Start";
        private const string START_NOW_METHOD = "StartNow";
        private const string START_AND_WAIT_METHOD = "StartAndWait";
        private const string START_NOW_AND_WAIT_METHOD = "StartNowAndWait";

        /// <summary>
        /// Parameter names used in the published signatures; the key parameter always sits at
        /// ordinal 0 in the keyed signatures.
        /// </summary>
        private const string INTERACTION_KEY_PARAM = "interactionKey";
        private const string MAX_EXECUTION_TIME = "maxExecutionTime";

        /// <summary>
        /// Thrown by InvokeMethod and the property accessors whenever mInteractionHost is null.
        /// </summary>
        private const string NO_INTERACTION_HOST_ERROR = "Do not have a reference to InteractionHost";

        /// <summary>
        /// The event handler method that is called when an activity is started.
        /// </summary>
        protected const string ACTIVITY_STARTED_METHOD = "OnActivityStarted";

        /// <summary>
        /// The event handler method that is called when an activity is completed.
        /// </summary>
        protected const string ACTIVITY_COMPLETED_METHOD = "OnActivityCompleted";

        /// <summary>
        /// The event handler method that is called when an activity is canceled.
        /// </summary>
        protected const string ACTIVITY_CANCELED_METHOD = "OnActivityCanceled";

        #endregion

		#region Events

		/// <summary>
		/// Raised when the host starts an activity on behalf of automator
		/// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public event EventHandler<ActivityEventArgs> ActivityStarted;

		/// <summary>
		/// Raised when the automator completes an activity wthin the host
		/// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public event EventHandler<ActivityEventArgs> ActivityCompleted;

		/// <summary>
		/// Raised when an activity is cancelled by the host
		/// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public event EventHandler<ActivityCanceledEventArgs> ActivityCanceled;
		
		#endregion

        #region Member Data

        /// <summary>
        /// Holds one entry per caller currently blocked in StartAndWait or StartNowAndWait.
        /// InvokeMethod adds the entry, and OnPostActivityCompleted signals it and removes it.
        /// </summary>
        private readonly Dictionary<int, WaitInfo> mWaitInfoFromWorkItemId = new Dictionary<int, WaitInfo>();
        /// <summary>
        /// Only writer locks are taken on this lock, in both InvokeMethod and
        /// OnPostActivityCompleted, so access to the dictionary is fully serialized.
        /// </summary>
        private readonly ReaderWriterLock mWaitInfoLock = new ReaderWriterLock();

        #endregion

		#region DynamicMembers.DynamicMethods

        /// <summary>
        /// Gets the list of methods for starting activities.
        /// </summary>
        /// <returns>The list of methods.</returns>
        protected override IEnumerable<DynamicMethodInfo> GetStartMethods()
        {
            // Returns eight methods. StartActivity and StartActivityNow take no key. The next four
            // take the key and return an int. The two wait variants return a WorkItemResult.
            List<DynamicMethodInfo> methods = new List<DynamicMethodInfo>();

            // Unkeyed signature: one parameter per dynamic property at ordinals 0, 1, and so on,
            // followed by maxExecutionTime.
            List<DynamicParameterInfo> parameters = new List<DynamicParameterInfo>();
            int ordinal = 0;
            foreach (PropertyInfo propListParam in Reflector.GetDynamicProperties(this))
            {
                parameters.Add(new DynamicParameterInfo(propListParam.Name,
                    propListParam.PropertyType,
                    true,
                    false,
                    ordinal));
                ordinal++;
            }

            // The ordinal is parameters.Count, so maxExecutionTime always follows the properties;
            // with properties A and B the order is A(0), B(1), maxExecutionTime(2).
            parameters.Add(new DynamicParameterInfo(Activity.MAX_EXECUTION_TIME,
                typeof(int),
                true,
                false,
                parameters.Count));

            // Each method receives its own array from ToArray, so the later Clear leaves these
            // signatures intact.
            methods.Add(new DynamicMethodInfo(Activity.START_ACTIVITY_METHOD,
                parameters.ToArray(),
                typeof(int),
                MemberVisibilityLevel.Public));

            methods.Add(new DynamicMethodInfo(Activity.START_ACTIVITY_NOW_METHOD,
                parameters.ToArray(),
                typeof(int),
                MemberVisibilityLevel.Public));

            // The list is reused for the keyed signatures, which put interactionKey first.
            parameters.Clear();
            
            // The wait signatures mirror the keyed ones, but their property parameters are built
            // with true as the fourth constructor argument instead of false.
            List<DynamicParameterInfo> waitParameters = new List<DynamicParameterInfo>();
            DynamicParameterInfo interactionKeyParam = new DynamicParameterInfo(INTERACTION_KEY_PARAM,
                typeof(string),
                true,
                false,
                0);

            parameters.Add(interactionKeyParam);
            waitParameters.Add(interactionKeyParam);

            // The ordinal restarts at 1 because interactionKey takes 0; with properties A and B
            // the order is interactionKey(0), A(1), B(2), maxExecutionTime(3).
            ordinal = 1;
            foreach (PropertyInfo propListParam in Reflector.GetDynamicProperties(this))
            {
                parameters.Add(new DynamicParameterInfo(propListParam.Name,
                    propListParam.PropertyType,
                    true,
                    false,
                    ordinal));
                waitParameters.Add(new DynamicParameterInfo(propListParam.Name,
                    propListParam.PropertyType,
                    true,
                    true,
                    ordinal));
                ordinal++;
            }

            // One instance is shared by both lists; its ordinal equals the number of keyed
            // parameters before it, which matches in both.
            DynamicParameterInfo maxExecutionParam = new DynamicParameterInfo(MAX_EXECUTION_TIME,
                typeof(int),
                true,
                false,
                parameters.Count);

            parameters.Add(maxExecutionParam);
            waitParameters.Add(maxExecutionParam);

            // StartActivityForKey, StartActivityNowForKey, Start and StartNow all share the keyed
            // signature and return the host's int result.
            methods.Add(new DynamicMethodInfo(Activity.START_ACTIVITY_FOR_KEY_METHOD,
                parameters.ToArray(),
                typeof(int),
                MemberVisibilityLevel.Public));

            methods.Add(new DynamicMethodInfo(Activity.START_ACTIVITY_NOW_FOR_KEY_METHOD,
                parameters.ToArray(),
                typeof(int),
                MemberVisibilityLevel.Public));

            methods.Add(new DynamicMethodInfo(Activity.START_METHOD,
                parameters.ToArray(),
                typeof(int),
                MemberVisibilityLevel.Public));

            methods.Add(new DynamicMethodInfo(Activity.START_NOW_METHOD,
                parameters.ToArray(),
                typeof(int),
                MemberVisibilityLevel.Public));			

            // The wait variants block until the activity's post-completed event arrives and return
            // its WorkItemResult.
            methods.Add(new DynamicMethodInfo(Activity.START_AND_WAIT_METHOD,
                waitParameters.ToArray(),
                typeof(WorkItemResult),
                MemberVisibilityLevel.Public));

            methods.Add(new DynamicMethodInfo(Activity.START_NOW_AND_WAIT_METHOD,
                waitParameters.ToArray(),
                typeof(WorkItemResult),
                MemberVisibilityLevel.Public));

            return methods;
        } 
		#endregion

		#region Protected Member Functions

        /// <summary>
        /// Handles a cancel activity event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The activity canceled args.</param>
        protected void OnActivityCanceled(object sender, ActivityCanceledEventArgs e)
        {
            // Events for any other activity, or with args that are not BaseActivityEventArgs, are
            // dropped.
            if (!VerifyActivityEventArgs(e))
            {
                return;
            }

            if (this.ActivityCanceled == null)
            {
                return;
            }

            // Re-raised with this control as sender, not the host.
            this.ActivityCanceled(this, e);
        }

        /// <summary>
        /// Handles an complete activity event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The activity completed args.</param>
        protected void OnActivityCompleted(object sender, ActivityEventArgs e)
        {
            // Same filter as the other handlers: the event's activity name and type must match
            // this control's.
            if (!VerifyActivityEventArgs(e))
            {
                return;
            }

            if (this.ActivityCompleted == null)
            {
                return;
            }

            this.ActivityCompleted(this, e);
        }

        /// <summary>
        /// Handles a post activity complete activity event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The activity post completed args.</param>
        protected void OnPostActivityCompleted(object sender, PostActivityCompletedEventArgs e)
        {
            // Runs for every post-completed event from the host; only events that match this
            // activity and have a waiting caller have any effect.
            if (!VerifyActivityEventArgs(e))
            {
                return;
            }

            // InvokeMethod holds the same lock while it starts the activity and registers the id,
            // so this handler cannot look up the id before its entry exists.
            mWaitInfoLock.AcquireWriterLock(Timeout.Infinite);
            try
            {
                WaitInfo waitInfo;
                // No entry means the activity was started by a non-waiting method. Returning here
                // still releases the lock in the finally block.
                if (false == mWaitInfoFromWorkItemId.TryGetValue(e.WorkItemId, out waitInfo))
                {
                    return;
                }

                Diagnostic.TraceVerbose(TraceCategory.INTERACTION_HOST,
                    String.Format("Activity.OnPostActivityCompleted - WorkItemId: {0} completed.  Setting WaitHandle.",
                    e.WorkItemId));
                // The result is stored before the handle is set, so the woken caller reads the
                // completed value.
                waitInfo.Result = e.Result;
                waitInfo.WaitHandle.Set();

                // Removing the entry keeps the dictionary limited to pending waits.
                mWaitInfoFromWorkItemId.Remove(e.WorkItemId);
            }
            finally
            {
                mWaitInfoLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Handles a start activity event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The activity start args.</param>
        protected virtual void OnActivityStarted(object sender, ActivityEventArgs e)
        {
            // Virtual, so a subclass may change how started events are filtered or raised.
            if (!VerifyActivityEventArgs(e))
            {
                return;
            }

            if (this.ActivityStarted == null)
            {
                return;
            }

            this.ActivityStarted(this, e);
        }

        #endregion

		#region Member Functions
        /// <summary>
        /// Invokes an activity method.
        /// </summary>
        /// <param name="interactionKey">The key to start the activity on.</param>
        /// <param name="methodName">The method to execute.</param>
        /// <param name="valueFromParamName">Values for parameters in the method.</param>
        /// <param name="maxExecutionTime">Time in milliseconds to execute the method up to. </param>
        /// <returns>The method result.</returns>
        protected override object InvokeMethod(object interactionKey, string methodName,
            Dictionary<string, object> valueFromParamName, int maxExecutionTime)
        {
            // Every branch needs the host, so a missing host fails before the method name is
            // examined.
            if (null == this.mInteractionHost)
            {
                throw new ApplicationException(Activity.NO_INTERACTION_HOST_ERROR);
            }

            // The unkeyed and ForKey variants map to the same host calls and pass interactionKey
            // through unchanged, including null.
            if (methodName == START_ACTIVITY_METHOD)
            {
                return this.mInteractionHost.StartActivity(this.ActivityName,
                    valueFromParamName,
                    interactionKey,
                    maxExecutionTime);
            }
            else if (methodName == START_ACTIVITY_NOW_METHOD)
            {
                return this.mInteractionHost.StartActivityNow(this.ActivityName,
                    valueFromParamName,
                    interactionKey,
                    maxExecutionTime);
            }
            else if (methodName == START_ACTIVITY_FOR_KEY_METHOD)
            {
                return this.mInteractionHost.StartActivity(this.ActivityName,
                    valueFromParamName,
                    interactionKey,
                    maxExecutionTime);
            }
            else if (methodName == START_ACTIVITY_NOW_FOR_KEY_METHOD)
            {
                return this.mInteractionHost.StartActivityNow(this.ActivityName,
                    valueFromParamName,
                    interactionKey,
                    maxExecutionTime);
            }
            else
            {
                // Only Start, StartNow and the wait variants replace a null key with the host's
                // ActiveKey.
                if (interactionKey == null)
                {
                    interactionKey = this.mInteractionHost.ActiveKey;
                }

                if (methodName == START_METHOD)					
                {
                    return this.mInteractionHost.StartActivity(this.ActivityName,
                        valueFromParamName,
                        interactionKey,
                        maxExecutionTime);
                }
                else if (methodName == START_NOW_METHOD)
                {
                    return this.mInteractionHost.StartActivityNow(this.ActivityName,
                        valueFromParamName,
                        interactionKey,
                        maxExecutionTime);
                }
                else if ((methodName == START_AND_WAIT_METHOD) ||
                    (methodName == START_NOW_AND_WAIT_METHOD))
                {
                    WaitInfo waitInfo;
                    // The writer lock is taken before the host call. A completion handled on
                    // another thread therefore waits until the id is registered and cannot miss
                    // it.
                    this.mWaitInfoLock.AcquireWriterLock(Timeout.Infinite);
                    try
                    {
                        int workItemId;
                        if (methodName == START_AND_WAIT_METHOD)
                        {
                            workItemId = this.mInteractionHost.StartActivity(this.ActivityName,
                                valueFromParamName,
                                interactionKey,
                                maxExecutionTime);
                        }
                        else
                        {
                            workItemId = this.mInteractionHost.StartActivityNow(this.ActivityName,
                                valueFromParamName,
                                interactionKey,
                                maxExecutionTime);
                        }

                        waitInfo = new WaitInfo(workItemId);
                        // Dictionary.Add throws if the id is already registered; the finally block
                        // still releases the lock.
                        this.mWaitInfoFromWorkItemId.Add(workItemId,
                            waitInfo);
                    }
                    finally
                    {
                        this.mWaitInfoLock.ReleaseWriterLock();
                    }

                    // Waits outside the lock so OnPostActivityCompleted can acquire it. There is
                    // no timeout: the call returns only after that handler sets this entry's
                    // handle.
                    waitInfo.WaitHandle.WaitOne();

                    return waitInfo.Result;
                }
 
                // Reached only for a method name that matches none of the published constants.
                throw new ApplicationException("Unexpected method name: " + methodName);                
            }
        }

        /// <summary>
        /// Implements BaseActivity.AddListParamValues(): an activity publishes no Add...Item method.
        /// </summary>
        protected override void AddListParamValues(string listParamName, Dictionary<string, object> valueFromParamName)
        {
            // Always throws, because GetStartMethods publishes no Add...Item methods.
            throw new ApplicationException("Unexpected method name: Add" + listParamName + "Item");
        }

        /// <summary>
        /// Validates an activity event.
        /// </summary>
        /// <param name="args">The event args to validate.</param>
        /// <returns>False if the event args are invalid for this activity.</returns>
        protected bool VerifyActivityEventArgs(EventArgs args)
        {
            // The "as" cast yields null both for null args and for other EventArgs types, and both
            // are rejected.
            BaseActivityEventArgs activityArgs = args as BaseActivityEventArgs;
            if (null == activityArgs)
            {
                return false;
            }

            // Matching ignores case using invariant culture, so "Billing" matches "billing".
            if (0 != String.Compare(activityArgs.GetActivityName(),
                this.ActivityName,
                  StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // Both name and type must match; either mismatch rejects the event.
            if (0 != String.Compare(activityArgs.GetActivityType(),
                this.ActivityType,
                StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            return true;
        } 

        /// <summary>
        /// Provides remote (cross-appdomain) access to a property in the object; 
        /// however, this method does not raise forms, custom, or native events.
        /// </summary>
        /// <param name="propertyName">The name of the property to access</param>
        /// <param name="source">Allows you to distinguish which code is setting the property when using "on exceptions/" or "postconditions".</param>
        /// <returns>The value of the property.</returns>
        [MemberVisibility(MemberVisibilityLevel.ForceVisible)]
        public override object GetPropertyValue(string propertyName, string source)
        {
            if (null == this.mInteractionHost)
            {
                throw new ApplicationException(Activity.NO_INTERACTION_HOST_ERROR);
            }

            // Reads the named value from the host's current run of this activity, not from a field
            // on this control.
            return this.mInteractionHost.GetCurrentActivityValue<object>(this.ActivityName, propertyName);
        }

        /// <summary>
        /// Provides remote (cross-appdomain) access to set a property of the object; 
        /// however, this method does not raise forms, custom, or native events.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="newValue">The initial new value to set the property.</param>
        /// <param name="source">Allows you to distinguish which code is setting the property when using "on exceptions/" or "postconditions".</param>
        [MemberVisibility(MemberVisibilityLevel.ForceVisible)]
        public override void SetPropertyValue(string propertyName, object newValue, string source)
        {
            if (null == this.mInteractionHost)
            {
                throw new ApplicationException(Activity.NO_INTERACTION_HOST_ERROR);
            }

            // Writes the value into the host's current run of this activity.
            this.mInteractionHost.SetCurrentActivityValue(this.ActivityName, propertyName, newValue);
        }

        /// <summary>
        /// Call after the object has been deserialized.
        /// </summary>
        /// <param name="sender">The object that owns this serialization information.</param>
        [MemberVisibility(MemberVisibilityLevel.ForceVisible)]
        public override void OnDeserializationComplete(object sender)
        {
            // The base call runs first; event subscriptions are made only if mInteractionHost is
            // set once it returns.
            base.OnDeserializationComplete(sender);

            if (null != this.mInteractionHost)
            {
                // These subscriptions are the only path by which host events reach the handlers
                // above, including the one that releases waiting callers.
                this.mInteractionHost.ActivityStarted += this.OnActivityStarted;
                this.mInteractionHost.ActivityCanceled += this.OnActivityCanceled;
                this.mInteractionHost.ActivityCompleted += this.OnActivityCompleted;
                this.mInteractionHost.PostActivityCompleted += this.OnPostActivityCompleted;
            }
        } 

        /// <summary>
        /// Determines whether an event should be raised.
        /// </summary>
        /// <param name="methodInfo">The method info of the method that is handling the event.</param>
        /// <param name="args">The event arguments</param>
        /// <returns>Whether or not to raise the specified event.</returns>
        [MemberVisibility(MemberVisibilityLevel.ForceVisible)]
        public virtual bool ShouldRaiseEvent(MethodInfo methodInfo, EventArgs args)
        {
            // Args that fail name and type matching are never raised, whatever the handler.
            if (!this.VerifyActivityEventArgs(args))
            {
                return false;
            }

            // A handler with no subscribers is suppressed. Names other than the three activity
            // handlers pass once the args verify.
            if ((methodInfo.Name == ACTIVITY_STARTED_METHOD) &&
                (null == this.ActivityStarted))
            {
                return false;
            }

            if ((methodInfo.Name == ACTIVITY_COMPLETED_METHOD) &&
                (null == this.ActivityCompleted))
            {
                return false;
            }

            if ((methodInfo.Name == ACTIVITY_CANCELED_METHOD) &&
                (null == this.ActivityCanceled))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an array of all listeners for a given event.
        /// </summary>
        /// <param name="eventHandlerName">The name of the event handler event, e.g. handler from a BeforeRaiseEventArgs</param>
        /// <returns>An array of delegates; if no listeners exist, an empty array is returned.</returns>
        [MemberVisibility(MemberVisibilityLevel.ForceVisible)]
        public virtual ICollection<Delegate> GetInvocationList(string eventHandlerName)
        {
            // The three names are distinct, so at most one branch assigns the list.
            ICollection<Delegate> delegates = null;

            if (eventHandlerName == Activity.ACTIVITY_STARTED_METHOD)
            {
                delegates = this.ActivityStarted?.GetInvocationList();
            }

            if (eventHandlerName == Activity.ACTIVITY_COMPLETED_METHOD)
            {
                delegates = this.ActivityCompleted?.GetInvocationList();
            }

            if (eventHandlerName == Activity.ACTIVITY_CANCELED_METHOD)
            {
                delegates = this.ActivityCanceled?.GetInvocationList();
            }

            // Returns an empty array, never null, when the name matches no handler or the event
            // has no subscribers.
            return delegates ?? new Delegate[] { };
        }
		#endregion

        #region Helpers

        /// <summary>
        /// Helpful structure for managing WaitInfo entries.
        /// </summary>
        private class WaitInfo
        {
            #region Member Data
            /// <summary>
            /// Initializes wait info.
            /// </summary>
            /// <param name="workItemId"> The work item that this wait information represents.</param>
            public WaitInfo(int workItemId)
            {
                // The handle starts unsignaled and stays signaled once set.
                this.WorktItemId = workItemId;
                this.WaitHandle = new ManualResetEvent(false);
            }
            #endregion

            #region Properties
            /// <summary>
            /// Gets the work item associated with this wait information.
            /// </summary>
            public int WorktItemId { get; private set; }

            /// <summary>
            /// Gets the wait handle for this wait information.
            /// </summary>
            public ManualResetEvent WaitHandle { get; private set; }

            /// <summary>
            /// Gets or sets the result for the wait information.
            /// </summary>
            public WorkItemResult Result { get; set; } 
            #endregion
        } 
        #endregion
    }
}
