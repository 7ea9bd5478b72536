using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Design;
using System.ComponentModel.Design;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Gives the verbs of the target designer that the adapter's target designer container holds for a target.
/// </summary>
[Service(typeof(ITargetDesignerVerbService), ServiceType.Transient, SupportedContainers.Studio | SupportedContainers.Team)]
public class TargetDesignerVerbService : ITargetDesignerVerbService
{
    private ITargetDesignerContainer mTargetDesignerContainer;

    public event EventHandler Initialized;

    public void Initialize(ITargetDesignerContainer targetDesignerContainer, ComponentIdentity adapterId)
    {
        if (ComponentIdentity.IsNullOrEmpty(adapterId))
        {
            throw new ArgumentNullException(nameof(adapterId));
        }

        mTargetDesignerContainer = targetDesignerContainer ?? throw new ArgumentNullException(nameof(targetDesignerContainer));
        Initialized?.Invoke(this, EventArgs.Empty);
    }

    public IEnumerable<DesignerVerb> GetVerbs(ITarget target)
    {
        if (target == null)
        {
            throw new ArgumentNullException(nameof(target));
        }

        if (mTargetDesignerContainer == null)
        {
            throw new InvalidOperationException($"{nameof(Initialize)} was not called for adapter verbs.");
        }

        var designer = mTargetDesignerContainer.GetDesigner(target);
        return designer?.Verbs?.Cast<DesignerVerb>().ToList() ?? new List<DesignerVerb>();
    }
}
