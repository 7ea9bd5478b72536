/*
 * Looks up match-state keys, and the friendly name for a key id, within a given component
 * identity.
 */
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Applications.Services
{
    public interface IMatchStateKeyService
    {
        string GetFriendlyNameForKey(ComponentIdentity componentId, string keyId);
        IEnumerable<Models.MatchStateKey> GetKeys(ComponentIdentity componentId);
    }
}
