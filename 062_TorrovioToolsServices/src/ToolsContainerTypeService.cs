/*
 * Always answers ContainerType.Tools; ToolsRegistrationService registers it directly as a
 * transient IContainerTypeService.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Tools.Services
{
    [Service(typeof(IContainerTypeService), ServiceType.Ctor, SupportedContainers.None)]
    public class ToolsContainerTypeService : IContainerTypeService
    {
        public ContainerType GetContainerType()
        {
            return ContainerType.Tools;
        }
    }
}
