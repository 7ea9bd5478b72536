using Torrovio.RaltaRix.Models.Application;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// The hierarchy of an autopilot task's target component: its name and id, technology, and the hierarchy, method and
/// interrogated-controls JSON sent to the AI.
/// </summary>
public class ComponentHierarchyResult
{
    public string ComponentName { get; set; }

    public string ComponentId { get; set; }

    public string Technology { get; set; }

    public string HierarchyJson { get; set; }

    public string MethodJson { get; set; }

    public string InterrogatedHierarchyJson { get; set; }

    public ApplicationModel ApplicationModel { get; set; }
}
