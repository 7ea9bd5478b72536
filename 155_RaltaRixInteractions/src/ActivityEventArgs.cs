using System;

namespace RaltaRix.Interactions
{
    /// <summary>
    /// Event data of an activity work item of the interaction host: its activity, type, id and interaction key.
    /// </summary>
    public class BaseActivityEventArgs : EventArgs
    {
        private readonly ActivityWorkItemInfo mWorkItem;

        public BaseActivityEventArgs(ActivityWorkItemInfo workItem)
        {
            mWorkItem = workItem ?? throw new ArgumentNullException(nameof(workItem));
        }

        /// <summary>
        /// Gets the ID of the work item.
        /// </summary>
        public int WorkItemId => mWorkItem.Id;

        /// <summary>
        /// Gets the key of the interaction the work item runs in (may be null).
        /// </summary>
        public object InteractionKey => mWorkItem.InteractionKey;

        /// <summary>
        /// Gets the name of the activity of the work item.
        /// </summary>
        public string GetActivityName()
        {
            return mWorkItem.ActivityName;
        }

        /// <summary>
        /// Gets the activity type ('Standard' or 'Launch') of the work item.
        /// </summary>
        public string GetActivityType()
        {
            return mWorkItem.ActivityType;
        }
    }

    /// <summary>
    /// Event data of an activity (or task) that starts or completes.
    /// </summary>
    public class ActivityEventArgs : BaseActivityEventArgs
    {
        public ActivityEventArgs(ActivityWorkItemInfo workItem)
            : base(workItem)
        {
        }
    }

    /// <summary>
    /// Event data of an activity that was canceled.
    /// </summary>
    public class ActivityCanceledEventArgs : BaseActivityEventArgs
    {
        public ActivityCanceledEventArgs(ActivityWorkItemInfo workItem)
            : base(workItem)
        {
        }
    }

    /// <summary>
    /// Event data of an activity that has completed and that the server has answered: the result of its work item.
    /// </summary>
    public class PostActivityCompletedEventArgs : BaseActivityEventArgs
    {
        /// <summary>
        /// Gets the result of the work item.
        /// </summary>
        public WorkItemResult Result { get; private set; }

        public PostActivityCompletedEventArgs(ActivityWorkItemInfo workItem, WorkItemResult result)
            : base(workItem)
        {
            Result = result;
        }
    }
}
