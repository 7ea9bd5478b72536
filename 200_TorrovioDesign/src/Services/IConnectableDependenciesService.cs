/*
 * Declares two queries within one automation for connectable hosts that depend on a given
 * dependency id: one returns the hosts, the other only whether any exist.
 */
using System.Collections.Generic;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IConnectableDependenciesService
{
    IEnumerable<IConnectableHost> GetDependentConnectableHosts(IDesignComponent automation, ComponentIdentity dependencyId);
    bool HasDependentConnectableHosts(IDesignComponent automation, ComponentIdentity dependencyId);
}
