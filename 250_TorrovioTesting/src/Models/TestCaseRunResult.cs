/*
 * Outcome of one test case run as a result and a message, with the automation result left out of
 * Newtonsoft JSON serialization.
 */
using Newtonsoft.Json;
using Torrovio.RaltaRix.Models;

namespace Torrovio.Testing.Models
{
    public class TestCaseRunResult
    {
        public TestResult TestResult { get; set; }
        public string Message { get; set; }
        [JsonIgnore]
        public AutomationResult AutomationResult { get; set; }
    }
}
