namespace RaltaRix.Interactions
{
    /// <summary>
    /// Represents the status of an activity queued for work on a local host.
    /// </summary>
    public enum ActivityStatus
    {
        /// <summary>
        /// The activity is executing.
        /// </summary>
        InProcess,

        /// <summary>
        /// The activity is held up in the local queue waiting for host resources to become available.
        /// </summary>
        Queued,
        
        /// <summary>
        /// The activity does not exist.
        /// </summary>
        DoesNotExist
    }
}
