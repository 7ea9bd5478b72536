/*
 * Keeps an object explorer tree in step with one design component. It listens to loader,
 * workspace, designer, dependency and component-change events and hands each relevant one to the
 * loader service or the component change service. Initialize must come first: it subscribes the
 * workspace, designer, dependency and loader events, reads the file type and builds the Model. The
 * component dictionary and global change events are subscribed only when the loader reports this
 * same component as initialized. The Initialized flag records that step so Dispose knows to
 * unsubscribe them. It also answers UI calls: expanding categories, reporting selections through
 * SelectionChanged, toggling palette visibility and showing form categories per designer tab.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Design;
using RaltaRix.Serialization;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.ObjectExplorer.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using RaltaRixDesignComponentEventArgs = RaltaRix.Design.DesignComponentEventArgs;
using RaltaRixComponentDictionaryEventArgs = RaltaRix.Design.ComponentDictionaryEventArgs;

namespace Torrovio.ObjectExplorer.Services
{
   [Service(typeof(IObjectExplorer), ServiceType.DoNotUseInRule, SupportedContainers.DesignerOnly | SupportedContainers.Studio)]
   public class ObjectExplorerService : IObjectExplorer, IObjectExplorerUIService
   {
      private readonly ILogger mLogger;
      /// <summary>
      /// The non-readonly fields are the ones Dispose clears after unsubscribing, so once disposed
      /// the instance cannot be initialized again without dereferencing null.
      /// </summary>
      private IDesignComponentLoader mLoader;
      private readonly IObjectExplorerLoaderService mObjectExplorerLoaderService;
      private IObjectExplorerComponentChangeService mObjectExplorerComponentChangeService;
      private readonly IStudioFileSupportService mStudioFileSupportService;
      private readonly IGlobalComponentChangeService mGlobalComponentChangeService;
      private IWorkspaceIndexService mWorkspaceIndexService;
      private IDesignerIndexService mDesignerIndexService;
      private readonly IComponentDictionaryService mComponentDictionaryService;
      private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
      private readonly IComponentInfoService mComponentInfoService;
      private IDependencyMaintenanceService mDependencyMaintenanceService;

      public ObjectExplorerService(ILogger logger, IDesignComponentLoader loader, IObjectExplorerLoaderService objectExplorerLoaderService, IObjectExplorerComponentChangeService objectExplorerComponentChangeService, IStudioFileSupportService studioFileSupportService, IGlobalComponentChangeService globalComponentChangeService, IWorkspaceIndexService workspaceIndexService, IDesignerIndexService designerIndexService, IComponentDictionaryService componentDictionaryService, IDesignComponentDependenciesService designComponentDependenciesService, IComponentInfoService componentInfoService,
         IDependencyMaintenanceService dependencyMaintenanceService)
      {
         mLogger = logger;
         mLoader = loader;
         mObjectExplorerLoaderService = objectExplorerLoaderService;
         mObjectExplorerComponentChangeService = objectExplorerComponentChangeService;
         mStudioFileSupportService = studioFileSupportService;
         mGlobalComponentChangeService = globalComponentChangeService;
         mWorkspaceIndexService = workspaceIndexService;
         mDesignerIndexService = designerIndexService;
         mComponentDictionaryService = componentDictionaryService;
         mDesignComponentDependenciesService = designComponentDependenciesService;
         mComponentInfoService = componentInfoService;
         mDependencyMaintenanceService = dependencyMaintenanceService;
      }

      #region IDisposable

      /// <summary>
      /// Undoes the subscriptions made by Initialize and Loader_Initialized. Because each guarded
      /// field is nulled and Initialized is reset, a second Dispose call skips every branch.
      /// </summary>
      public void Dispose()
      {
         DesignComponent = null;
         Model = null;

         if (mLoader != null)
         {
            mLoader.Initialized -= Loader_Initialized;
            mLoader = null;
         }

         if (mWorkspaceIndexService != null)
         {
            mWorkspaceIndexService.FileRenamed -= WorkspaceIndexService_FileRenamed;
            mWorkspaceIndexService.FileAdded -= WorkspaceIndexService_FileAdded;
            mWorkspaceIndexService.FileRemoved -= WorkspaceIndexService_FileRemoved;
            mWorkspaceIndexService = null;

         }

         if (mDesignerIndexService != null)
         {
            mDesignerIndexService.DesignerClosed -= DesignerIndexService_DesignerClosed;
            mDesignerIndexService = null;
         }

         if (mDependencyMaintenanceService != null)
         {
            mDependencyMaintenanceService.DependencyRemoved -= DependencyMaintenanceService_DependencyRemoved;
            mDependencyMaintenanceService = null;
         }

         // The dictionary and global change handlers are attached only in Loader_Initialized, so
         // they are detached only when that step has run.
         if (Initialized)
         {
            mComponentDictionaryService.ComponentAdded -= OnComponentAdded;
            mComponentDictionaryService.DesignComponentAdded -= OnDesignComponentAdded;

            mGlobalComponentChangeService.ComponentChanging -= OnComponentChanging;
            mGlobalComponentChangeService.ComponentChanged -= OnComponentChanged;
            mGlobalComponentChangeService.ComponentRename -= OnComponentRenamed;
            mGlobalComponentChangeService.ComponentRemoved -= OnComponentRemoved;
         }

         if (mObjectExplorerComponentChangeService != null)
         {
            (mObjectExplorerComponentChangeService as IDisposable)?.Dispose();
            mObjectExplorerComponentChangeService = null;
         }

         // Cleared last, after the Initialized-guarded unsubscription above has read it.
         Initialized = false;
      }

      #endregion

      #region Properties

      public ObjectExplorerModel Model { get; private set; }

      public IDesignComponent DesignComponent { get; private set; }

      public KnownFileType FileType { get; private set; }

      public bool Initialized { get; private set; }

      #endregion

      #region Events

      public event ObjectExplorerEventHandler SelectionChanged;

      #endregion

      #region IObjectExplorer

      /// <summary>
      /// Other members read Model, so they need this call first; with Model still null they throw
      /// NullReferenceException. Loader_Initialized tolerates a null DesignComponent by logging and
      /// returning, so subscribing before DesignComponent is stored does no harm. The Model comes
      /// from the loader service using the file type read just before, and the change service is
      /// bound to that same Model.
      /// </summary>
      public void Initialize(IDesignComponent designComponent)
      {
         if (designComponent == null) throw new ArgumentNullException("designComponent");

         mLoader.Initialized += Loader_Initialized;

         mWorkspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
         mWorkspaceIndexService.FileAdded += WorkspaceIndexService_FileAdded;
         mWorkspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;

         mDesignerIndexService.DesignerClosed += DesignerIndexService_DesignerClosed;

         mDependencyMaintenanceService.DependencyRemoved += DependencyMaintenanceService_DependencyRemoved;

         DesignComponent = designComponent;
         FileType = mStudioFileSupportService.GetFileType(designComponent);

         Model = mObjectExplorerLoaderService.GetModel(designComponent, FileType);
         mObjectExplorerComponentChangeService.Initialize(Model);
      }

      /// <summary>
      /// Does nothing when no category of that type exists; if several share the type, only the
      /// first one is expanded.
      /// </summary>
      public void ExpandCategory(CategoryType type)
      {
         ObjectExplorerCategoryModel category = Model.Categories.FirstOrDefault(c => c.Type == type);

         category?.ExpandState(true);
      }

      /// <summary>
      /// Takes the enum member name as text, for example "Forms" resolves to CategoryType.Forms.
      /// Null or empty text throws ArgumentNullException, and an unknown name throws
      /// ArgumentException.
      /// </summary>
      public void ExpandCategory(string type)
      {
         if (string.IsNullOrEmpty(type)) throw new ArgumentNullException("type");

         CategoryType categoryType = ResolveCategoryType(type);

         ExpandCategory(categoryType);
      }

      /// <summary>
      /// Uses the same lookup as the single-argument overload but passes a depth to ExpandState.
      /// The level must be at least 1, so zero or a negative value throws before any lookup.
      /// </summary>
      public void ExpandCategory(string type, int level)
      {
         if (string.IsNullOrEmpty(type)) throw new ArgumentNullException("type");
         if (level <= 0) throw new ArgumentOutOfRangeException("level");

         CategoryType categoryType = ResolveCategoryType(type);

         ObjectExplorerCategoryModel category = Model.Categories.FirstOrDefault(c => c.Type == categoryType);

         category?.ExpandState(true, level);
      }

      public void NotifyItemSelected(ObjectExplorerItemModel item)
      {
         // A null item gives None. An item inside a category gives Dependency when that category
         // IsDependent, otherwise Component. An item found in no category gives None.
         ObjectExplorerSelection selectionType = item == null
            ? ObjectExplorerSelection.None
            : Model.FindCategory(item) is { } category
                  ? category.IsDependent
                     ? ObjectExplorerSelection.Dependency
                     : ObjectExplorerSelection.Component
               : ObjectExplorerSelection.None;

         // The event carries the component id as text, or null when the item or its id is null.
         SelectionChanged?.Invoke(this, new ObjectExplorerEventArgs(selectionType, item?.ComponentId?.ToString()));
      }

      /// <summary>
      /// Acts only on components implementing IHideableControl and only when the value differs, so
      /// repeating the current setting raises no change notifications.
      /// </summary>
      public void SetItemHiddenState(ObjectExplorerItemModel item, PaletteVisibility visibilitySetting)
      {
         if (item == null) throw new ArgumentNullException("item");

         IComponent component = mComponentDictionaryService.Get(item.ComponentId, true);
         if (!(component is IHideableControl propertyContainer))
         {
            return;
         }

         PaletteVisibility paletteVisibility = propertyContainer.PaletteVisibility;
         if (visibilitySetting == paletteVisibility)
         {
            return;
         }

         // The descriptor is built for the runtime type so both notifications name
         // PaletteVisibility. The old value is captured before the assignment and passed along
         // with the new one.
         IComponentChangeService service = component.Site.GetService<IComponentChangeService>(true);
         PropertyDescriptor propertyDescriptor =
            TypeDescriptor.CreateProperty(
               propertyContainer.GetType(),
               "PaletteVisibility",
               typeof(PaletteVisibility));
         service.OnComponentChanging(component, propertyDescriptor);
         propertyContainer.PaletteVisibility = visibilitySetting;
         service.OnComponentChanged(component, propertyDescriptor, paletteVisibility, propertyContainer.PaletteVisibility);
      }

      /// <summary>
      /// Arguments are checked first, so a negative index, an empty name or a null type throws
      /// before Model is read.
      /// </summary>
      public void ContainerDesignerTabChanged(int tabIndex, string tabName, Type tabType)
      {
         if (tabIndex < 0) throw new ArgumentOutOfRangeException("tabIndex");
         if (string.IsNullOrEmpty(tabName)) throw new ArgumentNullException("tabName");
         if (tabType == null) throw new ArgumentNullException("tabType");

         // True for InterfaceDesignerTab and any type derived from it.
         bool isInterfacesTab = typeof(InterfaceDesignerTab).IsAssignableFrom(tabType);

         IEnumerable<ObjectExplorerCategoryModel> forms = Model.Categories.Where(c => c.Type.In(CategoryType.Forms,
                                                                                                 CategoryType.AssetGlobals));

         // Forms and AssetGlobals are shown only on an interfaces tab and hidden on any other tab;
         // all other categories keep their visibility.
         forms.ForEach(c => c.IsVisible = isInterfacesTab);
      }

      #endregion

      #region Private Methods

      private CategoryType ResolveCategoryType(string type)
      {
         // This overload of Enum.TryParse is case-sensitive and also accepts numeric text, so
         // "forms" throws while a digit string parses.
         if (!Enum.TryParse(type, out CategoryType categoryType))
         {
            throw new ArgumentException("type");
         }

         return categoryType;
      }

      #endregion

      #region Events Handlers

      /// <summary>
      /// Runs on every loader initialization but acts only for this explorer's own component and
      /// only once. The Initialized check stops handlers from being attached twice when the loader
      /// fires again.
      /// </summary>
      private void Loader_Initialized(object sender, RaltaRixDesignComponentEventArgs e)
      {
         if (DesignComponent == null)
         {
            mLogger.LogWarning<ObjectExplorerService>(StudioLoggerConsts.OBJECT_EXPLORER, "Design component reference has not been initialized");
            return;
         }

         if (DesignComponent != e.DesignComponent)
         {
            return;
         }

         if (Initialized)
         {
            return;
         }

         mComponentDictionaryService.ComponentAdded += OnComponentAdded;
         mComponentDictionaryService.DesignComponentAdded += OnDesignComponentAdded;

         mGlobalComponentChangeService.ComponentChanging += OnComponentChanging;
         mGlobalComponentChangeService.ComponentChanged += OnComponentChanged;
         mGlobalComponentChangeService.ComponentRename += OnComponentRenamed;
         mGlobalComponentChangeService.ComponentRemoved += OnComponentRemoved;

         Initialized = true;
      }

      private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
      {
         // Only IDE files matter, and only after Initialize has produced a Model.
         if (e.FileInfo == null || e.FileInfo.Type != DesignerType.IDE) return;
         if (Model == null) return; //Need design component load before Object Explorer can be refreshed

         // retrieve the design component associated with the object explorer
         IDesignComponent component;
         if (!mComponentDictionaryService.TryGet(Model.DesignComponentId, out component)) return;

         // retrieve the typeinfo component that is being renamed
         IDesignComponent typeInfoComponent;
         if (!mComponentDictionaryService.TryGet<IDesignComponent>(new ComponentIdentity(e.FileInfo.Id), out typeInfoComponent)) return;

         // Renames of anything other than type-info components are ignored.
         if (!mComponentInfoService.IsTypeInfo(typeInfoComponent))
         {
            return;
         }

         // Dependencies are compared as id strings, in both directions: the explorer's component
         // depending on the renamed file, or the renamed component depending on the explorer's
         // component. Either one forwards the rename of the type-info component.
         bool isDependencyRenamed = mDesignComponentDependenciesService.GetDependencies(component).Contains(e.FileInfo.Id);
         bool isComponentRenamed = mDesignComponentDependenciesService.GetDependencies(typeInfoComponent).Contains(component.Id.ToString());

         if (isDependencyRenamed || isComponentRenamed)
         {
            mObjectExplorerComponentChangeService.ComponentRenamed(typeInfoComponent);
         }
      }

      private void WorkspaceIndexService_FileAdded(object sender, FileInformationEventArgs e)
      {
         if (e.FileInfo == null || e.FileInfo.Type != DesignerType.IDE) return;
         if (Model == null) return; //Need design component load before Object Explorer can be refreshed

         // A file whose component the dictionary yields as null is skipped; otherwise the
         // component is passed on with the file's path.
         IDesignComponent component = mComponentDictionaryService.Get<IDesignComponent>(new ComponentIdentity(e.FileInfo.Id), false);
         if (component == null) return;

         mObjectExplorerComponentChangeService.DesignComponentAdded(component, e.FileInfo.Path);
      }

      private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
      {
         if (e.FileInfo == null || e.FileInfo.Type != DesignerType.IDE) return;
         if (Model == null) return; //Need design component load before Object Explorer can be refreshed

         // The removal is forwarded by id alone, without the dependency check the rename handler
         // makes.
         mObjectExplorerLoaderService.DeleteComponentModel(Model, new ComponentIdentity(e.FileInfo.Id));
      }

      protected internal void DesignerIndexService_DesignerClosed(object sender, DesignerClosedFileInformationEventArgs e)
      {
         // Only designers closed without saving are handled, and only for IDE files with a
         // non-empty id.
         if (e.Saved || string.IsNullOrEmpty(e.FileInfo?.Id) || e.FileInfo.Type != DesignerType.IDE)
         {
            return;
         }

         if (Model == null)
         {
            return;
         }

         if (!mComponentDictionaryService.TryGet(Model.DesignComponentId, out IDesignComponent component))
         {
            return;
         }

         if (!mComponentDictionaryService.TryGet(new ComponentIdentity(e.FileInfo.Id), out IDesignComponent designComponent))
         {
            return;
         }
         
         // A closed WinForm or Page, or any file the explorer's component depends on, is removed
         // from the tree first. Then the explorer's own component info is refreshed.
         if (mStudioFileSupportService.GetFileType(designComponent).In(KnownFileType.WinForm,KnownFileType.Page) ||
             mDesignComponentDependenciesService.GetDependencies(component).Contains(e.FileInfo.Id))
         {
            mObjectExplorerComponentChangeService.ComponentDeleted(designComponent);
            mObjectExplorerComponentChangeService.ComponentInfoChanged(component);
         }
      }

      private void DependencyMaintenanceService_DependencyRemoved(object sender, DependencyEventArgs e)
      {
         if (Model == null) return; //Need design component load before Object Explorer can be refreshed

         // Only dependency removals for this explorer's own component rebuild the dependency part
         // of Model.
         if (Model.DesignComponentId == e.DesignComponentId)
         {
            IDesignComponent designComponent = mComponentDictionaryService.GetDesignComponent(Model.DesignComponentId, true);

            mObjectExplorerLoaderService.UpdateDependencyModel(Model, designComponent);
         }
      }

      protected internal void OnComponentAdded(object sender, RaltaRixComponentDictionaryEventArgs e)
      {
         // Every dictionary addition is forwarded with no filtering; the change service decides
         // what applies.
         mObjectExplorerComponentChangeService.ComponentAdded(e.Component);
      }

      private void OnDesignComponentAdded(object sender, RaltaRixDesignComponentEventArgs e)
      {  
         // Dependency entries are refreshed only when the newly added design component is among
         // this explorer's dependencies, with ids compared as strings.
         bool isDependent = mDesignComponentDependenciesService.GetDependencies(DesignComponent, false)
                                                               .Contains(e.DesignComponent.Id.ToString());

         if (isDependent)
         {
            mObjectExplorerLoaderService.RefreshDependencyModel(Model, e.DesignComponent);
         }
      }

      private void OnComponentChanging(object sender, ComponentChangingEventArgs e)
      {
         // These filters match OnComponentChanged: non-property members are ignored, and WinForms
         // controls count only for their Controls collection.
         if (!(e.Member is PropertyDescriptor))
            return;

         if (e.Component is global::System.Windows.Forms.Control && e.Member.Name != "Controls")
            return;

         if (e.Component is IComponent component == false)
            return;

         bool result = mObjectExplorerComponentChangeService.ComponentChanging(component, e.Member.Name);

         // A false answer from the change service vetoes the edit. Throwing
         // CheckoutException.Canceled is the designer convention for cancelling a pending
         // component change, so it propagates to whoever raised ComponentChanging.
         if (!result)
         {
            throw CheckoutException.Canceled;
         }
      }

      protected internal void OnComponentChanged(object sender, ComponentChangedEventArgs e)
      {
         // Handle inadvertent null members and bail.
         if (e.NewValue == null && e.OldValue == null)
         {
            // When both values are null, only a Controls change continues; any other member stops
            // here.
            if (e.Member?.Name != "Controls")
            {
               return;
            }
         }

         if (e.Member as PropertyDescriptor == null)
            return;

         if (e.Component as IComponent == null)
            return;

         // UniqueId is forwarded with its old value, and it is checked before the control filter
         // below, so controls report id changes too.
         if (e.Member.Name == "UniqueId")
         {
            mObjectExplorerComponentChangeService.ComponentChanged((IComponent)e.Component, e.Member.Name, e.OldValue);
            return;
         }

         // BUG:147258
         //
         // For a child control, we only propogate _Parent_ changes.  We don't receive
         // intermediate changes to the individual control that represent this change (a
         // visual action in the app designer) to avoid firing of the message N times
         // (instead we just receive the Controls property change which is equivalent to an
         // array edit).
         //
         if (e.Component is global::System.Windows.Forms.Control && e.Member.Name != "Controls")
            return;

         // A member marked as hierarchy parent is reported under the name _Parent_ with a null
         // value instead of its own name and new value.
         HierarchyParentAttribute hierarchyParentAttribute = e.Member.Attributes.FindFirst<HierarchyParentAttribute>();
         if (hierarchyParentAttribute != null && hierarchyParentAttribute.IsHierarchyParent)
         {
            mObjectExplorerComponentChangeService.ComponentChanged((IComponent)e.Component, "_Parent_", null);
         }
         else
         {
            mObjectExplorerComponentChangeService.ComponentChanged((IComponent)e.Component, e.Member.Name, e.NewValue);
         }
      }

      protected internal void OnComponentRenamed(object sender, ComponentRenameEventArgs e)
      {
         // The cast assumes the renamed object is an IComponent; unlike the changed handler, there
         // is no filtering here.
         mObjectExplorerComponentChangeService.ComponentRenamed((IComponent)e.Component);
      }

      protected internal void OnComponentRemoved(object sender, global::System.ComponentModel.Design.ComponentEventArgs e)
      {
         // Every removal is forwarded as a deletion.
         mObjectExplorerComponentChangeService.ComponentDeleted(e.Component);
      }

      #endregion
   }
}
