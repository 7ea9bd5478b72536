using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Testing.Models
{
    /// <summary>
    /// The test data (inputs and return value) kept for one automation, against the signature it was taken with.
    /// </summary>
    public class AutomationTestDataSet
    {
        public ComponentIdentity AutomationId { get; set; }
        public MethodPrototypeSlim Signature { get; set; }
        public List<TestData> TestDataEntries { get; } = new List<TestData>();
    }
}
