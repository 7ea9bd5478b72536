using Newtonsoft.Json;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.SchemaModeling.Runtime.TestFramework;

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
