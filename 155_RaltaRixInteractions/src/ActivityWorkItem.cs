/*
 * Holds the input values for one activity run and tracks which of them change during it. The
 * constructor keeps the caller's value dictionary as the live store and takes a case-insensitive
 * snapshot of it. SetValue writes to the live store and compares each write against the snapshot,
 * so ModifiedValues holds only names whose values differ from what was passed in. GetValue reads
 * the live store. Both methods lock the live dictionary, so concurrent setters and getters on one
 * work item run one at a time. The other properties carry the run's time limit, error text,
 * cancellation flag and a wait handle that starts unsignaled.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RaltaRix.Automation;
using RaltaRix.Diagnostics;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Represents a unit of work executed by a given integration.
    /// </summary>
    public class ActivityWorkItem : ActivityWorkItemInfo
    {
        /// <summary>
        /// This is the caller's own dictionary, not a copy, so SetValue changes are visible to
        /// whoever passed it in. It is also the lock object for SetValue and GetValue, and its key
        /// comparer is whatever the caller chose.
        /// </summary>
        private readonly Dictionary<string, object> mValueFromName;

        /// <summary>
        /// Holds only names whose current value differs from the snapshot, or that were not in it
        /// at all; names match case-insensitively.
        /// </summary>
        private readonly Dictionary<string, object> mModifiedValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Snapshot taken once in the constructor and never changed afterwards; it is the baseline
        /// that SetValue compares against.
        /// </summary>
        private readonly Dictionary<string, object> mOriginalValueFromName;
        /// <summary>
        /// Created unsignaled; this class never sets or resets it, and the property always hands
        /// out this same instance.
        /// </summary>
        private readonly ManualResetEvent mWaitHandle = new ManualResetEvent(false);

        /// <summary>
        /// Gets the wait handle that will be set when the activity completes or fails.
        /// </summary>
        public ManualResetEvent WaitHandle
        {
            get
            {
                return mWaitHandle;
            }
        }

        /// <summary>
        /// Gets the list of properties that the client has changed.  The key is the name of the changed property
        /// and the value is the new value of the property.
        /// </summary>
        public Dictionary<string, object> ModifiedValues
        {
            get
            {
                return mModifiedValues;
            }
        }

        /// <summary>
        /// Gets the collection of name/value lists organized by parameter name.
        /// </summary>
        public Dictionary<string, List<Dictionary<string, object>>> NameValueListFromParamName { get; private set; }

        /// <summary>
        /// Gets the maximum execution time in milliseconds allowed for this activity to execute.
        /// A value of -1 indicates the value on the interaction server should be used.
        /// </summary>
        public int MaxExecutionTime { get; private set; }

        /// <summary>
        /// Gets or sets the automation's execution information object.
        /// </summary>
        public ExecutionInfo ExecutionInfo { get; set; }

        /// <summary>
        /// Gets or sets the error message that may be returned from activity execution.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the activity has been canceled by the client.
        /// </summary>
        public bool Canceled { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityWorkItem" /> class.
        /// </summary>
        /// <param name="activityName">The name of the integration being invoked. Cannot be null and will throw a ArgumentNullException.</param>
        /// <param name="workItemId">The ID to associate with the work item.</param>
        /// <param name="interactionKey">The interaction key. This may be null.</param>
        /// <param name="valueFromName">The dictionary of data values to use.</param>
        public ActivityWorkItem(string activityName, int workItemId, object interactionKey, Dictionary<string, object> valueFromName) :
            this(activityName, workItemId, interactionKey, valueFromName, -1, "Standard")
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityWorkItem" /> class.
        /// </summary>
        /// <param name="activityName">The name of the integration being invoked.</param>
        /// <param name="workItemId">The ID to associate with the work item.</param>
        /// <param name="interactionKey">The interaction key.</param>
        /// <param name="valueFromName">The dictionary of data values to use.</param>
        /// <param name="maxExecutionTime">The maximum execution time in milliseconds allowed for the activity.</param>
        /// <param name="activityType">Specifies whether the activity is a standard execution or launch executions</param> 
        public ActivityWorkItem(string activityName, int workItemId, object interactionKey, Dictionary<string, object> valueFromName, int maxExecutionTime, string activityType) :
            base(activityName, workItemId, interactionKey, activityType)
        {
            // A null input becomes an empty dictionary, so the lock target and the snapshot are
            // never null.
            if (valueFromName == null)
            {
                valueFromName = new Dictionary<string, object>();
            }

            this.mValueFromName = valueFromName;
            // Copied with OrdinalIgnoreCase, so if the caller's dictionary holds keys that differ
            // only in case, such as Name and name, building this copy throws ArgumentException.
            this.mOriginalValueFromName = new Dictionary<string, object>(this.mValueFromName, StringComparer.OrdinalIgnoreCase);
            this.NameValueListFromParamName = new Dictionary<string, List<Dictionary<string, object>>>();
            // Stored as given; the four-argument constructor passes -1 here together with the
            // Standard activity type.
            this.MaxExecutionTime = maxExecutionTime;
        }

        /// <summary>
        /// Gets the name of each parameter supported by this activity
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetParamNames()
        {
            // Returns the live key collection of the store, so names added later by SetValue
            // appear in it as well.
            return mValueFromName.Keys;
        }

        /// <summary>
        /// Sets or modifies a named value. Modified values will be returned to the client after the service is complete.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Value being assigned to the property.</param>
        public void SetValue(string propertyName, object value)
        {
            // Null, empty and whitespace-only names are all rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            lock (mValueFromName)
            {
                // An unknown name is only warned about and is then stored, so SetValue can add
                // parameters that were not passed in.
                if (!mValueFromName.ContainsKey(propertyName))
                {
                    Diagnostic.TraceWarning(TraceCategory.INTERACTION_HOST, $"ActivityWorkItem.SetValue() for param not recognized.  Param will be added.  ParamName: '{propertyName}' not expected.  WorkItemId: '{Id}'.");
                }

                Diagnostic.TraceVerbose(TraceCategory.INTERACTION_HOST, $"ActivityWorkItem.SetValue() called.  workItemId: '{Id}' paramName: '{propertyName}'");
                mValueFromName[propertyName] = value;
                object originalValue;
                // Example: with an original Count of 1, SetValue("Count", 2) records Count in
                // ModifiedValues, and a later SetValue("Count", 1) removes it again because the
                // value is back to the original.
                if (mOriginalValueFromName.TryGetValue(propertyName, out originalValue))
                {
                    // Equals on the boxed original also compares types, so an original int 1 and a
                    // new long 1 count as different and stay recorded as modified.
                    if ((originalValue != null) && originalValue.Equals(value))
                    {

                        if (mModifiedValues.ContainsKey(propertyName))
                        {
                            mModifiedValues.Remove(propertyName);
                        }
                    }
                    else
                    {
                        mModifiedValues[propertyName] = value;
                    }
                }
                else
                {
                    // A name missing from the snapshot is always recorded as modified, whatever
                    // value it is given.
                    mModifiedValues[propertyName] = value;
                }
            }
        }

        /// <summary>
        /// Gets the specified value from the Hash/Dictionary collection.
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool GetValue(string paramName, out object value)
        {
            if (string.IsNullOrWhiteSpace(paramName))
            {
                throw new ArgumentNullException("paramName");
            }
            lock (mValueFromName)
            {
                // For a missing name this returns false and sets value to null.
                return mValueFromName.TryGetValue(paramName, out value);
            }
        }
    }
}
