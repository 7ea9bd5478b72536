using Newtonsoft.Json;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Models;
using Torrovio.RaltaRix.Query;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;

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

        /// <summary>The operators the field's type offers (the conditions editor fills them).</summary>
        [JsonIgnore]
        public RangeObservableCollection<ICompareOperator> Relationships { get; } = new RangeObservableCollection<ICompareOperator>();

        /// <summary>The value editor of the expected value.</summary>
        [JsonIgnore]
        public IMethodDescriptor SelectedFieldDescriptor { get; set; }

        /// <summary>True when the chosen operator takes an expected value.</summary>
        [JsonIgnore]
        public bool ContainsExpectedValue { get; set; }

        /// <summary>The value the field had in the last run of the test case.</summary>
        [JsonIgnore]
        public object ActualValue { get; set; }

        [JsonIgnore]
        public bool HasActualValue { get; set; }

        /// <summary>Clears the actual value and the compare result of the last run.</summary>
        public void Clear()
        {
            ActualValue = null;
            HasActualValue = false;
            CompareResult = false;
        }
    }
}
