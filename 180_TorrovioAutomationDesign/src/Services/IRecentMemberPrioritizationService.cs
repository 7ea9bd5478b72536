using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Defines an interface to expose methods related to member prioritization usage tracking and retrieval.
    /// </summary>
    public interface IRecentMemberPrioritizationService
    {
        /// <summary>
        /// Returns list of prioritized members for given instance or type.
        /// </summary>
        /// <param name="instanceOrType"></param>
        IEnumerable<MemberInfo> GetPrioritizedMembers(object instanceOrType);
    }
}
