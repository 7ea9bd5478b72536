namespace RaltaRix.Interactions
{
    /// <summary>
    /// Represents the result of an activity work item when executed.
    /// </summary>
    public enum WorkItemResult
    {
        /// <summary>
        /// The result of the activity work item when completed.
        /// </summary>
        Completed = 0x0,

        /// <summary>
        /// The result of the activity work item when canceled.
        /// </summary>
        Canceled = 0x1,

        /// <summary>
        /// The result of the activity work item that timed out.
        /// </summary>
        TimedOut = 0x2
    }
}
