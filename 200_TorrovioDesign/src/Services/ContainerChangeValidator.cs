using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Design.Services;

/// <summary>
/// Tells whether an automation may leave its container or enter another: the private (not external) items of a
/// container are seen only inside it, so an automation that uses private items of a container must stay in it.
/// </summary>
[Service(typeof(IContainerChangeValidator), ServiceType.Singleton, SupportedContainers.Studio)]
public class ContainerChangeValidator : IContainerChangeValidator
{
    protected internal const string CANNOT_MOVE_OUT_FORMAT = "'{0}' cannot be moved out of '{1}' because it uses private items of '{1}': {2}.";
    protected internal const string CANNOT_MOVE_INTO_FORMAT = "'{0}' cannot be moved into '{1}' because it uses private items of another container: {2}.";

    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
    private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
    private readonly IComponentInfoService mComponentInfoService;

    public ContainerChangeValidator(IComponentDictionaryService componentDictionaryService,
        IDesignComponentDependenciesService designComponentDependenciesService,
        IStudioScopedAutomationHelper scopedAutomationHelper, IComponentInfoService componentInfoService)
    {
        mComponentDictionaryService = componentDictionaryService;
        mDesignComponentDependenciesService = designComponentDependenciesService;
        mScopedAutomationHelper = scopedAutomationHelper;
        mComponentInfoService = componentInfoService;
    }

    public bool CanMoveOutOfContainer(ComponentIdentity designCompId, out string errorMessage)
    {
        errorMessage = string.Empty;
        var sourceContainerId = mScopedAutomationHelper.GetScopedContainerId(CheckId(designCompId));
        if (string.IsNullOrEmpty(sourceContainerId))
        {
            return true;
        }

        var privateItems = GetPrivateDependencies(designCompId, containerId => containerId == sourceContainerId);
        if (privateItems.Count == 0)
        {
            return true;
        }

        errorMessage = string.Format(CANNOT_MOVE_OUT_FORMAT, mComponentInfoService.GetName(designCompId),
            mComponentInfoService.GetName(new ComponentIdentity(sourceContainerId)), string.Join(", ", privateItems));
        return false;
    }

    public bool CanMoveIntoContainer(ComponentIdentity designCompId, string targetContainerId, out string errorMessage)
    {
        CheckId(designCompId);
        if (string.IsNullOrWhiteSpace(targetContainerId))
        {
            throw new ArgumentNullException(nameof(targetContainerId));
        }

        errorMessage = string.Empty;
        var privateItems = GetPrivateDependencies(designCompId, containerId => containerId != targetContainerId);
        if (privateItems.Count == 0)
        {
            return true;
        }

        errorMessage = string.Format(CANNOT_MOVE_INTO_FORMAT, mComponentInfoService.GetName(designCompId),
            mComponentInfoService.GetName(new ComponentIdentity(targetContainerId)), string.Join(", ", privateItems));
        return false;
    }

    private static string CheckId(ComponentIdentity designCompId)
    {
        if (ComponentIdentity.IsNullOrEmpty(designCompId))
        {
            throw new ArgumentNullException(nameof(designCompId));
        }

        return designCompId.ToString();
    }

    // The names of the private items the component uses whose container the predicate picks.
    private List<string> GetPrivateDependencies(ComponentIdentity designCompId, Func<string, bool> isLostContainer)
    {
        var designComponent = mComponentDictionaryService.GetDesignComponent(designCompId, true);
        var names = new List<string>();
        foreach (var dependencyId in mDesignComponentDependenciesService.GetDependencies(designComponent))
        {
            var containerId = mScopedAutomationHelper.GetScopedContainerId(dependencyId);
            if (string.IsNullOrEmpty(containerId) || !isLostContainer(containerId))
            {
                continue;
            }

            var dependency = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(dependencyId), false);
            if (dependency?.ComponentInfo != null && !dependency.ComponentInfo.IsExternal)
            {
                names.Add(dependency.Name);
            }
        }

        return names;
    }
}
