using Torrovio.RaltaRix;

namespace Torrovio.Automation.Design.Services;

[Service(typeof(IRecentMemberPrioritizationService), ServiceType.Design, SupportedContainers.Studio)]
public class RecentMemberPrioritizationService : IRecentMemberPrioritizationService { }
