using Torrovio.Design.Models;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// One condition a test case's outcome is checked by: a field of the result compared to an expected value.
    /// </summary>
    public class OutcomeCondition
    {
        public int Id { get; set; }
        public ParamTestData Field { get; set; }
        public CompareOperator Relationship { get; set; }
        public object ExpectedValue { get; set; }
        public bool CompareResult { get; set; }
        public string FailureMessage { get; set; }
    }
}
