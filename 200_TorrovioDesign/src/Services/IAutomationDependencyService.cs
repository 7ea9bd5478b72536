/*
 * Declares a lookup from one design component's identity to the identities it depends on, returned
 * as a sequence for callers to enumerate.
 */
using System.Collections.Generic;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IAutomationDependencyService
{
    IEnumerable<ComponentIdentity> GetDependencies(ComponentIdentity designCompId);
}
