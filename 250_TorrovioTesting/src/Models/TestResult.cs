namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The outcome of one test case run.
    /// </summary>
    public enum TestResult
    {
        /// <summary>The test did not finish (a legacy test that called no assert).</summary>
        NotCompleted,
        Success,
        Failure,
        ExceptionThrown,
        KnownIssue,
    }
}
