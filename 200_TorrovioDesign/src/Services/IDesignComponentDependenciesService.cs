/*
 * Declares reading, adding and deleting a design component's dependencies as string ids, plus a
 * usage check for one id; add and delete report their outcome as a bool.
 */
using System.Collections.Generic;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IDesignComponentDependenciesService
{
    IEnumerable<string> GetDependencies(IDesignComponent designComponent);

    /// <summary>
    /// validateDependencies lets the caller ask for validation during the read; the one-argument
    /// overload takes no such choice.
    /// </summary>
    IEnumerable<string> GetDependencies(IDesignComponent designComponent, bool validateDependencies);

    bool AddDependencies(IDesignComponent designComponent, IEnumerable<string> ids);

    /// <summary>
    /// This overload takes DependencyInfo values instead of bare string ids.
    /// </summary>
    bool AddDependencies(IDesignComponent designComponent, IEnumerable<DependencyInfo> dependencies);

    bool DeleteDependencies(IDesignComponent designComponent, IEnumerable<string> ids);

    bool IsDependencyUsed(IDesignComponent designComponent, string id);
}
