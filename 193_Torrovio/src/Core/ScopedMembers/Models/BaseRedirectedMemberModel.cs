/*
 * Base data for a member taken from one component's member and exposed on another component.
 */
using RaltaRix.Design;

namespace Torrovio.Core.ScopedMembers.Models;

public abstract class BaseRedirectedMemberModel
{
    public ComponentIdentity OwnerId { get; set; }

    public string RedirectedMemberName { get; set; } = null!;

    public ComponentIdentity DirectedFromId { get; set; }
}
