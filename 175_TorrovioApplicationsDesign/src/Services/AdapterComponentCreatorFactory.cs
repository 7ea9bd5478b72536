/*
 * Singleton factory that gives each designer its own creator, ready for use. It resolves a new
 * IAdapterComponentCreator from the DI provider and calls Initialize with the given host and
 * services before returning it, so callers never receive an uninitialized creator.
 */
using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Services;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IAdapterComponentCreatorFactory), ServiceType.Singleton, SupportedContainers.Design | SupportedContainers.Studio)]
    public class AdapterComponentCreatorFactory : IAdapterComponentCreatorFactory
    {
        private readonly IDIProvider mDIProvider;
        public AdapterComponentCreatorFactory(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }
        #region IAdapterComponentCreatorFactory Members
        public IAdapterComponentCreator CreateComponentCreator(IDesignerHost designerHost, IAssemblyReferenceManager assemblyReferenceManager, IExtendedTypeResolutionService typeResolutionService)
        {
            var creator = mDIProvider.GetInstance<IAdapterComponentCreator>();
            // Null arguments surface here as ArgumentNullException from Initialize, and the
            // creator is then not returned.
            creator.Initialize(designerHost, assemblyReferenceManager, typeResolutionService);
            return creator;
        }
        #endregion
    }
}
