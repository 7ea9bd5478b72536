using Newtonsoft.Json;
using RaltaRix.Automation;
using RaltaRix.Design;
using System.Collections.Generic;
using Torrovio.Design.Models;

namespace Torrovio.Testing.Models
{
    public class TestCase : BaseTestData
    {
        public ComponentIdentity TestCaseId { get; set; }
        public string TestCaseName { get; set; }
        public string Description { get; set; }
        public ComponentIdentity AutomationId { get; set; }
        public int SortOrder { get; set; }
        public bool IgnoreResults { get; set; }
        public bool IncludeInBatchExecution { get; set; }
        public AIGenerated AIGenerationStatus { get; set; }
        public bool AdvancedConditionEnabled { get; set; }
        public string AdvancedConditionalExpression { get; set; }
        public bool IsExpressionValid { get; set; }
        public ComponentIdentity SetupAutomationId { get; set; }
        public ComponentIdentity CleanupAutomationId { get; set; }
        public ExecutionStatus ExecutionStatus { get; set; }
        public List<ComponentIdentity> SupportedEnvironments { get; } = new List<ComponentIdentity>();
        public List<OutcomeCondition> OutcomeConditions { get; } = new List<OutcomeCondition>();
        [JsonIgnore]
        public Dictionary<string, object> LastRunAutomationResults { get; set; }
    }
}
