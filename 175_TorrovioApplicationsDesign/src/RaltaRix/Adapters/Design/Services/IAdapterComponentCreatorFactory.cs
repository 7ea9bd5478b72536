using RaltaRix.TypeManagement;
using Torrovio.RaltaRix.Design;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters.Design.Services;

/// <summary>
/// Each creator is made for one designer host, together with that host's assembly reference manager
/// and type resolution service.
/// </summary>
public interface IAdapterComponentCreatorFactory
{
    /// <summary>
    /// Returns an instance of an IAdapterComponentCreator.
    /// </summary>
    /// <param name="designerHost">The designer host for which the creator is being created.</param>
    /// <param name="assemblyReferenceManager">The assembly reference manager for which the creator is being created.</param>
    /// <param name="typeResolutionService">The type resolution service for which the creator is being created.</param>
    /// <returns></returns>
    IAdapterComponentCreator CreateComponentCreator(IDesignerHost designerHost, IAssemblyReferenceManager assemblyReferenceManager, IExtendedTypeResolutionService typeResolutionService);
}
