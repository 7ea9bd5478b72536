/*
 * Keeps an ObjectExplorerModel in step with designer change notifications. Initialize must be
 * called first, because every handler reads Model. ComponentChanged sends each change to a handler
 * based on the changed property name. Each handler first makes sure the component belongs to the
 * model through the loader service, then finds the matching item in the Controls category. It
 * either edits the item directly or passes the edit to the loader service. Design component add
 * and delete are filtered by file path instead: only WinForm files whose scoped container id
 * equals the model's DesignComponentId are applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.ObjectExplorer.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Services;

[Service(typeof(IObjectExplorerComponentChangeService), ServiceType.Standalone, SupportedContainers.Form | SupportedContainers.UserControl)]
public class ObjectExplorerComponentChangeService : IObjectExplorerComponentChangeService, IDisposable
{
    #region Constants
    /// <summary>
    /// Placeholder filled with the component's ToString() when its item model cannot be found.
    /// </summary>
    private const string FAILED_TO_RESOLVE_COMPONENT_MODEL = "Failed to resolve '{0}' component.";
    #endregion

    #region Fields
    //Initialized in constructor and never changed
    private readonly ILogger mLogger;
    private readonly IHierarchyHelperService mHierarchyHelperService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IObjectExplorerLoaderService mObjectExplorerLoaderService;
    private IDIProvider mDIProvider;
    private readonly IFileSupportService mFileSupportService;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    /// <summary>
    /// Not injected. It is resolved from mDIProvider on first use in ComponentIsUIConnectorChanged
    /// and kept afterwards.
    /// </summary>
    private IAdapterControlInfoService mAdapterControlInfoService;
    /// <summary>
    /// Set by the first successful Initialize; later calls then return without replacing Model.
    /// </summary>
    private bool mInitialized;

    private IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
    #endregion

    #region Constructor

    public ObjectExplorerComponentChangeService(ILogger logger, IHierarchyHelperService hierarchyHelperService, IComponentInfoService componentInfoService, IObjectExplorerLoaderService objectExplorerLoaderService, IStudioScopedAutomationHelper studioStudioScopedAutomationHelper, IDIProvider diProvider, IFileSupportService fileSupportService, IWorkspaceIndexService workspaceIndexService)
    {
        this.mLogger = logger;
        this.mHierarchyHelperService = hierarchyHelperService;
        this.mComponentInfoService = componentInfoService;
        this.mObjectExplorerLoaderService = objectExplorerLoaderService;
        this.mStudioScopedAutomationHelper = studioStudioScopedAutomationHelper;
        this.mDIProvider = diProvider;
        this.mFileSupportService = fileSupportService;
        this.mWorkspaceIndexService = workspaceIndexService;
    }
    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// Releases the helper, the provider and the model reference. The logger and the other readonly
    /// services stay assigned.
    /// </summary>
    public void Dispose()
    {
        this.mStudioScopedAutomationHelper = null;
        this.mDIProvider = null;
        this.Model = null;
    }
    #endregion

    #region IObjectExplorerComponentChangeService Implementation

    public ObjectExplorerModel Model
    {
        get; private set;
    }

    /// <summary>
    /// The null check runs before the initialized check, so a null model throws even on a second
    /// call. A second non-null model is silently ignored and the first one stays.
    /// </summary>
    public void Initialize(ObjectExplorerModel model)
    {
        if(model == null)
        {
            throw new ArgumentNullException("model");
        }

        if(this.mInitialized)
        {
            return;
        }

        this.Model = model;
        this.mInitialized = true;
    }

    public void ComponentAdded(IComponent component)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }
        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' added");
        this.mObjectExplorerLoaderService.AddComponentModel(this.Model, component);
    }

    /// <summary>
    /// Never vetoes a change: every rename or property change is allowed to go ahead.
    /// </summary>
    public bool ComponentChanging(IComponent component, string name)
    {
        //we currently dont care about this states
        //Always returning true means we can rename
        return true;
    }

    /// <summary>
    /// Names are compared exactly and case-sensitively. Any name not listed is ignored. Names
    /// wrapped in underscores are notification markers, not real properties.
    /// </summary>
    public void ComponentChanged(IComponent component, string name, object data = null)
    {
        // All five display-related properties go to the rename handler, so the item's shown name
        // is rebuilt whichever of them changed.
        if(name == "Name" || name == "AliasName" || name == "UseAlias" || name == "LabelName" || name == "DisplayName")
        {
            this.ComponentRenamed(component);
            return;
        }

        if(name == "UniqueId")
        {
            // data must be a ComponentIdentity holding the old id, so the loader can find the item
            // under its previous identity.
            this.ComponentUniqueIdChanged(component, (ComponentIdentity)data);
            return;
        }

        if(name == "_Parent_")
        {
            this.ComponentReparented(component);
            return;
        }

        if(name == "Controls")
        {
            // Passes "Controls" on as the list name, so the hierarchy helper returns that list's
            // members.
            this.ComponentListReparented(component, name);
            return;
        }

        if(name == "ComponentInfo")
        {
            this.ComponentInfoChanged(component);
            return;
        }

        if(name == "PaletteVisibility")
        {
            this.ComponentPaletteVisibilityChanged(component);
            return;
        }

        if(name == "UseKeysOrQuery")
        {
            this.ComponentUseKeysOrQueryChanged(component);
            return;
        }

        if(name == "IsUIConnector")
        {
            this.ComponentIsUIConnectorChanged(component);
            return;
        }

        if(name == "_Match_")
        {
            // Convert.ToInt32 turns null data into 0, which takes the zero-count path in
            // ComponentMatched.
            this.ComponentMatched(component, Convert.ToInt32(data));
            return;
        }

        if(name == "_UnMatch_")
        {
            this.ComponentUnMatched(component);
            return;
        }
    }

    public void ComponentRenamed(IComponent component)
    {
        // A rename is also accepted for a component the loader does not reference, as long as it
        // is scoped to the container whose id string equals the model's DesignComponentId.
        if (!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component) && !mStudioScopedAutomationHelper.IsScopedToContainer(component, this.Model.DesignComponentId.ToString()))
        {
            return;
        }
        
        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' renamed");
        this.mObjectExplorerLoaderService.RenameComponentModel(this.Model, component);
    }

    public void ComponentUniqueIdChanged(IComponent component, ComponentIdentity oldId)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }
        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' UniqueId changed.");
        this.mObjectExplorerLoaderService.UpdateComponentModelId(this.Model, component, oldId);
    }

    public void ComponentDeleted(IComponent component)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' deleted");
        this.mObjectExplorerLoaderService.DeleteComponentModel(this.Model, component);

        // Refreshes the per-category hidden item counts once the item has been removed.
        this.Model.UpdateCategoryHiddenItemCount();
    }

    public void DesignComponentAdded(IDesignComponent designComponent, string path)
    {
        if(designComponent == null)
        {
            throw new ArgumentNullException(nameof(designComponent));
        }

        // A null design component throws, but a missing path is simply ignored.
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        // Only WinForm files can contribute design components to this model.
        KnownFileType fileType = mFileSupportService.GetFileType(path);
        if(fileType != KnownFileType.WinForm)
        {
            return;
        }

        FileInformation fileInformation = mWorkspaceIndexService.GetFile(path);
        // Maps the file's index id to the container it is scoped to. Only a match with this
        // model's DesignComponentId, compared as strings, lets the change through.
        var containerId = mStudioScopedAutomationHelper.GetScopedContainerId(fileInformation.Id);
        if(containerId != this.Model.DesignComponentId.ToString())
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Design component '{designComponent.Site?.Name}' added");
        this.mObjectExplorerLoaderService.AddComponentModel(this.Model, designComponent);

        this.Model.UpdateCategoryHiddenItemCount();
    }

    public void DesignComponentDeleted(IDesignComponent designComponent, string path)
    {
        if(designComponent == null)
        {
            throw new ArgumentNullException(nameof(designComponent));
        }

        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        KnownFileType fileType = mFileSupportService.GetFileType(path);
        if(fileType != KnownFileType.WinForm)
        {
            return;
        }

        FileInformation fileInformation = mWorkspaceIndexService.GetFile(path);
        var containerId = mStudioScopedAutomationHelper.GetScopedContainerId(fileInformation.Id);
        if(containerId != this.Model.DesignComponentId.ToString())
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Design component '{designComponent.Site?.Name}' deleted");
        this.mObjectExplorerLoaderService.DeleteComponentModel(this.Model, designComponent);

        this.Model.UpdateCategoryHiddenItemCount();
    }

    public void ComponentListReparented(IComponent component, string name)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' control list reparented");

        // Each member of the named list is reparented under component, one loader call per item. A
        // null list means nothing is moved.
        IEnumerable<IComponent> items = this.mHierarchyHelperService.GetControlList(component, name);
        if(items == null)
        {
            return;
        }

        foreach(IComponent item in items)
        {
            this.mObjectExplorerLoaderService.ReparentComponentModel(this.Model, item, component);
        }
    }

    public void ComponentReparented(IComponent component)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' parent changed.");

        //We are only interested in component parenting (and not control list parenting) but the check is done in the loader service
        IComponent parent = this.mHierarchyHelperService.GetParent(component);
        if(parent == null)
        {
            this.mLogger.LogError<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' parent changed but failed to find new parent.");
            return;
        }

        this.mObjectExplorerLoaderService.ReparentComponentModel(this.Model, component, parent);
    }

    public void ComponentInfoChanged(IComponent component)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        // Only design components can carry dependency information for the model.
        if(component is not IDesignComponent)
        {
            return;
        }

        // The return value of TryGetUniqueId is not used; only the out id is compared. The update
        // happens only when that id equals the model's own DesignComponentId.
        this.mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity uniqueId);
        if(uniqueId != this.Model.DesignComponentId)
        {
            //We only want to update dependency component changes
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' information changed");

        // The design component is fetched again by the model's id, not taken from the component
        // argument, and the dependency model is rebuilt from it.
        IDesignComponent designComponent = this.mComponentInfoService.GetDesignComponent(this.Model.DesignComponentId);
        this.mObjectExplorerLoaderService.UpdateDependencyModel(this.Model, designComponent);
    }

    public void ComponentUseKeysOrQueryChanged(IComponent component)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' UseKeysOrQuery changed");
        // The parent id and the component's own id together locate the item in the Controls
        // category.
        this.mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity parentUniqueId, out ComponentIdentity uniqueId);
        ObjectExplorerItemModel componentModel = this.Model.FindItem(parentUniqueId, uniqueId, CategoryType.Controls);
        if(componentModel == null)
        {
            this.mLogger.LogError<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
            return;
        }

        // Both flags are read back from the component, so the item mirrors its current state.
        componentModel.UseKeys = this.mComponentInfoService.IsUseKeys(component);
        componentModel.UseQuery = this.mComponentInfoService.IsUseQuery(component);

        // Forcing AlwaysShow before the visibility handler runs means the handler sees the
        // component as visible.
        if(component is IHideableControl hideable)
        {
            hideable.PaletteVisibility = PaletteVisibility.AlwaysShow;
        }

        this.ComponentPaletteVisibilityChanged(component); // flow/section/pageInstructions need this to appear in the list

        // With no site or no verb service, no refresh is requested.
        component.Site?.GetService<IDesignerVerbService>(true)?.OnRefresh(); // make sure the OE view gets updated
    }

    public void ComponentIsUIConnectorChanged(IComponent component)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' IsUIConnector changed");
        this.mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity parentUniqueId, out ComponentIdentity uniqueId);
        ObjectExplorerItemModel componentModel = this.Model.FindItem(parentUniqueId, uniqueId, CategoryType.Controls);
        if(componentModel == null)
        {
            this.mLogger.LogError<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
            return;
        }

        //We only want to update Button/Dataview
        ObjectExplorerCategoryModel category = this.Model.FindCategory(componentModel);
        // IsUIConnector is only recomputed when the item's category is not dependent and the
        // component's parent is a Section design component. In every other case the item keeps its
        // current value.
        if(!category.IsDependent && this.mComponentInfoService.IsDesignComponentKind(uniqueId.ParentId, DesignComponentKind.Section))
        {
            // If TryGetInstance finds nothing, the field stays null and the item gets false.
            // Resolution is tried again on the next call.
            this.mAdapterControlInfoService ??= this.mDIProvider.TryGetInstance<IAdapterControlInfoService>();
            componentModel.IsUIConnector = this.mAdapterControlInfoService?.UsesUIConnector(uniqueId) ?? false;
        }
    }

    public void ComponentMatched(IComponent component, int number)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' matched: {number}");
        // Negative counts are logged and ignored. Zero and above go on to the item lookup.
        if(number < 0)
        {
            this.mLogger.LogError<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' match data is invalid: {number}");
            return;
        }

        this.mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity parentUniqueId, out ComponentIdentity uniqueId);
        ObjectExplorerItemModel componentModel = this.Model.FindItem(parentUniqueId, uniqueId, CategoryType.Controls);
        if(componentModel == null)
        {
            this.mLogger.LogError<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
            return;
        }

        // A positive count is set on the item alone. For example, 3 sets only this item's
        // MatchCount to 3. A count of 0 on a design component clears the item and its whole
        // subtree; on any other component it clears only the item.
        if(number > 0)
        {
            SetMatchCount(componentModel, number, false);
        }
        else
        {
            SetMatchCount(componentModel, number, component is IDesignComponent);
        }
    }

    public void ComponentUnMatched(IComponent component)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' unmatched");
        this.mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity parentUniqueId, out ComponentIdentity uniqueId);
        ObjectExplorerItemModel componentModel = this.Model.FindItem(parentUniqueId, uniqueId, CategoryType.Controls);
        if(componentModel == null)
        {
            this.mLogger.LogError<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
            return;
        }

        // Unmatching is the same as matching with 0: a design component's subtree is cleared and a
        // plain component's item alone is cleared.
        SetMatchCount(componentModel, 0, component is IDesignComponent);
    }

    public void ComponentPaletteVisibilityChanged(IComponent component)
    {
        if(!mObjectExplorerLoaderService.IsReferencedComponent(this.Model, component))
        {
            return;
        }

        this.mLogger.LogDebug<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Component '{component.Site?.Name}' hidden state changed.");

        this.mComponentInfoService.TryGetUniqueId(component, out ComponentIdentity parentUniqueId, out ComponentIdentity uniqueId);
        ObjectExplorerItemModel componentModel = this.Model.FindItem(parentUniqueId, uniqueId, CategoryType.Controls);
        if(componentModel == null)
        {
            this.mLogger.LogError<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
            return;
        }

        // The lookup happens before this type check, so a missing item is reported before a
        // non-hideable component is.
        if(component is not IHideableControl)
        {
            this.mLogger.LogError<ObjectExplorerComponentChangeService>(StudioLoggerConsts.OBJECT_EXPLORER, $"{component} does not have {nameof(IHideableControl.PaletteVisibility)} property.");
            return;
        }

        this.mObjectExplorerLoaderService.UpdateComponentModelVisibility(this.Model, componentModel);
    }
    #endregion

    #region Helper Methods

    /// <summary>
    /// Assigns the count to the item and, when recursive is true, walks every descendant
    /// depth-first through Items, keeping recursive set. A zero count on a design component
    /// therefore reaches every nested item.
    /// </summary>
    private void SetMatchCount(ObjectExplorerItemModel componentModel, int number, bool recursive)
    {
        componentModel.MatchCount = number;
        if(!recursive)
        {
            //--This is the first child of a custom ui design component.
            //-- in this case we need to apply the changes to matchCounts
            //-- to all child components.
            return;
        }
        componentModel.Items.ForEach(i => this.SetMatchCount(i, number, recursive));
    }
    #endregion
}
