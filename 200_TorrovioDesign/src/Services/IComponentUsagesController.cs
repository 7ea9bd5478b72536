/*
 * Declares starting a usages search for a component, with a flag marking it as a service or
 * static.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IComponentUsagesController
{
    void FindUsages(ComponentIdentity componentIdentity, bool isServiceOrStatic);
}
