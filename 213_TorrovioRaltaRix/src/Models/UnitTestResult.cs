namespace Torrovio.RaltaRix.Models
{
    /// <summary>
    /// Represents the result of a unit test.
    /// </summary>
    public class UnitTestResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether the test passed.
        /// </summary>
        public bool Passed { get; set; }
        /// <summary>
        /// Gets or sets the test message.
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this is a known issue.
        /// </summary>
        public bool KnownIssue { get; set; }
        /// <summary>
        /// Gets or sets the known issue message.
        /// </summary>
        public string KnownIssueMessage { get; set; }
    }
}
