/*
 * Redirected member record holding the property prototype matched against the source component's
 * type.
 */
using RaltaRix.CrossPlatform.Prototypes;

namespace Torrovio.Core.ScopedMembers.Models;

public class RedirectedPropertyModel : BaseRedirectedMemberModel
{
    public PropertyPrototypeSlim PropertyPrototype { get; set; } = null!;
}
