/*
 * Contract returning startup component identities, with an overload taking a context id.
 */
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.Runtime.Core.Services
{
    public interface IStartupIdResolver
    {
        IEnumerable<ComponentIdentity> GetStartupIds();
        IEnumerable<ComponentIdentity> GetStartupIds(string contextId);
    }
}
