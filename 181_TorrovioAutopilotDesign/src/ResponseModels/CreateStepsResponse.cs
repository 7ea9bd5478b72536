/*
 * Collects the steps, parameters, variables and related metadata of one automation. Steps is
 * getter-only, so callers add to the list it starts with instead of replacing it. InputParameters,
 * OutputParameters, Includes, LocalVariables, GlobalComponents and Services start as null, while
 * the remaining collections start empty.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  /// <summary>
  /// The debugger summary reads Includes.Count and Steps.Count, and shows the automation name
  /// without quotes.
  /// </summary>
  [DebuggerDisplay("Automation - {AutomationName,nq}, Include Count = {Includes.Count}, Step Count = {Steps.Count}")]
  public class CreateStepsResponse
  {
    public List<BaseAutomationStep> Steps { get; } = new List<BaseAutomationStep>();
    /// <summary>
    /// A public field rather than a property, and null until something assigns it.
    /// </summary>
    public Dictionary<string, string> InputParameters;
    public Dictionary<string, string> OutputParameters;
    public string Reasoning { get; set; }
    public string StepDescription { get; set; }
    public string AutomationName { get; set; }
    public string CandidateAutomation { get; set; }
    public string CandidateAutomationSummary { get; set; }
    public List<string> Includes { get; set; }
    public Dictionary<string, string> LocalVariables { get; set; }
    public Dictionary<string, string> GlobalComponents { get; set; }
    public List<string> Services { get; set; }
    public List<BaseAutomationStep> StepsBeforeBestPractices { get; set; } = new List<BaseAutomationStep>();
    public Dictionary<string, string> ControlsCreatedWithDifferentName { get; set; } = new Dictionary<string, string>();
    public List<string> CompletedStepSummaries { get; set; } = new List<string>();
    public bool GoalCompleted { get; set; }
    public List<DurableMemoryWrite> DurableMemoryWrites { get; set; } = new List<DurableMemoryWrite>();
    public string AutomationCategory { get; set; }

    /// <summary>
    /// Runs after deserialization so that ControlsCreatedWithDifferentName is never null, even when
    /// the payload set it to null explicitly.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [OnDeserialized]
    internal void OnDeserializedMethod(StreamingContext context)
    {
      ControlsCreatedWithDifferentName ??= new Dictionary<string, string>();
    }
  }
}
