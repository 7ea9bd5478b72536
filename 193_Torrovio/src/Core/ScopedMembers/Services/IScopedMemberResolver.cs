using RaltaRix;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using RaltaRix.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.ScopedMembers.MemberInfos;
using Torrovio.Shared;
using System.Reflection;

namespace Torrovio.Core.ScopedMembers.Services
{
    public interface IScopedMemberResolver
    {
        EventInfo ResolveRedirectedEvent( RedirectedEventModel redirectedEventModel, out EventInfo redirectedEventInfo);
        EventInfo ResolveFabricatedEvent(string eventName, ComponentIdentity ownerId);
        PropertyInfo ResolveRedirectedProperty( RedirectedPropertyModel redirectedPropertyModel, out PropertyInfo redirectedPropertyInfo);
    }
}
