/*
 * Declares read-only lookups on a connectable host passed as a plain IComponent: member details,
 * instance name, instance identity and member prototype collection.
 */
using System.ComponentModel;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IConnectableInfoService
{
    string GetMemberDetails(IComponent connectableHostComp);
    string GetInstanceName(IComponent connectableHostComp);
    ComponentIdentity GetInstanceUniqueId(IComponent connectableHostComp);
    MemberPrototypeCollection GetMemberPrototype(IComponent connectableHostComp);
}
