/*
 * Reports per component which object explorer features are enabled, working on the component's
 * resolved type rather than its instance. SupportsFeature reads
 * ObjectExplorerCapabilitiesAttribute from that type and maps each ObjectExplorerFeature to one of
 * its flags. SupportsSelectionChange reads ObjectExplorerSelectionChangeAttribute through
 * TypeDescriptor. In both methods a missing attribute means the feature is allowed, so only types
 * that carry an attribute can turn something off.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Services;

[Service(typeof(IObjectExplorerCapabilitiesService), ServiceType.Standalone, SupportedContainers.Form | SupportedContainers.UserControl)]
public class ObjectExplorerCapabilitiesService : IObjectExplorerCapabilitiesService
{
    #region Fields
    //Initialized in constructor and never changed
    private readonly IComponentInfoService mComponentInfoService;
    #endregion

    #region Constructor

    public ObjectExplorerCapabilitiesService(IComponentInfoService componentInfoService)
    {
        this.mComponentInfoService = componentInfoService;
    }
    #endregion

    #region IObjectExplorerCapabilitiesService Implementation

    /// <summary>
    /// Resolves the type, looks up the attribute on it or on a base class (inherit is true), and
    /// returns the matching flag. For example, a type whose attribute sets SupportsDragDrop to
    /// false gives false for DragDrop and still follows the other flags for the other features.
    /// </summary>
    public bool SupportsFeature(IComponent component, ObjectExplorerFeature feature)
    {
        if(component == null)
        {
            throw new ArgumentNullException("component");
        }

        Type componentType = mComponentInfoService.GetComponentType(component);
        // When the type cannot be resolved, componentType is null and the null-conditional leaves
        // the attribute null, so the component is treated as supporting every feature.
        ObjectExplorerCapabilitiesAttribute capabilityAttribute = componentType?.GetCustomAttribute<ObjectExplorerCapabilitiesAttribute>(true);
        if(capabilityAttribute == null)
        {
            return true;
        }

        switch(feature)
        {
            case ObjectExplorerFeature.FindUsages:
                return capabilityAttribute.SupportsFindUsages;
            case ObjectExplorerFeature.CreateTypeExtension:
                return capabilityAttribute.SupportsCreateTypeExtension;
            case ObjectExplorerFeature.CreateComponentExtension:
                return capabilityAttribute.SupportsCreateComponentExtension;
            case ObjectExplorerFeature.HideShow:
                return capabilityAttribute.SupportsHideShow;
            case ObjectExplorerFeature.DragDrop:
                return capabilityAttribute.SupportsDragDrop;
            case ObjectExplorerFeature.MatchStatus:
                return capabilityAttribute.SupportsMatchStatus;
            case ObjectExplorerFeature.HideOnSingleChild:
                return capabilityAttribute.SupportsHideOnSingleChild;
            case ObjectExplorerFeature.PropertyGridEditor:
                return capabilityAttribute.SupportsPropertyGridEditor;
            // Features with no mapped flag are reported as supported.
            default:
                return true;
        }
    }

    public bool SupportsSelectionChange(IComponent component)
    {
        if(component == null)
        {
            throw new ArgumentNullException("component");
        }

        Type componentType = mComponentInfoService.GetComponentType(component);
        // TypeDescriptor returns the type's attributes as the component model sees them, which can
        // include attributes added through type description providers as well as declared ones.
        // Only the first matching attribute is used.
        var attributes = TypeDescriptor.GetAttributes(componentType).OfType<ObjectExplorerSelectionChangeAttribute>();
        var attribute = attributes.FirstOrDefault();
        // Selection change is allowed unless an attribute is present and sets
        // SuppressSelectionChange.
        return attribute == null || !attribute.SuppressSelectionChange;
    }
    #endregion
}
