/*
 * Declares upkeep of dependency usages on an automator. It covers updates for a new component, for
 * all dependencies or for one, removal announced by DependencyRemoved, and a refresh across open
 * automations.
 */
using System;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IDependencyMaintenanceService
{
    event EventHandler<DependencyEventArgs> DependencyRemoved;

    void UpdateNewComponentDependencyUsage(ComponentIdentity uniqueId, IAutomator automator);
    void UpdateAllDependencyUsages(IAutomator automator);
    /// <summary>
    /// Unlike the other update calls, this one returns a bool reporting an outcome for the single
    /// dependency.
    /// </summary>
    bool UpdateDependencyUsage(ComponentIdentity dependencyId, IAutomator automator);
    void RemoveDependency(ComponentIdentity dependencyId, IAutomator automator);
    void UpdateOpenAutomationDependencyUsages(ComponentIdentity dependencyId);
    /// <summary>
    /// Judges a single connectable host on its own, without an automator argument.
    /// </summary>
    bool ShouldUpdateDependency(IConnectableHost host);
}
