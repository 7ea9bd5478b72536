/*
 * Holds one result as four settable, nullable properties with no logic of their own: component
 * tasks, a goal summary, a user message and durable memory writes.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Shared;
using ComponentTask = Torrovio.Autopilot.Design.ResponseModels.ComponentTask;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

public class ComponentTaskResult
{
    /// <summary>
    /// Left null until set, so readers must tell a missing task list apart from an empty one.
    /// </summary>
    public IEnumerable<ComponentTask>? Tasks { get; set; }
    public string? GoalSummary { get; set; }
    public string? UserMessage { get; set; }
    public List<DurableMemoryWrite>? DurableMemoryWrites { get; set; }
}
