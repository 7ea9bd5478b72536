using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.MemberInfos;
using System.Reflection;

namespace Torrovio.Core.ScopedMembers.Services
{
    public interface IScopedMemberInfoProvider
    {
        IEnumerable<EventInfo> GetEventInfos(ComponentIdentity ownerId);
        IEnumerable<PropertyInfo> GetPropertyInfos(ComponentIdentity ownerId);
    }
}
