namespace RaltaRix.Interactions
{
    /// <summary>
    /// Represents the status of a notes retrieval request.
    /// </summary>
    public enum NotesStatus
    {
        /// <summary>
        /// The notes have not been requested.
        /// </summary>
        NotRequested,

        /// <summary>
        /// The notes retrieval is in progress.
        /// </summary>
        InProgress,

        /// <summary>
        /// The notes retrieval has completed.
        /// </summary>
        RetrievalComplete
    }
}
