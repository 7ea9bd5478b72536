/*
 * Carries the identifying data of a work item: activity name, id, client key and activity type.
 * All four are set once in the constructor and are read-only afterwards; ActivityWorkItem builds
 * on this type. Clone produces a new instance of this base type only. Cloning an ActivityWorkItem
 * therefore keeps its identity but drops its values, modification tracking and wait handle.
 */
using System;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// This class is used primarily for diagnostics over the wire.
    /// </summary>
    public class ActivityWorkItemInfo
    {
        /// <summary>
       /// Gets the name of the activity to be invoked to fulfill this work item.
        /// </summary>
        public string ActivityName { get; private set; }

        /// <summary>
        /// ID assigned to the activity which is used in a queue to determine which activity to execute next.  This ID can
        /// also be used to correlate work item activity across 2 or more systems (multiple interaction servers for example).
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Custom key specified by the client to partition or otherwise correlate activity occurring on the interaction server.  This is not used
        /// for anything in the framework.
        /// </summary>
        public object InteractionKey { get; private set; }

        /// <summary>
        /// Gets the activity type ('Standard' or 'Launch')
        /// </summary>
        public string ActivityType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivityWorkItemInfo" /> class.
        /// </summary>
        /// <param name="activityName">The name of the integration to invoke.</param>
        /// <param name="workItemId">The ID to associate with the work item.</param>
        /// <param name="interactionKey">The interaction key. This may be null.</param>
        /// <param name="activityType">Specifies whether the activity is a standard execution or a launch execution</param>
        public ActivityWorkItemInfo(string activityName, int workItemId, object interactionKey, string activityType)
        {
            // Null or empty names throw, but whitespace-only names pass; activityType and
            // interactionKey are stored without any check.
            if (String.IsNullOrEmpty(activityName))
            {
                throw new ArgumentNullException("activityName");
            }

            this.ActivityName = activityName;
            this.ActivityType = activityType;
            this.Id = workItemId;
            this.InteractionKey = interactionKey;
        }

        /// <summary>
        /// Creates a clone of an existing work item.
        /// </summary>
        /// <param name="workItem">The work item.</param>
        /// <returns></returns>
        public static ActivityWorkItemInfo Clone(ActivityWorkItemInfo workItem)
        {
            // The new instance shares the same InteractionKey object rather than duplicating it; a
            // null workItem throws NullReferenceException as soon as its properties are read.
            return new ActivityWorkItemInfo(workItem.ActivityName, workItem.Id, workItem.InteractionKey, workItem.ActivityType);
        }
    }
}
