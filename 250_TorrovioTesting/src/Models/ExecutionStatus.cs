namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The result of the last run of a test explorer item (a test case, or all test cases under a container).
    /// </summary>
    public enum ExecutionStatus
    {
        /// <summary>The test case has not been run (or was reset).</summary>
        NotStarted,
        /// <summary>No result can be given (a container without a run test case).</summary>
        Undetermined,
        Pass,
        Fail,
    }
}
