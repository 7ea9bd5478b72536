/*
 * Reports Products.RUNTIME3 as the runtime product name and is registered as transient in the
 * workstation, runtime, test and launcher containers.
 */
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.Updater.TypeManagement;

namespace Torrovio.Runtime.Updater.Services
{
    [Service(typeof(IRuntimeProductNameService),
        ServiceType.Transient,
        SupportedContainers.WorkstationProduction |
        SupportedContainers.WorkstationTest |
        SupportedContainers.Runtime |
        SupportedContainers.RuntimeTest |
        SupportedContainers.RuntimeLauncher)]
    public class RuntimeProductNameService : IRuntimeProductNameService
    {
        public string RuntimeProductName => Products.RUNTIME3;
    }
}
