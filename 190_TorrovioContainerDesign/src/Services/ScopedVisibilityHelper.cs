using RaltaRix.Design;
using Torrovio.Container.Design.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Container.Design.Services
{
    /// <summary>
    /// Changes whom a component scoped in a container is visible to, by writing the component's IsExternal flag:
    /// public components are external, the others are not.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IScopedVisibilityHelper), ServiceType.Application, SupportedContainers.Desktop)]
    public class ScopedVisibilityHelper : IScopedVisibilityHelper
    {
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;

        public ScopedVisibilityHelper(IWorkspaceIndexService workspaceIndexService, IStudioScopedAutomationHelper scopedAutomationHelper, IDesignComponentHelperService designComponentHelperService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mScopedAutomationHelper = scopedAutomationHelper;
            mDesignComponentHelperService = designComponentHelperService;
        }

        /// <inheritdoc/>
        public bool UpdateScopedVisibility(ComponentIdentity scopedComponentId, ComponentIdentity ownerId, InterfaceVisibilityType visibility)
        {
            if (ComponentIdentity.IsNullOrEmpty(scopedComponentId) || ComponentIdentity.IsNullOrEmpty(ownerId))
            {
                return false;
            }

            var file = mWorkspaceIndexService.GetFileById(scopedComponentId.ToString());
            if (file == null || !mScopedAutomationHelper.IsScopedToContainer(file.Id, ownerId.ToString()))
            {
                return false;
            }

            mDesignComponentHelperService.UpdateDesignComponentIsExternal(file.Path, visibility == InterfaceVisibilityType.Public);
            return true;
        }
    }
}
