using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services;

/// <summary>
/// Moves a local component of an automation to the automation's Globals: the same component is made there, the
/// automation's blocks are pointed at it, the local one is removed, and the automation and Globals are saved.
/// </summary>
[Service(typeof(IComponentRelocationService), ServiceType.Singleton, SupportedContainers.Studio)]
public class ComponentRelocationService : IComponentRelocationService
{
    private readonly IGlobalContainerChangeServiceFactory mGlobalContainerChangeServiceFactory;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IHierarchyHelperService mHierarchyHelperService;
    private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
    private readonly IDesignerIndexService mDesignerIndexService;

    public ComponentRelocationService(IGlobalContainerChangeServiceFactory globalContainerChangeServiceFactory,
        IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService,
        IHierarchyHelperService hierarchyHelperService, IDesignComponentDependenciesService designComponentDependenciesService,
        IDesignerIndexService designerIndexService)
    {
        mGlobalContainerChangeServiceFactory = globalContainerChangeServiceFactory;
        mComponentDictionaryService = componentDictionaryService;
        mComponentInfoService = componentInfoService;
        mHierarchyHelperService = hierarchyHelperService;
        mDesignComponentDependenciesService = designComponentDependenciesService;
        mDesignerIndexService = designerIndexService;
    }

    /// <summary>
    /// A sited local component may move unless its type's <see cref="ScopeAttribute"/> forbids it.
    /// </summary>
    public bool CanMoveToGlobals(IComponent component)
    {
        if (component?.Site == null || ExtendedProperty.GetScope(component) != ConnectableScope.Local)
        {
            return false;
        }

        var scopeAttribute = mComponentInfoService.GetComponentType(component).GetCustomAttribute<ScopeAttribute>(true);
        return scopeAttribute == null || scopeAttribute.CanMoveToGlobals;
    }

    public void MoveToGlobals(IComponent component, ComponentIdentity automatorId)
    {
        if (component == null)
        {
            throw new ArgumentNullException(nameof(component));
        }

        if (ComponentIdentity.IsNullOrEmpty(automatorId))
        {
            throw new ArgumentNullException(nameof(automatorId));
        }

        if (!CanMoveToGlobals(component))
        {
            throw new InvalidOperationException($"{mComponentInfoService.GetName(component)} cannot be moved to Globals.");
        }

        var automation = mComponentDictionaryService.GetDesignComponent(automatorId, true);
        var localId = mComponentInfoService.GetUniqueId(component);

        // The same component, with the same name and property values, in the Globals the automation uses; the
        // extended properties (name, identity, scope) stay the new component's own.
        var changeService = mGlobalContainerChangeServiceFactory.CreateGlobalContainerChangeService(automatorId);
        var globalComponent = changeService.CreateComponent(mComponentInfoService.GetComponentType(component), mComponentInfoService.GetName(component));
        foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(component))
        {
            if (!property.IsReadOnly && property.Name != ExtendedProperty.Name && !property.Attributes.Contains(ExtendedProperty.FilterAttributes[0])
                && property.ShouldSerializeValue(component))
            {
                property.SetValue(globalComponent, property.GetValue(component));
            }
        }

        var globalId = mComponentInfoService.GetUniqueId(globalComponent);
        var globalsId = globalComponent.Site.GetService<IDesignComponent>(true).UniqueId;

        // The automation's connectable hosts of the local component now use the global one.
        var automationDesigner = ((IComponent)automation).Site.GetService<IAutomationDesigner>(true);
        var hosts = mHierarchyHelperService.GetAllChildren(automation).OfType<IConnectableHost>()
            .Where(h => h.InstanceUniqueId == localId).ToList();
        foreach (var host in hosts)
        {
            automationDesigner.Replace(mComponentInfoService.GetUniqueId((IComponent)host), globalId, false);
        }

        component.Site.GetService<IDesignerHost>(true).DestroyComponent(component);
        mDesignComponentDependenciesService.AddDependencies(automation, new[] { globalsId.ToString() });

        mDesignerIndexService.SaveDesigner(globalsId.ToString());
        mDesignerIndexService.SaveDesigner(automatorId.ToString());
    }
}
