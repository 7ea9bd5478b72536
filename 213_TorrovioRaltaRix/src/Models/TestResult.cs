namespace Torrovio.RaltaRix.Models
{
    /// <summary>
    /// Represents the result of a test execution.
    /// </summary>
    public class TestResult
    {
        /// <summary>
        /// Gets or sets the automation ID.
        /// </summary>
        public string AutomationId { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to close applications.
        /// </summary>
        public bool CloseApplications { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to perform a replay.
        /// </summary>
        public bool PerformReplay { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether to test again.
        /// </summary>
        public bool TestAgain { get; set; }
    }
}
