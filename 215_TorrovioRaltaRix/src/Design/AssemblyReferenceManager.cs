using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace Torrovio.RaltaRix.Design;

/// <summary>
/// Keeps the assembly references of the design component a component is being created in: an assembly the type
/// resolution service references meanwhile (the created component's, one the creator references) is added to that
/// design component's references, which are saved with it. Outside a creation nothing is added.
/// </summary>
[Service(typeof(IAssemblyReferenceManager), ServiceType.Singleton, SupportedContainers.Designer | SupportedContainers.Studio)]
public class AssemblyReferenceManager : IAssemblyReferenceManager
{
    private IDesignComponent mCreatingDesignComponent;

    public AssemblyReferenceManager(IExtendedTypeResolutionService typeResolutionService)
    {
        typeResolutionService.AssemblyReferenced += TypeResolutionService_AssemblyReferenced;
    }

    public void SetCreatingDesignComponent(IDesignComponent designComponent)
    {
        mCreatingDesignComponent = designComponent;
    }

    public void ClearCreatingDesignComponent()
    {
        mCreatingDesignComponent = null;
    }

    private void TypeResolutionService_AssemblyReferenced(object sender, AssemblyEventArgs e)
    {
        var references = mCreatingDesignComponent?.AssemblyReferences;
        if (references != null && !references.Contains(e.OriginalAssemblyName))
        {
            references.Add(e.OriginalAssemblyName);
        }
    }
}
