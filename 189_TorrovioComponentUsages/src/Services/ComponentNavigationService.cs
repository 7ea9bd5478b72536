/*
 * Answers find-usages queries by locating the blocks inside automations that refer to a component.
 * The single-argument GetUsages works on a live component. It resolves the component through the
 * component dictionary and gets candidate automations from the dependency service plus the
 * component's own automation. It then walks the children of each automation and keeps connectable
 * hosts whose instance id, parent id, event source list or entry point method ties them to the
 * component. The three-argument overload sends services and static members to a search over the
 * project model's blocks by instance name. It expands project assets into the automations they
 * contain and can drop usages located in asset items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.ProjectAnalysis.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Component.Usages.Services
{
  [ServiceAttribute(typeof(IComponentNavigationService), ServiceType.Local, SupportedContainers.Studio)]
  public class ComponentNavigationService : IComponentNavigationService
  {
    private readonly IAutomationDependencyService mAutomationDependencyService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IConnectableInfoService mConnectableInfoService;
    private readonly IHierarchyHelperService mHierarchyHelperService;
    private readonly ILogger mLogger;
    private readonly IAssetManager mAssetManager;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IProjectModelService mProjectModelService;

    public ComponentNavigationService(IAutomationDependencyService automationDependencyService,
      IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService,
      IConnectableInfoService connectableInfoService, IHierarchyHelperService hierarchyHelperService,
      ILogger logger, IAssetManager assetManager, IWorkspaceIndexService workspaceIndexService, IProjectModelService projectModelService)
    {
      mAutomationDependencyService = automationDependencyService;
      mComponentDictionaryService  = componentDictionaryService;
      mComponentInfoService        = componentInfoService;
      mConnectableInfoService      = connectableInfoService;
      mHierarchyHelperService      = hierarchyHelperService;
      mLogger                      = logger;
      mAssetManager                = assetManager;
      mWorkspaceIndexService       = workspaceIndexService;
      mProjectModelService         = projectModelService;
    }

    public IEnumerable<ComponentUsage> GetUsages(ComponentIdentity componentId)
    {
      if (ComponentIdentity.IsNullOrEmpty(componentId))
      {
        throw new ArgumentNullException(nameof(componentId));
      }
      IComponent component = mComponentDictionaryService.Get(componentId, false);
      // An id the dictionary does not return gives an empty result rather than an error.
      if (component == null)
      {
        return Array.Empty<ComponentUsage>();
      }
      {
        // A HiddenTypeProxy whose parent is an IParamHost is replaced by that parent. Both the
        // component and componentId are switched to the parent connectable host and its
        // InstanceUniqueId, so the rest of the search targets the owning block.
        HiddenTypeProxy container = component as HiddenTypeProxy;
        if (container != null && container.Parent is IParamHost)
        {
          // If the IParamHost parent is not also an IConnectableHost, the proxy itself stays the
          // search target.
          var parent = container.Parent as IConnectableHost;
          if (parent != null)
          {
            component = parent;
            componentId = parent.InstanceUniqueId;
          }
        }
      }

      var usages = new List<ComponentUsage>();

      // Candidate automations are those that depend on the component's ParentId. ToList makes the
      // list mutable so the component's own automation can be appended.
      var automations = mAutomationDependencyService.GetDependencies(componentId.ParentId).ToList();
      // GetDesignComponentId gives the design component that contains the component. When that is
      // an automation, it is searched as well as its consumers.
      var parentIid = mComponentInfoService.GetDesignComponentId(componentId);
      if (mComponentInfoService.IsDesignComponentKind(parentIid, DesignComponentKind.Automation))
      {
        automations.Add(parentIid);
      }

      // EntryPoint is a special case; it has a looser relationship (load-time rather than save-time invocation)
      MemberInfo methodInfo = null;
      // For an EntryPoint, the MethodName property is read through TypeDescriptor and resolved to
      // a dynamic method on its design component. For every other type, methodInfo stays null,
      // which makes the entry point test in the loop always false.
      if (mComponentInfoService.GetComponentType(component) == typeof(EntryPoint))
      {
        var avAutomation = mComponentInfoService.GetDesignComponent(component);
        var method = TypeDescriptor.GetProperties(component)["MethodName"];
        // The null-conditional leaves methodName null when the component has no MethodName
        // property.
        var methodName = (string)method?.GetValue(component);
        methodInfo = Reflector.GetDynamicMethod(methodName, avAutomation);
      }

      foreach (var automationId in automations)
      {
        var automation = mComponentDictionaryService.Get(automationId, true);
        var parentDisplayName = mComponentInfoService.GetName(automation);
        // Every child returned by the hierarchy helper is examined, but only types assignable to
        // IConnectableHost can become usages.
        foreach (var child in mHierarchyHelperService.GetAllChildren(automation))
        {
          var type = mComponentInfoService.GetComponentType(child);
          if (typeof(IConnectableHost).IsAssignableFrom(type))
          {
            try
            {
              var isConnectableEventComponent = false;
              var connectableEvent = child as ConnectableEvent;
              if (connectableEvent != null)
              {
                // A ConnectableEvent counts as a usage when the component's id string is among its
                // OtherEventSourceIds, even if its own instance id is unrelated.
                isConnectableEventComponent = connectableEvent.OtherEventSourceIds.Contains(componentId.ToString());
              }
              var instanceUniqueId = mConnectableInfoService.GetInstanceUniqueId(child);
              // An empty instance id always excludes the child. Otherwise the child is kept when
              // its instance id equals the component id, when its ParentId equals the component
              // id, when it is an event listening to the component, or when it matches the entry
              // point method.
              if (ComponentIdentity.IsNullOrEmpty(instanceUniqueId) || ((componentId != instanceUniqueId) && (instanceUniqueId.ParentId != componentId) && !isConnectableEventComponent && !IsEntryPointDynamicMethod(methodInfo, child)))
              {
                continue;
              }
              var name = mConnectableInfoService.GetMemberDetails(child);
              var displayName = mConnectableInfoService.GetInstanceName(child);
              var childId = mComponentInfoService.GetUniqueId(child);
              // Only children that have a MemberPrototypes value produce a usage. The collection
              // is copied into a list on the usage.
              var memberPrototypes = mComponentInfoService.GetPropertyValue<MemberPrototypeCollection>(child, "MemberPrototypes");
              if (memberPrototypes != null)
              {
                var usage = new ComponentUsage(automationId, parentDisplayName, childId, displayName, name)
                {
                  MemberPrototypes = memberPrototypes.ToList()
                }; 
                usages.Add(usage);
              }
            }
            catch (Exception ex)
            {
              // A failure while reading one child's properties is logged and that child is
              // skipped, so the search continues with the remaining children and automations.
              mLogger.LogError<ComponentNavigationService>(StudioLoggerConsts.COMPONENT_USAGES, ex, "ComponentNavigationService.GetUsages - unable to get necessary properties for a component");
            }
          }
        }
      }

      return usages;
    }

    /// <summary>
    /// Gets an enumerable of <see cref="ComponentUsage"/> associated with the given component identifier.
    /// </summary>
    /// <param name="componentId">The unique identifier of the component to retrieve usages for.</param>
    /// <param name="isAsset">Specifies whether usages located inside asset items are excluded.</param>
    /// <param name="isServiceOrStatic">Specifies whether the component is a service or static member.</param>
    /// <returns>An enumerable of <see cref="ComponentUsage"/> associated with the given component identifier.</returns>
    public IEnumerable<ComponentUsage> GetUsages(ComponentIdentity componentId, bool isAsset, bool isServiceOrStatic)
    {
      if (ComponentIdentity.IsNullOrEmpty(componentId))
      {
        throw new ArgumentNullException(nameof(componentId));
      }
      
      // Services and static members bypass the asset handling entirely, so isAsset has no effect
      // on them.
      if (isServiceOrStatic)
      {
        return GetServiceAndStaticUsages(componentId);
      }

      var allUsages = new List<ComponentUsage>();
      // A component with a non-blank path that the asset manager reports as a project asset is
      // searched as a set of files rather than as a single component.
      var assetPath = mAssetManager.GetAssetPath(componentId);
      if (!string.IsNullOrWhiteSpace(assetPath) && mAssetManager.IsProjectAsset(assetPath))
      {
        // find the usages of the project directory asset item across all automations
        var files = mAssetManager.GetAllAssetFiles(assetPath);
        // Each asset file that the workspace index knows as an automation is searched with its own
        // file id as the component. Files of other types, and files with no index entry (null file
        // information), are skipped.
        files.ForEach(file =>
        {
          var fileInformation = mWorkspaceIndexService.GetFile(file);
          if (fileInformation?.Type != DesignerType.Automation)
          {
            return;
          }

          var assetUsages = GetUsages(new ComponentIdentity(fileInformation.Id));
          allUsages.AddRange(assetUsages);
        }, false);
      }
      else
      {
        // Any other component is searched directly by its id.
        allUsages.AddRange(GetUsages(componentId));
      }

      // Without isAsset, all collected usages are returned unchanged. With it, the Where is
      // evaluated lazily, so IsAssetItem runs only when the caller enumerates the result.
      if (!isAsset)
      {
        return allUsages;
      }

      // return usages of Assets themselves but exclude Asset item usages.
      return allUsages.Where(u => !mAssetManager.IsAssetItem(u.AutomationId));
    }
    
    /// <summary>
    /// Expects an id made of exactly two backslash-separated parts, and any other shape returns an
    /// empty list. For example, A\B gives the instance name A, while A\B\C yields nothing.
    /// </summary>
    private IEnumerable<ComponentUsage> GetServiceAndStaticUsages(ComponentIdentity componentId)
    {
      var usages = new List<ComponentUsage>();
      var parts = componentId.ToString().Split('\\');
      
      if (parts.Length != 2)
      {
        return usages;
      }

      var instanceName = parts[0];
      // Every automation model in the project model is scanned, including automations that no
      // designer has open.
      var projectModel = mProjectModelService.GetProjectModel();
      
      foreach (var automationEntry in projectModel.Automations)
      {
        var automationId = automationEntry.Key;
        var automationModel = automationEntry.Value;
        
        foreach (var block in automationModel.Blocks)
        {
          // A block matches when either its InstanceName or its InstanceTypeName equals the first
          // id part, ignoring case.
          var isServiceOrStaticBlock = string.Equals(block.InstanceName, instanceName, StringComparison.InvariantCultureIgnoreCase)
                                       || string.Equals(block.InstanceTypeName, instanceName, StringComparison.InvariantCultureIgnoreCase);
          
          if (!isServiceOrStaticBlock)
          {
            continue;
          }
          
          string usageLocation;
          // The location text depends on the block's connectable type. A method named Start gives
          // .Start() Method, an event named Done gives .Done Event, and any other block gives just
          // its display name.
          if (block.ConnectableType.IsAssignableTo(typeof(ConnectableMethod)))
          {
            usageLocation = $".{block.DisplayName}() Method";
          }
          else if (block.ConnectableType.IsAssignableTo(typeof(ConnectableEvent)))
          {
            usageLocation = $".{block.DisplayName} Event";
          }
          else
          {
            usageLocation = block.DisplayName;
          }
          
          // Each matching block becomes one usage, keyed by the automation's dictionary key and
          // labelled with the automation model's name.
          var usage = new ComponentUsage(automationId, automationModel.Name, block.ConnectableId, block.DisplayName, usageLocation);
          usages.Add(usage);
        }
      }

      return usages;
    }

    /// <summary>
    /// Returns true when one of the component's member prototypes matches the entry point's method.
    /// A null method, which is the case for every search that is not on an EntryPoint, always
    /// yields false.
    /// </summary>
    private bool IsEntryPointDynamicMethod(MemberInfo memberInfo, IComponent component)
    {
      if (memberInfo == null || component == null)
      {
        return false;
      }

      var memberPrototypes = mConnectableInfoService.GetMemberPrototype(component);
      if (memberPrototypes == null)
      {
        return false;
      }
      // Stops at the first matching prototype. An empty prototype collection falls through to
      // false.
      foreach (MemberPrototype memberPrototype in memberPrototypes)
      {
        if (memberPrototype.Matches(memberInfo, true))
        {
          return true;
        }
      }
      return false;
    }
  }
}
