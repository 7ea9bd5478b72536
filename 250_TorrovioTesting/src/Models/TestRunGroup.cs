/*
 * Abstract base for the aggregate outcome of a group of test runs: an overall success flag, a
 * count for each result category and the total.
 */
namespace Torrovio.Testing.Models
{
    public abstract class TestRunGroup : BaseTestRun
    {
        public bool Success { get; set; }
        public int SuccessCount { get; set; }
        public int FailureCount { get; set; }
        public int DidNotFinishCount { get; set; }
        public int KnownIssueCount { get; set; }
        public int ExceptionCount { get; set; }
        public int TotalTests { get; set; }
    }
}
