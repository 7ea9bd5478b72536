using Torrovio.RaltaRix;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// The service the interface tab's member view models take when their design component is known
    /// (BaseInterfaceMemberViewModel); nothing of it is asked yet.
    /// </summary>
    [Service(typeof(IScopedMemberSelectionService), ServiceType.Transient, SupportedContainers.Studio)]
    public class ScopedMemberSelectionService : IScopedMemberSelectionService
    {
    }
}
