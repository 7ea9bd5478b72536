/*
 * Holds a recording's analysis: recognised user actions, reasoning, a suggested process name,
 * markdown, inputs and outputs, the automation analysis and orchestration fields. The collections
 * and AutomationAnalysis start empty, while the strings start null.
 */
using System.Collections.Generic;

namespace Torrovio.RASL.Design.Recording.Models;

public class RecordingAnalysis
{

    public List<UserAction> UserActions { get; set; } = new();

    public string Reasoning { get; set; }
    public string SuggestedProcessName { get; set; }
    public string ProcessMarkdown { get; set; }
    public List<ParameterDefinition> SuggestedInputs { get; set; } = new();
    public List<ParameterDefinition> SuggestedOutputs { get; set; } = new();
    public AutomationAnalysis AutomationAnalysis { get; set; } = new();

    public string OrchestrationAutomationName { get; set; }
    public string OrchestrationAutomationSummary { get; set; }
    public string OrchestrationRasl { get; set; }
}
