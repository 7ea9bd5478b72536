using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Design;
using System.ComponentModel.Design;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// A service that manages the target designer Verbs.
/// </summary>
public interface ITargetDesignerVerbService
{
    /// <summary>
    /// Initialized signals that the service is ready. GetVerbs depends on the container and adapter
    /// id given to Initialize, so call Initialize before asking for verbs.
    /// </summary>
    event EventHandler Initialized;

    /// <summary>
    /// Initializes the target designer verb service.
    /// </summary>
    /// <param name="targetDesignerContainer">The target designer container in which verbs will be located.</param>
    /// <param name="adapterId">The id of the adapter for which to provide these verbs.</param>
    void Initialize(ITargetDesignerContainer targetDesignerContainer, ComponentIdentity adapterId);

    /// <summary>
    /// Gets the adapter verbs that should be displayed for the target designer of the given target.
    /// </summary>
    /// <param name="target">The target for which to get the verbs.</param>
    /// <returns></returns>
    IEnumerable<DesignerVerb> GetVerbs(ITarget target);
}
