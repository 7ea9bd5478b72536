/*
 * Declares lookup of scoped automation ids by design component or by its id, optionally including
 * private ones. It also declares scope checks that can return the container id.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Torrovio.RaltaRix.Services
{
    public interface IScopedAutomationHelper
    {
        IEnumerable<string> GetScopedAutomationIds(IComponent designComponent, bool includePrivate);
        IEnumerable<string> GetScopedAutomationIds(string designComponentId, bool includePrivate);

        bool IsScoped(string componentId);
        bool IsScoped(string componentId, out string containerId);
    }
}
