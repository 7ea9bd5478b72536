/*
 * Reports Studio as the container type every time it is asked, with no dependencies or state.
 */
using RaltaRix.Automation;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Design.Services
{
    [Service(typeof(IContainerTypeService), ServiceType.Persistent, SupportedContainers.Studio)]
    public class StudioContainerTypeService : IContainerTypeService
    {
        public ContainerType GetContainerType()
        {
            return ContainerType.Studio;
        }
    }
}
