using System.Reflection;
using RaltaRix.Design;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.ScopedMembers.Services;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// Adds, changes and removes the redirected properties and the redirected and fabricated events of a container.
    /// </summary>
    public interface IScopedMemberManager : IScopedMemberService
    {
        RedirectedPropertyModel AddRedirectedProperty(ComponentIdentity ownerId, string propertyName, ComponentIdentity redirectedCompId, PropertyInfo propertyInfo, bool readOnly);
        RedirectedPropertyModel SetReadOnly(ComponentIdentity ownerId, string propertyName, bool readOnly);
        RedirectedEventModel AddRedirectedEvent(string eventName, ComponentIdentity redirectedCompId, EventInfo eventInfo);
        void AddFabricatedEvent(string eventName, ComponentIdentity designCompId);
        void RemoveProperty(string propertyName, ComponentIdentity ownerId);
        void RemoveEvent(string eventName, ComponentIdentity ownerId);
    }
}
