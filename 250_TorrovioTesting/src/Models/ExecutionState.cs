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
        Running,
        /// <summary>A cancel was asked for and the run has not stopped yet.</summary>
        Canceling,
    }
}
