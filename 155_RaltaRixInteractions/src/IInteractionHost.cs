/*
 * Declares what a host offers for running named activities and tasks in queues, grouped by
 * caller-supplied interaction keys. A caller starts and activates interactions, then starts
 * activities against a key or against the active one, and gets back an integer work item ID. That
 * ID is the handle for later status checks, reprioritizing, cancelling and editing the parameters
 * of an item still in the queue. Context values are kept per interaction and, per the
 * StartActivity docs, carried forward to later activities. The events report, in turn, the
 * lifecycle of the host, its interactions, its activities and its tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Interaction keys are typed as plain object, so two keys name the same interaction only as
    /// far as the implementation's equality on object allows. ActiveKey names the interaction that
    /// the key-less context overloads act on, per their docs.
    /// </summary>
    public interface IInteractionHost
    {
        /// <summary>
        /// Event occurring when this interaction host has started.
        /// </summary>
        event EventHandler Started;

        /// <summary>
        /// Event occurring when this interaction host has been initialized.
        /// <note>This event can be fired multiple times.</note>
        /// </summary>
        event EventHandler Initialized;

        /// <summary>
        /// Event occurring when a new interaction is about to be started.
        /// </summary>
        event EventHandler<InteractionEventArgs> InteractionStarting;

        /// <summary>
        /// Event occurring when a new interaction has started.
        /// </summary>
        event EventHandler<InteractionEventArgs> InteractionStarted;

        /// <summary>
        /// Event occurring when an interaction is closed.
        /// </summary>
        event EventHandler<InteractionEventArgs> InteractionClosed;

        /// <summary>
        /// Event occurring when an interaction is requested to close, but before it has been closed.
        /// </summary>
        event EventHandler<InteractionClosingEventArgs> InteractionClosing;

        /// <summary>
        /// Event occurring when an interaction is activated.
        /// </summary>
        event EventHandler<InteractionEventArgs> InteractionActivated;

        /// <summary>
        /// Event occurring when the list of interactions have been modified.
        /// </summary>
        event EventHandler InteractionListModified;

        /// <summary>
        /// Event occurring when an activity is starting.
        /// </summary>
        event EventHandler<ActivityEventArgs> ActivityStarted;

        /// <summary>
        /// Event occurring when an activity is completing.
        /// </summary>
        event EventHandler<ActivityEventArgs> ActivityCompleted;

        /// <summary>
        /// Event occurring after an activity has completed and the Torrovio server has responded back.
        /// </summary>
        event EventHandler<PostActivityCompletedEventArgs> PostActivityCompleted;
        
        /// <summary>
        /// Event occurring when an activity is canceled.
        /// </summary>
        event EventHandler<ActivityCanceledEventArgs> ActivityCanceled;

        /// <summary>
        /// Event occurring when a task is started.
        /// </summary>
        event EventHandler<ActivityEventArgs> TaskStarted;

        /// <summary>
        /// Event occurring when a task has completed.
        /// </summary>
        event EventHandler<ActivityEventArgs> TaskCompleted;

        /// <summary>
        /// Event occurring when the host's context information changes.  This information can persist across Activities.
        /// </summary>
        event EventHandler<ContextValueChangedArgs> ContextValueChanged;

        /// <summary>
        /// Event occurring when the activity queue has been modified for any interaction.
        /// </summary>
        event EventHandler ActivityQueueModified;

        /// <summary>
        /// A key to the currently active interaction.
        /// </summary>
        object ActiveKey { get; }

        /// <summary>
        /// Read-only text form of the host configuration; no member of this interface can change
        /// the configuration.
        /// </summary>
        string ConfigurationText { get; }
        /// <summary>
        /// The same configuration exposed under an XML name, as a plain string that the caller must
        /// parse itself.
        /// </summary>
        string ConfigurationXml { get; }
        /// <summary>
        /// Reports whether Start has taken effect; the interface offers no way to wait for it, so a
        /// caller that needs a running host can check this flag or subscribe to Started.
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Starts the designated host so it begins processing activities.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the designated host so that it stops processing activities.
        /// </summary>
        void Stop();

        /// <summary>
        /// Begins an interaction under the given key; InteractionStarting and InteractionStarted
        /// are the events declared for this step, and InteractionListModified for the change to the
        /// key set. This form does not say whether the new interaction becomes active; the overload
        /// below makes that choice explicit.
        /// </summary>
        void StartInteraction(object interactionKey);
        /// <summary>
        /// When activate is true, this asks for the same end state as a following
        /// ActivateInteraction call, which makes this key the ActiveKey with InteractionActivated
        /// as the matching event.
        /// </summary>
        void StartInteraction(object interactionKey, bool activate);

        /// <summary>
        /// Activates the specified interaction key so that it actively responds to events.
        /// </summary>
        /// <param name="interactionKey">The unique interaction key.</param>
        void ActivateInteraction(object interactionKey);



        /// <summary>
        /// Closes one interaction; InteractionClosing is declared for before the close, with its
        /// own args type, and InteractionClosed for after it. The flag governs an activity still
        /// running under this key when the close is requested. Once closed, the key no longer
        /// belongs to the set that GetInteractionKeys returns.
        /// </summary>
        void CloseInteraction(object interactionKey, bool cancelRunningActivity);

        /// <summary>
        /// Returns the keys of the interactions the host holds, in the same object form that was
        /// passed to StartInteraction. InteractionListModified is the event for changes to this
        /// set, so a cached copy of the keys should be refreshed when it fires.
        /// </summary>
        IEnumerable<object> GetInteractionKeys();

        /// <summary>
        /// Tests one key against that same set without enumerating it; a caller can use it before
        /// passing a key to the keyed start, context or close methods.
        /// </summary>
        bool InteractionExists(object key);

        /// <summary>
        /// Indicates whether an Activity with a callback (Torrovio-orchestrated) exists with the specified name or not.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        /// <returns>True if an activity exists, false otherwise.</returns>
        bool ActivityWithCallbackExists(string activityName);

        /// <summary>
        /// Registers an activity with a Torrovio activity name for the designated host. 
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        /// <param name="callback">The callback method to execute when the activity is to run.  Can not be null.</param>
        /// <param name="startImmediately">Flag indicating whether to start the activity immediately or not.</param>
        void RegisterActivity(string activityName, Action<ActivityWorkItem> callback, bool startImmediately);

        /// <summary>
        /// Starts a Torrovio activity. This method persists context dictionary to next activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <returns>The Torrovio activity ID.</returns>
        int StartActivity(string activityName, Dictionary<string, object> valueFromParamName);

        /// <summary>
        /// Starts a Torrovio activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <param name="interactionKey">A key to the interaction under which to run.  This key corresponds to the <see cref="ActiveKey"/>.</param>
        /// <returns>The Torrovio activity ID.</returns>
        int StartActivity(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey);

        /// <summary>
        /// Starts a Torrovio activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <param name="interactionKey">A key to the interaction under which to run.  This key corresponds to the <see cref="ActiveKey"/>.</param>
        /// <param name="maxExecutionTime">Maximum execution time in ms</param>
        /// <returns>The Torrovio activity ID.</returns>
        int StartActivity(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, int maxExecutionTime);

        /// <summary>
        /// Starts a Torrovio activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <param name="interactionKey">A key to the interaction under which to run.  This key corresponds to the <see cref="ActiveKey"/>.</param>
        /// <param name="allowMultiple">True to allow multiple activities of this same name and value to exist, false otherwise.</param>
        /// <returns>The Torrovio activity ID.</returns>
        /// <exception cref="Exception">The <paramref name="valueFromParamName"/> passed is not valid for the activity specified.</exception>
        int StartActivity(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple);

        /// <summary>
        /// Starts a Torrovio activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <param name="interactionKey">A key to the interaction under which to run.  This key corresponds to the <see cref="ActiveKey"/>.</param>
        /// <param name="allowMultiple">True to allow multiple activities of this same name and value to exist, false otherwise.</param>
        /// <param name="maxExecutionTime">Maximum execution time in ms</param>
        /// <returns>The Torrovio activity ID.</returns>
        /// <exception cref="Exception">The <paramref name="valueFromParamName"/> passed is not valid for the activity specified.</exception>
        int StartActivity(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple, int maxExecutionTime);

        /// <summary>
        /// Unlike the other start methods, which return only the integer work item ID, this one
        /// returns the ActivityWorkItem itself. Through modifiedValues it hands back a dictionary
        /// in the same name-to-value form as valueFromParamName. activityType is a string that no
        /// other start overload takes. maxExecutionTime is in milliseconds, as in the StartActivity
        /// overloads, and allowMultiple has the same meaning as there.
        /// </summary>
        ActivityWorkItem StartActivityAndWait(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple, int maxExecutionTime, string activityType, out Dictionary<string, object> modifiedValues);

        /// <summary>
        /// Starts an activity immediately and waits for the current active one to completes without setting any interaction key.  Context from
        /// the last activity executed prior to this one start is used for this activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <returns>The Torrovio activity ID.</returns>
        int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName);

        /// <summary>
        /// Starts an activity immediately and waits (for <paramref name="maxExecutionTime"/> ms) for the current active one to completes.  Context from
        /// the last activity executed prior to this one start is used for this activity. The designated interaction key is set on this
        /// activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <param name="interactionKey">A key to the interaction under which to run.  This key corresponds to the <see cref="ActiveKey"/>.</param>
        /// <param name="maxExecutionTime">Maximum execution time in ms</param>
        /// <returns>The Torrovio activity ID.</returns>
        int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, int maxExecutionTime);

        /// <summary>
        /// Starts an activity immediately and waits for the current active one to completes.  Context from
        /// the last activity executed prior to this one start is used for this activity. The designated interaction key is set on this
        /// activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <param name="interactionKey">A key to the interaction under which to run.  This key corresponds to the <see cref="ActiveKey"/>.</param>
        /// <returns>The Torrovio activity ID.</returns>
        int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey);

        /// <summary>
        /// Starts an activity immediately and waits for the current active one to completes.  Context from
        /// the last activity executed prior to this one start is used for this activity. The designated interaction key is set on this
        /// activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <param name="interactionKey">A key to the interaction under which to run.  This key corresponds to the <see cref="ActiveKey"/>.</param>
        /// <param name="allowMultiple">True to allow multiple activities of this same name and value to exist, false otherwise.</param>
        /// <returns>The Torrovio activity ID.</returns>
        int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple);

        /// <summary>
        /// Starts an activity immediately and waits (for <paramref name="maxExecutionTime"/> ms) for the current active one to completes.  Context from
        /// the last activity executed prior to this one start is used for this activity. The designated interaction key is set on this
        /// activity.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="valueFromParamName">A dictionary of values, in dataname, value pairs to apply to the activity before running.</param>
        /// <param name="interactionKey">A key to the interaction under which to run.  This key corresponds to the <see cref="ActiveKey"/>.</param>
        /// <param name="allowMultiple">True to allow multiple activities of this same name and value to exist, false otherwise.</param>
        /// <param name="maxExecutionTime">Maximum execution time in ms</param>
        /// <returns>The Torrovio activity ID.</returns>
        int StartActivityNow(string activityName, Dictionary<string, object> valueFromParamName, object interactionKey, bool allowMultiple, int maxExecutionTime);

        /// <summary>
        /// Modifies the priority of the locally queued activity associated with the given activity work item ID.
        /// <p>This method will only modify the priority of an activity that's been queued in RaltaRix's activity queue
        /// awaiting execution.  If the designated activity work item is not in the queue, or the priority to apply is
        /// the same as what the activity already has, then nothing takes place.</p>
        /// </summary>
        /// <param name="workItemId">The the identifier of the activity which was returned from one of the StartXXXActivity calls.</param>
        /// <param name="newPriority">The new priority to apply to the activity.  A number greater than 0.</param>
        void ReprioritizeActivity(int workItemId, int newPriority);

        /// <summary>
        /// Returns the <see cref="ActivityStatus"/> of an activity work item by its ID.
        /// </summary>
        /// <param name="workItemId">The activity work item ID.</param>
        /// <returns>The activity status.</returns>
        /// <exception cref="ArgumentException">If the work item ID is not > 0.</exception>
        ActivityStatus GetActvityStatus(int workItemId);

        /// <summary>
        /// Returns the <see cref="ActivityStatus"/> of an activity work item by its activity name and interaction key.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity.</param>
        /// <param name="interactionKey">A key to the interaction on which the activity is running/queued.  This key corresponds to the <see cref="ActiveKey"/>.  This may be null.</param>
        /// <returns>The activity status.</returns>
        /// <exception cref="ArgumentNullException">If the <paramref name="activityName"/> is null.</exception>
        ActivityStatus GetActvityStatus(string activityName, object interactionKey);

        /// <summary>
        /// Starts a named task rather than an activity and returns an integer ID, as StartActivity
        /// does. TaskStarted and TaskCompleted are the events declared for tasks. This form takes
        /// no interaction key.
        /// </summary>
        int StartTask(string taskName, Dictionary<string, object> valueFromParamName);
        /// <summary>
        /// Runs the task under the given interaction key, in the same way that the keyed
        /// StartActivity overloads take a key.
        /// </summary>
        int StartTask(string taskName, Dictionary<string, object> valueFromParamName, object interactionKey);

        /// <summary>
        /// Clears context values, the ones SetContextValue writes and activities carry forward.
        /// ContextValueChanged is the event declared for changes to these values. Like the key-less
        /// GetContextValue and SetContextValue, this form takes no key.
        /// </summary>
        void ClearContext();

        /// <summary>
        /// Clears the context for one interaction key only, the same per-key store that the keyed
        /// GetContextValue and SetContextValue overloads read and write.
        /// </summary>
        void ClearContext(object interactionKey);

        /// <summary>
        /// Retrieves the value for a given parameter from the current activity currently executing on this interaction.  If no
        /// activity is currently executing, a default instance of type <typeparamref name="T"/> is returned.
        /// </summary>
        /// <typeparam name="T">Value type indicating how to cast the retrieved value.</typeparam>
        /// <param name="activityName">Name of the Torrovio activity, not converted via <see cref="ActivityNameMapHelper"/>.</param>
        /// <param name="paramName">Name of the parameter for which to retrieve a value.</param>
        /// <returns>The value retrieved.</returns>
        T GetCurrentActivityValue<T>(string activityName, string paramName);

        /// <summary>
        /// Sets the designated <paramref name="value"/> for the <paramref name="activityName"/>'s <paramref name="paramName"/>
        /// only if this activity has already been started.  If the activity isn't currently executing, or is but not under the current 
        /// interaction, nothing happens.
        /// </summary>
        /// <param name="activityName">Name of the Torrovio activity, not converted via <see cref="ActivityNameMapHelper"/>.</param>
        /// <param name="paramName">Name of the parameter for which to set the value.</param>
        /// <param name="value">The object value.</param>
        void SetCurrentActivityValue(string activityName, string paramName, object value);

        /// <summary>
        /// Cancels a given activity, running or preceived to run, for this interaction host.
        /// </summary>
        /// <param name="workItemId">The ID of the activity queued for work.  This value is returned from a call to a <see cref="StartActivity(string, Dictionary{string, object})"/>.  If
        /// the id is 0 or less, nothing is canceled.  If the id doesn't exist for a given queued activity or a running one, then nothing is canceled.</param>
        void CancelActivity(int workItemId);

        /// <summary>
        /// Returns the <see cref="ActivityWorkItem"/> for the current activity being processed.
        /// </summary>
        /// <returns>The activity.</returns>
        ActivityWorkItem GetCurrentActivity();

        /// <summary>
        /// Returns the collection of queued activity work items.
        /// </summary>
        /// <returns>A list of tuples that represent the activity work item ID and activity name.</returns>
        IEnumerable<ActivityWorkItemInfo> GetQueuedActivities();

        /// <summary>
        /// Retrieves the value for a given parameter from the activity with a given id on this interaction.
        /// </summary>
        /// <typeparam name="T">Value type indicating how to cast the retrieved value.</typeparam>
        /// <param name="workItemId">System identity of a queued activity for which to set a value in 
        /// preparation for its execution.</param>
        /// <param name="paramName">Name of the parameter for which to retrieve a value.</param>
        /// <returns>The value retrieved.</returns>
        T GetTaskParamValue<T>(int workItemId, string paramName);

        /// <summary>
        /// Sets a value for a paramter that's to be passed to an activity currently already queued.
        /// This value is passed into the activity the next time the activity executes.
        /// </summary>
        /// <param name="workItemId">System identity of a queued activity for which to set a value in 
        /// preparation for its execution.</param>
        /// <param name="paramName">The parameter name that identifies the value object.</param>
        /// <param name="value">The object value.</param>
        void SetTaskParamValue(int workItemId, string paramName, object value);

        /// <summary>
        /// Gets the task parameter value list for the specified <paramref name="paramName"/>.
        /// </summary>
        /// <param name="workItemId">The work item identifier.</param>
        /// <param name="paramName">Name of the parameter.</param>
        /// <returns>A list of dictionaries, each item in the list representing a row in the task list.</returns>
        List<Dictionary<string, object>> GetTaskParamNameValueList(int workItemId, string paramName);

        /// <summary>
        /// Adds task list parameter values to a task list parameter name onto the queued work item with the given <paramref name="workItemId"/>.
        /// </summary>
        /// <param name="workItemId">The work item to which to add task list parameter values.</param>
        /// <param name="paramName">Name of the task list parameter.</param>
        /// <param name="nameValueDictionary">The list item.</param>
        void AddTaskListParamValues(int workItemId, string paramName, Dictionary<string, object> nameValueDictionary);

        /// <summary>
        /// Clears the task list parameter values for the given work item and task list parameter name.
        /// </summary>
        /// <param name="workItemId">The work item to which to add task list parameter values.</param>
        /// <param name="paramName">Name of the task list parameter.</param>
        void ClearTaskListParamValues(int workItemId, string paramName);

        /// <summary>
        /// Tests whether a context property is present before a typed read. A caller can use it to
        /// tell a missing property from a stored one, because GetContextValue&lt;T&gt; returns only
        /// a value cast to T. It takes no interaction key, unlike the second GetContextValue
        /// overload.
        /// </summary>
        bool ContextPropertyExists(string propertyName);

        /// <summary>
        /// Retrieves the value for a given property name from the current context in whatever interaction is currently 
        /// active (i.e. the one corresponding to the current value of <see cref="ActiveKey"/>).
        /// </summary>
        /// <typeparam name="T">Value type indicating how to cast the retrieved value.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>The value retrieved.</returns>
        T GetContextValue<T>(string propertyName);

        /// <summary>
        /// Retrieves the value for a given property name from the context for a specific key.
        /// </summary>
        /// <typeparam name="T">Value type indicating how to cast the retrieved value.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="interactionKey">A key to the interaction under which to retrieve a context value. This key corresponds to 
        /// the <see cref="ActiveKey"/>.</param>
        /// <returns>The value retrieved.</returns>
        T GetContextValue<T>(string propertyName, object interactionKey);

        /// <summary>
        /// Sets a value for a parameter in the context for use in the current context, in whatever interaction is currently 
        /// active (i.e. the one corresponding to the current <see cref="ActiveKey"/>). 
        /// For example, if the property is updated it can be used/updated with the next Torrovio Activity that gets run.
        /// </summary>
        /// <param name="propertyName">The parameter name that identifies the value object.</param>
        /// <param name="value">The object value.</param>
        void SetContextValue(string propertyName, object value);

        /// <summary>
        /// Sets a value for a paramater in the context for a specific key to be used when it becomes active.  For example,
        /// if the property is update it can be used/updated with the next Torrovio Activity that gets run.
        /// </summary>
        /// <param name="propertyName">The parameter name that identifies the value object.</param>
        /// <param name="value">The object value.</param>
        /// <param name="interactionKey">A key to the interaction under which to set a context value. This key corresponds to 
        /// the <see cref="ActiveKey"/>.</param>
        void SetContextValue(string propertyName, object value, object interactionKey);

        /// <summary>
        /// Turns an object into a JSON string through the host; JsonDeserialize&lt;T&gt; below
        /// takes this kind of string as its input.
        /// </summary>
        string JsonSerialize(object obj);
        /// <summary>
        /// Parses JSON text into the caller-chosen type T, so the text must match that type's
        /// shape.
        /// </summary>
        T JsonDeserialize<T>(string json);

        /// <summary>
        /// Returns the template with its tokens replaced; the token syntax and the source of the
        /// values are left to the implementation.
        /// </summary>
        string ReplaceTokens(string template);
        /// <summary>
        /// Evaluates the source text as an expression and returns its result as a bool.
        /// </summary>
        bool EvaluateBooleanExpression(string source);

        /// <summary>
        /// Indicates whether the specified activity requires an interaction or whether it can be run
        /// on its own.
        /// </summary>
        /// <param name="activityName">Name of the activity for which to check.</param>
        /// <returns>True if required, false otherwise.</returns>
        bool IsInteractionRequired(string activityName);
    }
}
