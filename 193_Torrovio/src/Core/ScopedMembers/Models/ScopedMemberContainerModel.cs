/*
 * Groups one component's redirected properties, redirected events and fabricated event names. The
 * lists are created once and are filled in place, never replaced.
 */
using RaltaRix.Design;

namespace Torrovio.Core.ScopedMembers.Models;

/// <summary>
/// Collection of scoped members for a component.
/// </summary>
public class ScopedMemberContainerModel
{
    public ComponentIdentity DesignComponentId { get; set; }
    public List<RedirectedPropertyModel> RedirectedProperties { get; } = new();
    public List<RedirectedEventModel> RedirectedEvents { get; } = new();
    public List<string> FabricatedEvents { get; } = new();
}
