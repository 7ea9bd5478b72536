/*
 * Turns the recent-member history for an instance or type into a plain sequence of members, capped
 * at the recent-member service's limit.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Automation.Design.Services;

[Service(typeof(IRecentMemberPrioritizationService), ServiceType.Design, SupportedContainers.Studio)]
public class RecentMemberPrioritizationService : IRecentMemberPrioritizationService
{
    private readonly IRecentMemberService mRecentMemberService;

    public RecentMemberPrioritizationService(IRecentMemberService recentMemberService)
    {
        mRecentMemberService = recentMemberService;
    }

    /// <summary>
    /// The members of the instance or type used most recently that it still has, most recent first.
    /// </summary>
    public IEnumerable<MemberInfo> GetPrioritizedMembers(object instanceOrType)
    {
        // Entries that are unavailable or have no member are dropped. If the history call returns
        // null, the null-conditional and coalescing operators give an empty sequence instead.
        return mRecentMemberService.GetRecentMembers(instanceOrType, RecentMemberService.RECENT_MEMBER_LIMIT)?
            .Where(m => m.IsAvailable && m.Member != null)
            .Select(m => m.Member) ?? Enumerable.Empty<MemberInfo>();
    }
}
