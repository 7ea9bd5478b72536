/*
 * Checks whether components, or a member of a component, are used. The overloads differ only in
 * whether some identities are excluded from the search. They also differ in whether the names of
 * the using automations come back as one string.
 */
using RaltaRix.Design;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Torrovio.RaltaRix.Design;

public interface IUsageHelperService
{
    /// <summary>
    /// Also returns the identities of the automations that use the member; this out value is
    /// nullable.
    /// </summary>
    bool IsMemberUsed(IComponent comp,
                      MemberInfo memberInfo,
                      out IEnumerable<ComponentIdentity>? automationIds);

    bool IsComponentUsed(IComponent comp);

    bool IsComponentUsed(IComponent comp,
                         IEnumerable<ComponentIdentity> excludeIds);

    bool IsComponentUsed(IComponent comp,
                         out string automationNames);

    bool IsComponentUsed(IComponent comp,
                         IEnumerable<ComponentIdentity> excludeIds,
                         out string automationNames);

    bool AreComponentsUsed(IEnumerable<IComponent> comps);

    bool AreComponentsUsed(IEnumerable<IComponent> comps,
                           IEnumerable<ComponentIdentity> excludeIds);

    bool AreComponentsUsed(IEnumerable<IComponent> comps,
                           out string automationNames);

    bool AreComponentsUsed(IEnumerable<IComponent> comps,
                           IEnumerable<ComponentIdentity> excludeIds,
                           out string automationNames);
}
