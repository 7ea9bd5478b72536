using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.ScopedMembers.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Design.Services;

/// <summary>
/// The members of a container's interface (its scoped members) that come from a component of a designer: the properties
/// and events the container redirects from it, and the property a getter or setter automation fabricates. The container is
/// the one the component's automation is scoped in, or its own design component. A component whose members the interface
/// redirects cannot be deleted (DesignerHostCommandInvoker): the interface would lose them.
/// </summary>
[Service(typeof(IScopedMemberNameLoaderService), ServiceType.Singleton, SupportedContainers.Studio)]
public class ScopedMemberNameLoaderService : IScopedMemberNameLoaderService
{
    private readonly IScopedMemberService mScopedMemberService;
    private readonly IScopedAutomationHelper mScopedAutomationHelper;
    private readonly IAutomationMemberInfoService mAutomationMemberInfoService;

    public ScopedMemberNameLoaderService(IScopedMemberService scopedMemberService, IScopedAutomationHelper scopedAutomationHelper, IAutomationMemberInfoService automationMemberInfoService)
    {
        mScopedMemberService = scopedMemberService;
        mScopedAutomationHelper = scopedAutomationHelper;
        mAutomationMemberInfoService = automationMemberInfoService;
    }

    public bool CanDeleteComponent(IComponent component, out string message)
    {
        var names = GetRedirectedPropertyNames(component).Concat(GetRedirectedEventNames(component)).ToList();
        message = names.Count == 0 ? null : $"'{component.Site?.Name}' cannot be deleted: the container's interface redirects its members {string.Join(", ", names)}.";
        return names.Count == 0;
    }

    public IEnumerable<string> GetRedirectedPropertyNames(IComponent component)
    {
        return Redirected(component, mScopedMemberService.GetRedirectedProperties);
    }

    public IEnumerable<string> GetFabricatedPropertyNames(IComponent component)
    {
        var id = component.GetUniqueId().ToString();
        if (mAutomationMemberInfoService.TryGetGetterInfo(id, out var name, out _) || mAutomationMemberInfoService.TryGetSetterInfo(id, out name, out _))
        {
            return new[] { name };
        }

        return Enumerable.Empty<string>();
    }

    public IEnumerable<string> GetRedirectedEventNames(IComponent component)
    {
        return Redirected(component, mScopedMemberService.GetRedirectedEvents);
    }

    private IEnumerable<string> Redirected(IComponent component, System.Func<ComponentIdentity, IEnumerable<BaseRedirectedMemberModel>> members)
    {
        var id = component.GetUniqueId();
        var container = mScopedAutomationHelper.IsScoped(id.ParentId.ToString(), out var containerId) ? new ComponentIdentity(containerId) : id.ParentId;
        return members(container).Where(m => m.DirectedFromId == id).Select(m => m.RedirectedMemberName).ToList();
    }
}
