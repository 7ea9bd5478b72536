/*
 * Redirected member record holding the event prototype used to find the source event.
 */
using RaltaRix.CrossPlatform.Prototypes;

namespace Torrovio.Core.ScopedMembers.Models;

public class RedirectedEventModel : BaseRedirectedMemberModel
{
    public EventPrototypeSlim EventPrototype { get; set; } = null!;
}
