/*
 * Describes one task to be carried out on a named component, with fields that are serialized to
 * JSON and fields that only live at runtime. Completion state, step summaries and the component
 * and designer identities are [JsonIgnore], so they are never written to JSON and never read back
 * from it. The two boolean flags are always written, even when false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class ComponentTask
  {
    public string ComponentName { get; set; }
    public ComponentTaskType ComponentType { get; set; }
    public string Task { get; set; }
    public string TaskSummary { get; set; }
    public string TaskSummaryWithComponent { get; set; }
    
    /// <summary>
    /// Runtime-only progress flag; because JSON never carries it, a freshly deserialized task
    /// always starts as not completed.
    /// </summary>
    [JsonIgnore]
    public bool TaskCompleted { get; set; }
    [JsonIgnore]
    public List<string> CompletedStepSummaries { get; set; } = new List<string>();
    [JsonIgnore]
    public ComponentIdentity ComponentId { get; set; }
    [JsonIgnore]
    public ComponentIdentity DesignerId { get; set; }

    /// <summary>
    /// DefaultValueHandling.Include makes Newtonsoft emit the value even when it is false and the
    /// serializer settings would otherwise drop default values.
    /// </summary>
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public bool IsNewComponent { get; set; }
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
    public bool TopLevel { get; set; }
  }
}
