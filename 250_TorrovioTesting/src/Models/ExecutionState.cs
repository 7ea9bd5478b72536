namespace Torrovio.Testing.Models
{
    /// <summary>
    /// Whether a test explorer item is being run.
    /// </summary>
    public enum ExecutionState
    {
        /// <summary>The item has not been started (or was reset).</summary>
        NotStarted,
        /// <summary>The item is not running.</summary>
        Undetermined,
        /// <summary>The item waits in a batch run for its turn.</summary>
        Queued,
        Running,
        /// <summary>A cancel was asked for and the run has not stopped yet.</summary>
        Canceling,
    }
}
