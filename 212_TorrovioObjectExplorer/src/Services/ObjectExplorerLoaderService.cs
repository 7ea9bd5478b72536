/*
 * Builds and maintains the Object Explorer tree for a design component: categories holding item
 * models for its own components and for those of the design components it depends on. GetModel
 * picks a builder by file type. Automation and Skin models get a Locals category plus dependency
 * categories from AddAutomationDependencies. WinForm and Connector models split controls from
 * locals, and Adapter and Listener models split controls from factories and may add asset globals
 * and forms. Later edits find items by the identity pair from IComponentInfoService, place them
 * through FindParentModel, and prune empty dependency categories after deletions. Dependency
 * refreshes prune first and then add, carrying category expansion state across.
 */
using RaltaRix.Design;
using Torrovio.ObjectExplorer.Models;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using IDesignComponent = RaltaRix.Design.IDesignComponent;

namespace Torrovio.ObjectExplorer.Services
{
    /// <summary>
    /// Implementation of <see cref="IObjectExplorerLoaderService"/>
    /// </summary>
    [Service(typeof(IObjectExplorerLoaderService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ObjectExplorerLoaderService : IObjectExplorerLoaderService
    {
        /// <summary>
        /// Error message when a component model is not found. Used in relation to {componentName} argument  
        /// </summary>
        private const string FAILED_TO_RESOLVE_COMPONENT_MODEL = "Failed to resolve '{0}' component.";

        /// <summary>
        /// Name of the automation including the current automation as a reference
        /// </summary>
        protected internal const string SELF_REFERENCE_AUTOMATION_NAME = "This automation";

        /// <summary>
        /// Every dependency is assigned once in the constructor and never replaced; only
        /// mAdapterControlInfoService below is writable.
        /// </summary>
        private readonly ILogger mLogger;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileSupportService mFileSupportService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
        private readonly IObjectExplorerCategoryResolver mObjectExplorerCategoryResolver;
        private readonly IObjectExplorerModelHelper mObjectExplorerModelHelper;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IObjectExplorerVisibilityService mObjectExplorerVisibilityService;
        private readonly IObjectExplorerLoaderServiceLogger mObjectExplorerLoaderServiceLogger;
        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly IAssetManager mAssetManager;
        private readonly IObjectExplorerCapabilitiesService mObjectExplorerCapabilitiesService;
        private readonly IDIProvider mDIProvider;
        /// <summary>
        /// Resolved on first use in UpdateAdapterModelItemRecursive and cached. While the provider
        /// has no instance it stays null, the lookup is tried again on the next call, and items are
        /// marked as not using a UI connector.
        /// </summary>
        private IAdapterControlInfoService mAdapterControlInfoService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="diProvider"></param>
        /// <param name="hierarchyHelperService"></param>
        /// <param name="componentInfoService"></param>
        /// <param name="workspaceIndexService"></param>
        /// <param name="fileSupportService"></param>
        /// <param name="componentDictionaryService"></param>
        /// <param name="designComponentDependenciesService"></param>
        /// <param name="objectExplorerCategoryResolver"></param>
        /// <param name="objectExplorerModelHelper"></param>
        /// <param name="scopedAutomationHelper"></param>
        /// <param name="objectExplorerVisibilityService"></param>
        /// <param name="objectExplorerLoaderServiceLogger"></param>
        /// <param name="globalContainerHelper"></param>
        /// <param name="assetManager"></param>
        /// <param name="objectExplorerCapabilitiesService"></param>
        public ObjectExplorerLoaderService(ILogger logger, IDIProvider diProvider, IHierarchyHelperService hierarchyHelperService, IComponentInfoService componentInfoService, IWorkspaceIndexService workspaceIndexService, IFileSupportService fileSupportService, IComponentDictionaryService componentDictionaryService,
            IDesignComponentDependenciesService designComponentDependenciesService, IObjectExplorerCategoryResolver objectExplorerCategoryResolver,
            IObjectExplorerModelHelper objectExplorerModelHelper, IStudioScopedAutomationHelper scopedAutomationHelper, IObjectExplorerVisibilityService objectExplorerVisibilityService,
            IObjectExplorerLoaderServiceLogger objectExplorerLoaderServiceLogger, IGlobalContainerHelper globalContainerHelper, IAssetManager assetManager, IObjectExplorerCapabilitiesService objectExplorerCapabilitiesService)
        {
            // No argument is null-checked here, so a missing service only fails when a method that
            // uses it runs.
            mLogger = logger;
            mDIProvider = diProvider;
            mHierarchyHelperService = hierarchyHelperService;
            mComponentInfoService = componentInfoService;
            mWorkspaceIndexService = workspaceIndexService;
            mFileSupportService = fileSupportService;
            mComponentDictionaryService = componentDictionaryService;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mObjectExplorerCategoryResolver = objectExplorerCategoryResolver;
            mObjectExplorerModelHelper = objectExplorerModelHelper;
            mScopedAutomationHelper = scopedAutomationHelper;
            mObjectExplorerVisibilityService = objectExplorerVisibilityService;
            mObjectExplorerLoaderServiceLogger = objectExplorerLoaderServiceLogger;
            mGlobalContainerHelper = globalContainerHelper;
            mAssetManager = assetManager;
            mObjectExplorerCapabilitiesService = objectExplorerCapabilitiesService;
        }

        /// <summary>
        /// Gets an object explorer model for a design component
        /// </summary>
        /// <param name="designComponent">The design component</param>
        /// <param name="fileType">The file type</param>
        /// <returns></returns>
        public ObjectExplorerModel GetModel(IDesignComponent designComponent, KnownFileType fileType)
        {
            // A null design component is rejected before any builder runs; the file type itself is
            // not validated here.
            if (designComponent == null)
            {
                throw new ArgumentNullException(nameof(designComponent));
            }
            ObjectExplorerModel result;
            // Every builder gets true, so the opened automation or skin includes its dependency
            // categories and opened forms and adapters are split into categories. For example, a
            // Listener goes to GetAdapterModel with categorize true and gets Controls, Factories
            // when non-empty, and possibly asset globals and forms.
            switch (fileType)
            {
                case KnownFileType.Automation:
                case KnownFileType.Skin:
                    result = GetAutomationModel(designComponent, fileType, true);
                    break;
                case KnownFileType.WinForm:
                case KnownFileType.Connector:
                    result = GetWinFormModel(designComponent, fileType, true);
                    break;
                case KnownFileType.Adapter:
                case KnownFileType.Listener:
                    result = GetAdapterModel(designComponent, fileType, true);
                    break;
                // Other file types, global containers included, get the helper's bare model with
                // no categories added here. This is only logged at information level, unlike
                // FindParentModel, which throws for file types it does not handle.
                default:
                    result = mObjectExplorerModelHelper.CreateModel(designComponent, fileType);
                    mLogger.LogInformation<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Object Explorer {fileType} file type is not supported.");
                    break;
            }
            return result;
        }

        /// <summary>
        /// Gets an object explorer model for a component
        /// </summary>
        /// <param name="component">The component</param>
        /// <returns></returns>
        public ObjectExplorerItemModel GetComponentModel(IComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            // The item is created with no parent, so it is the root of a detached subtree that
            // callers such as AddComponentModel attach themselves.
            ObjectExplorerItemModel model = mObjectExplorerModelHelper.CreateItemModel(null, component);
            var components = mObjectExplorerModelHelper.GetComponentModel(component);
            model.Items.AddRange(components, false);

            // The children are pointed back at the new item so later code that walks Parent, such
            // as deletion and reparenting, reaches it.
            model.Items.ForEach(i => i.Parent = model, false);

            return model;
        }

        /// <summary>
        /// Adds an object explorer item model
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="component">The component</param>
        /// <returns></returns>
        public ObjectExplorerItemModel AddComponentModel(ObjectExplorerModel model, IComponent component)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            // In automation and skin models, components the resolver places in Factories are not
            // shown, so null is returned and nothing is added.
            if (model.FileType.In(KnownFileType.Automation, KnownFileType.Skin))
            {
                CategoryType categoryType = mObjectExplorerCategoryResolver.GetAdapterCategoryType(component);
                if (categoryType == CategoryType.Factories) return null;
            }
            // Check if model already exists
            mComponentInfoService.TryGetUniqueId(component, out var componentId, out var componentParentId);

            // Duplicate guard: if an item with the same identity pair already exists, nothing is
            // added and null is returned. Calling this twice for one component therefore adds it
            // once.
            ObjectExplorerItemModel modelItem = model.FindItem(componentId, componentParentId);
            if (modelItem != null) return null;

            // createCategory is true, so a missing category such as Locals for a top-level
            // component in an automation is created. A null parent means the component has no
            // place in this model.
            var parentModel = FindParentModel(model, component, createCategory: true);
            if (parentModel == null) return null;

            var category = model.FindCategory(parentModel);
            // Categories flagged DesignComponentsOnly, such as the Automations category or a
            // dependency's Locals, hold only design component items, so single components are
            // never added to them.
            if (category?.DesignComponentsOnly == true)
                return null;
            // The subtree is built from the component, and its Parent is set before it is added,
            // so it is linked in both directions.
            modelItem = GetComponentModel(component);
            modelItem.Parent = parentModel;

            parentModel.Items.Add(modelItem);
            // Only components the capabilities service allows to change selection become selected;
            // all others are added unselected.
            if (mObjectExplorerCapabilitiesService.SupportsSelectionChange(component))
            {
                modelItem.IsSelected = true;
            }
            return modelItem;
        }

        /// <summary>
        /// Deletes an object explorer item model
        /// </summary>
        /// <param name="model">the object explorer model</param>
        /// <param name="component">the component to delete</param>
        /// <returns>True if the component model was deleted</returns>
        public bool DeleteComponentModel(ObjectExplorerModel model, IComponent component)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            ObjectExplorerItemModel modelItem = null;

            // Retreave the componant uniqueId

            if (!mComponentInfoService.TryGetUniqueId(component, out var componentId, out var componentParentId))
            {
                // An unresolvable identity leaves the model untouched and reports false.
                mLogger.LogWarning<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));

                return false;
            }

            // get the modelItem from the model by the unique Id

            modelItem = model.FindItem(componentId, componentParentId);

            // A missing item is logged as an error only when the loader logger asks for it, but
            // false is returned either way.
            if (modelItem == null)
            {
                if (mObjectExplorerLoaderServiceLogger.ShouldLogError(component))
                {
                    mLogger.LogError<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
                }
                return false;
            }

            // get the remove component

            var result = model.RemoveItem(componentId, modelItem);

            // The parent's palette visibility is recomputed from the visibility service once the
            // item has left it. This also runs when RemoveItem reported false.
            if (modelItem.Parent != null)
            {
                modelItem.Parent.HiddenFromPalette = mObjectExplorerVisibilityService.ShouldHide(model, modelItem.Parent);
            }

            // Only a successful removal prunes categories: dependent, non-globals categories left
            // with no items, or with only the hidden-count item, are dropped.
            if (result)
            {
                PruneCategories(model);
            }

            return result;
        }

        /// <summary>
        /// Deletes an object explorer item model
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="componentId">The unique component id</param>
        /// <returns>True if the component model was deleted</returns>
        public bool DeleteComponentModel(ObjectExplorerModel model, ComponentIdentity componentId)
        {
            // Used when only the identity is known, so there is no component to resolve or pass to
            // ShouldLogError.
            if (model == null) throw new ArgumentNullException(nameof(model));
            if (ComponentIdentity.IsNullOrEmpty(componentId)) throw new ArgumentNullException(nameof(componentId));

            // The same identity fills both parts of the lookup pair, whereas the component
            // overload passes the two identities from TryGetUniqueId.
            var modelItem = model.FindItem(componentId, componentId);

            if (modelItem == null)
            {
                // With no component available, a missing item is always logged as an error.
                mLogger.LogError<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, componentId));
                return false;
            }

            // The rest follows the component overload: remove, recompute the parent's visibility,
            // and prune categories only on success.
            bool result = model.RemoveItem(componentId, modelItem);

            if (modelItem.Parent != null)
            {
                modelItem.Parent.HiddenFromPalette = mObjectExplorerVisibilityService.ShouldHide(model, modelItem.Parent);
            }
            if (result)
            {
                PruneCategories(model);
            }
            return result;
        }

        /// <summary>
        /// Renames an object explorer item model
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="component">The component</param>
        public void RenameComponentModel(ObjectExplorerModel model, IComponent component)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            // Lookup follows the same path as deletion: resolve the identity pair, then search the
            // model with it.
            ObjectExplorerItemModel modelItem = null;
            // Retreave the componant uniqueId

            if (!mComponentInfoService.TryGetUniqueId(component, out var componentId, out var componentParentId))
            {
                mLogger.LogWarning<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));

                return;
            }

            // get the modelItem from the model by the unique Id

            modelItem = model.FindItem(componentId, componentParentId);

            if (modelItem == null)
            {
                if (mObjectExplorerLoaderServiceLogger.ShouldLogError(component))
                {
                    mLogger.LogError<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
                }
                return;
            }
            // Categories can match the lookup but keep their names; only plain items are renamed.
            var category = modelItem as ObjectExplorerCategoryModel;
            if (category != null) return; // category rename
            // The displayed name comes from the component's alias, not from the component's own
            // name.
            string name = mComponentInfoService.GetAlias(component);
            modelItem.UpdateName(name);
        }

        /// <summary>
        /// Updates the component id of an object explorer item model
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="component">The component</param>
        /// <param name="oldId">The existing component unique Identifier</param>
        public void UpdateComponentModelId(ObjectExplorerModel model, IComponent component, ComponentIdentity oldId)
        {
            // All three arguments are required; an empty old identity counts as null.
            if (model == null) { throw new ArgumentNullException(nameof(model)); }
            if (component == null) { throw new ArgumentNullException(nameof(component)); }
            if (ComponentIdentity.IsNullOrEmpty(oldId)) { throw new ArgumentNullException(nameof(oldId)); }

            // Retreave the componant uniqueId
            if (!mComponentInfoService.TryGetUniqueId(component, out var designComponentId, out var componentId))
            {
                mLogger.LogWarning<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
                return;
            }

            // The item is found with the current first identity and the old second identity, where
            // it sits before the change. Its ComponentId then takes the new second identity, so an
            // item stored under (D, old) ends up with ComponentId set to the new value.
            ObjectExplorerItemModel modelItem = model.FindItem(designComponentId, oldId);

            if (modelItem == null)
            {
                if (mObjectExplorerLoaderServiceLogger.ShouldLogError(component))
                {
                    mLogger.LogError<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
                }
                return;
            }
            modelItem.ComponentId = componentId;
        }

        /// <summary>
        /// Reparents an object explorer item model
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="component">The component</param>
        /// <param name="parentComponent">The parent component</param>
        /// <returns>The new parent model item</returns>
        public ObjectExplorerItemModel ReparentComponentModel(ObjectExplorerModel model, IComponent component, IComponent parentComponent)
        {
            // Returns the moved item, or null when the component can't be resolved, is not in the
            // model, or has nowhere to go.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            // Retreave the componant uniqueId
            if (!mComponentInfoService.TryGetUniqueId(component, out var componentId, out var componentParentId))
            {
                mLogger.LogWarning<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, string.Format(FAILED_TO_RESOLVE_COMPONENT_MODEL, component));
                return null;
            }
            // A component not in this model is left alone and null is returned.
            var modelItem = model.FindItem(componentId, componentParentId);
            if (modelItem == null) return null;

            // createCategory is false, so no category is created. If no existing parent is found,
            // the item is removed from the model completely and its category is not pruned here.
            var newParentModel = FindParentModel(model, component, parentComponent, createCategory: false);
            // If the model item doesn't belong it should be removed
            if (newParentModel == null)
            {
                model.RemoveItem(componentId, modelItem);
                return null;
            }
            // The old parent is kept before the item is moved, so its visibility can be recomputed
            // afterwards. In this branch the item must have a parent, because it is removed from
            // that parent's Items.
            var oldParent = modelItem.Parent;
            // When the parent is unchanged, nothing moves and the item is returned as is.
            if (modelItem.Parent != newParentModel)
            {
                // Remove from previous parent
                modelItem.Parent.Items.Remove(modelItem);

                // Set parent and add to new parent
                modelItem.Parent = newParentModel;
                newParentModel.Items.Add(modelItem);
                // Visibility is recomputed only under categories that support hidden items, which
                // are adapter Controls and dependency Applications. The item, its new parent and
                // its old parent are all updated, and then the model's category hidden counts are
                // refreshed.
                var category = model.FindCategory(newParentModel);
                if (category?.SupportsHiddenItems == true)
                {
                    modelItem.HiddenFromPalette = mObjectExplorerVisibilityService.ShouldHide(model, modelItem);
                    newParentModel.HiddenFromPalette = mObjectExplorerVisibilityService.ShouldHide(model, newParentModel);
                    bool oldParentIsHidden = mObjectExplorerVisibilityService.ShouldHide(model, oldParent);
                    oldParent.HiddenFromPalette = oldParentIsHidden;
                    model.UpdateCategoryHiddenItemCount();
                }
            }
            return modelItem;
        }

        /// <summary>
        /// Finds the parent model for a component
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="component">The component</param>
        /// <param name="createCategory">Whether to add a new category model if needed will not add category if one exists</param>
        /// <returns>The parent model</returns>
        public ObjectExplorerItemModel FindParentModel(ObjectExplorerModel model, IComponent component, bool createCategory)
        {
            // A null parent means the parent is taken from the component hierarchy.
            return FindParentModel(model, component, parentComponent: null, createCategory: createCategory);
        }

        /// <summary>
        /// Finds the parent model for a component
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="component">The component</param>
        /// <param name="parentComponent">The parent from the new hierarchy</param>
        /// <param name="createCategory">Whether to add a new category model if needed will not add category if one exists</param>
        /// <returns>The parent model</returns>
        public ObjectExplorerItemModel FindParentModel(ObjectExplorerModel model, IComponent component, IComponent parentComponent, bool createCategory)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            // The hierarchy parent is used when none is given. If that is also null, the component
            // is top-level and the category branch below applies.
            if (parentComponent == null)
            {
                parentComponent = mHierarchyHelperService.GetParent(component);
            }
            ObjectExplorerItemModel result;
            if (parentComponent != null)
            {
                // The parent's identity pair drives every lookup below. If it can't be resolved,
                // the lookups run with whatever the out values hold.
                mComponentInfoService.TryGetUniqueId(parentComponent, out var parentDesignComponentId, out var parentComponentParentId);
                switch (model.FileType)
                {
                    // In automations, skins and global containers, the parent is the parent's own
                    // item. The result can be null when that parent is not shown.
                    case KnownFileType.Automation:
                    case KnownFileType.Skin:
                    case KnownFileType.GlobalContainer:
                    case KnownFileType.AssetGlobalContainer:
                        result = model.FindItem(parentDesignComponentId, parentComponentParentId);
                        break;
                    case KnownFileType.WinForm:
                    case KnownFileType.Connector:
                        {
                            // With createCategory, the category is added if missing, which has a
                            // side effect even in the non-Locals branch where the result is then
                            // overwritten. A Locals component's parent is the category itself,
                            // which takes the parent's second identity as its DesignComponentId.
                            // Any other type is placed under the parent's item inside that
                            // category, for example a control nested in a panel lands under the
                            // panel's item in Controls.
                            CategoryType categoryType = mObjectExplorerCategoryResolver.GetWinFormCategoryType(component);
                            result = createCategory ? mObjectExplorerModelHelper.AddCategoryModel(model, categoryType) : null;
                            if (categoryType == CategoryType.Locals)
                            {
                                if (result == null && !createCategory)
                                {
                                    result = model.FindItem(parentDesignComponentId, parentComponentParentId, categoryType);
                                }
                                if (result != null)
                                {
                                    result.DesignComponentId = parentComponentParentId;
                                }
                            }
                            else
                            {
                                result = model.FindItem(parentDesignComponentId, parentComponentParentId, categoryType);
                            }
                        }
                        break;
                    case KnownFileType.Adapter:
                    case KnownFileType.Listener:
                        {
                            // Same scheme as forms, with Factories in the place of Locals.
                            CategoryType categoryType = mObjectExplorerCategoryResolver.GetAdapterCategoryType(component);
                            result = createCategory ? mObjectExplorerModelHelper.AddCategoryModel(model, categoryType) : null;
                            if (categoryType == CategoryType.Factories)
                            {
                                if (result == null && !createCategory)
                                {
                                    result = model.FindItem(parentDesignComponentId, parentComponentParentId, categoryType);
                                }
                                if (result != null)
                                {
                                    result.DesignComponentId = parentComponentParentId;
                                }
                            }
                            else
                            {
                                result = model.FindItem(parentDesignComponentId, parentComponentParentId, categoryType);
                            }
                            // Fallback when nothing matched in the category: search the whole
                            // model for the parent's item, unless the parent is the model's own
                            // design component.
                            if (result == null && model.DesignComponentId != parentDesignComponentId)
                            {
                                result = model.FindItem(parentDesignComponentId, parentComponentParentId);
                            }
                        }
                        break;
                    default:
                        {
                            // Only the file types handled above are supported here; any other type
                            // throws.
                            throw new ArgumentException($"Object Explorer {model.FileType} file type is not supported.");
                        }
                }
            }
            else
            {
                // Top-level components go straight into a category, created if missing. For
                // example, a top-level component in a GlobalContainer model throws, while the same
                // component under a parent resolves by item lookup above.
                switch (model.FileType)
                {
                    case KnownFileType.Automation:
                    case KnownFileType.Skin:
                        // Automations and skins always use Locals, whatever category the resolver
                        // would give.
                        result = mObjectExplorerModelHelper.AddCategoryModel(model, CategoryType.Locals);
                        break;
                    case KnownFileType.WinForm:
                    case KnownFileType.Connector:
                        {
                            result = mObjectExplorerModelHelper.AddCategoryModel(model, mObjectExplorerCategoryResolver.GetWinFormCategoryType(component));
                        }
                        break;
                    case KnownFileType.Adapter:
                    case KnownFileType.Listener:
                        {
                            result = mObjectExplorerModelHelper.AddCategoryModel(model, mObjectExplorerCategoryResolver.GetAdapterCategoryType(component));
                        }
                        break;
                    default:
                        {
                            throw new ArgumentException($"Object Explorer {model.FileType} file type is not supported.");
                        }
                }
            }
            return result;
        }

        /// <summary>
        /// Determines if a component is referenced in a model
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="component">The component</param>
        /// <returns></returns>
        public bool IsReferencedComponent(ObjectExplorerModel model, IComponent component)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            // Components the hierarchy does not show in the Object Explorer, and components whose
            // identity can't be resolved, never count as referenced.
            if (!mHierarchyHelperService.CanShow(component, ShowType.ObjectExplorer))
            {
                return false;
            }
            if (!mComponentInfoService.TryGetUniqueId(component, out var componentDesignComponentId, out _))
            {
                return false;
            }
            // A component counts when it belongs to the model's own design component, or when a
            // category found for its design component id in Dependent mode exists.
            return model.DesignComponentId == componentDesignComponentId || model.FindCategory(componentDesignComponentId, FindCategoryMode.Dependent) != null;
        }

        /// <summary>
        /// Updates the dependency categories after the design component's dependencies changed: items of the
        /// dependencies it no longer has go, those of its new dependencies are added, and each category keeps
        /// its expanded state.
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="designComponent">The design component of the model</param>
        public void UpdateDependencyModel(ObjectExplorerModel model, IDesignComponent designComponent)
        {
            // The order matters. Pruning first returns the expansion state of the categories it
            // removed items from, and the add step reapplies it by category type to the rebuilt
            // categories. Without it they would come back with the helper's defaults.
            List<CategoryState> categoryState = PruneAutomationDependencies(designComponent, model, false);
            AddAutomationDependencies(designComponent, model, categoryState);
        }

        /// <summary>
        /// Reads the items of one dependency again (it was loaded again): its items are taken out of the
        /// dependency categories and added anew from the dependent design component.
        /// </summary>
        /// <param name="model">The object explorer model</param>
        /// <param name="dependentDesignComponent">The dependency that was loaded</param>
        public void RefreshDependencyModel(ObjectExplorerModel model, IDesignComponent dependentDesignComponent)
        {
            // The owner is looked up from the model's own id; if it is not in the dictionary,
            // nothing is changed.
            if (!mComponentDictionaryService.TryGet(model.DesignComponentId, out IDesignComponent designComponent))
            {
                return;
            }
            // With isDependentDc true, only items whose ComponentId equals the reloaded
            // dependency's UniqueId are removed. The full add for the owner then rebuilds it,
            // while dependencies still present are skipped by the already-processed check.
            List<CategoryState> categoryState = PruneAutomationDependencies(dependentDesignComponent, model, true);
            AddAutomationDependencies(designComponent, model, categoryState);
        }

        /// <summary>
        /// Updates the visibility of a component model
        /// </summary>
        /// <param name="model">The model</param>
        /// <param name="componentModel">The component model</param>
        public void UpdateComponentModelVisibility(ObjectExplorerModel model, ObjectExplorerItemModel componentModel)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }
            if (componentModel == null)
            {
                throw new ArgumentNullException(nameof(componentModel));
            }
            // Returning early when the flag is unchanged keeps the counts from being adjusted
            // twice.
            bool hidden = mObjectExplorerVisibilityService.ShouldHide(model, componentModel);
            if (componentModel.HiddenFromPalette == hidden)
            {
                return;
            }
            componentModel.HiddenFromPalette = hidden;
            // Ancestor counts are updated first, then the single model-wide hidden category moves
            // by one. For example, its count goes from 3 to 4 when an item becomes hidden and back
            // to 3 when it is shown. Without that category, only the ancestors change.
            componentModel.UpdateAncestralHiddenItemCount();
            var hiddenCategory = model.FindHiddenCategoryModel();
            if (hiddenCategory == null)
            {
                return;
            }
            if (componentModel.HiddenFromPalette)
            {
                hiddenCategory.HiddenItemCount++;
                return;
            }
            hiddenCategory.HiddenItemCount--;
        }

        /// <summary>
        /// processDependencies is true for the opened automation or skin and false when it is built
        /// as another model's dependency.
        /// </summary>
        private ObjectExplorerModel GetAutomationModel(IDesignComponent designComponent, KnownFileType fileType, bool processDependencies)
        {
            ObjectExplorerModel model = mObjectExplorerModelHelper.CreateModel(designComponent, fileType);
            // Automations always get Locals, while skins get it only when built as a dependency,
            // so an opened skin shows only dependency categories.
            ObjectExplorerCategoryModel localsCategory = fileType == KnownFileType.Automation || (fileType == KnownFileType.Skin && !processDependencies) ? mObjectExplorerModelHelper.CreateCategoryModel(designComponent.Id, CategoryType.Locals, !processDependencies, true) : null;
            if (localsCategory != null)
            {
                // The opened model lists the component items under Locals. As a dependency, Locals
                // holds one item for the design component itself and is marked
                // DesignComponentsOnly, so AddComponentModel never puts single components there.
                if (processDependencies)
                {
                    var components = mObjectExplorerModelHelper.GetComponentModel(designComponent);
                    localsCategory.Items.AddRange(components, false);
                    localsCategory.Items.ForEach(i => i.Parent = localsCategory, false);
                }
                else
                {
                    // add the design component inside the category
                    localsCategory.DesignComponentsOnly = true;
                    ObjectExplorerItemModel designComponentItem = mObjectExplorerModelHelper.CreateItemModel(localsCategory, designComponent);
                    localsCategory.Items.Add(designComponentItem);
                }
                model.Categories.Add(localsCategory);
            }



            // Only the opened model expands dependencies, so a dependency's own dependencies are
            // never loaded and there is no recursion.
            if (processDependencies)
            {
                AddAutomationDependencies(designComponent, model);
            }

            return model;
        }

        /// <summary>
        /// categorize is false when the form is built as a dependency or listed under an adapter's
        /// Forms category.
        /// </summary>
        private ObjectExplorerModel GetWinFormModel(IDesignComponent designComponent, KnownFileType fileType, bool categorize)
        {
            ObjectExplorerModel model = mObjectExplorerModelHelper.CreateModel(designComponent, fileType);

            // create the ui and locals category
            ObjectExplorerCategoryModel designComponentsCategory = mObjectExplorerModelHelper.CreateCategoryModel(CategoryType.Controls, !categorize, true);
            ObjectExplorerCategoryModel localsCategory = mObjectExplorerModelHelper.CreateCategoryModel(designComponent.Id, CategoryType.Locals, !categorize, false);

            // add the winform component inside the category
            ObjectExplorerItemModel designComponentItem = mObjectExplorerModelHelper.CreateItemModel(designComponentsCategory, designComponent);

            // When categorize is true, items the resolver types as Controls go under the form's
            // item and the rest feed Locals. When it is false, the predicate accepts every item.
            ICollection<ObjectExplorerItemModel> designComponentItems = mObjectExplorerModelHelper.GetComponentModel(designComponent, item => !categorize || mObjectExplorerCategoryResolver.GetWinFormCategoryType(item.ComponentType) == CategoryType.Controls, out ICollection<ObjectExplorerItemModel> otherItems);

            designComponentItem.Items.AddRange(designComponentItems, false);
            designComponentItem.Items.ForEach(i => i.Parent = designComponentItem, false);

            localsCategory.Items.AddRange(otherItems, false);
            localsCategory.Items.ForEach(i => i.Parent = localsCategory, false);

            // Controls is always the first category and holds the form item, and Locals is added
            // only when non-empty. AddAutomationDependencies and the adapter's forms step read
            // Categories[0], so they receive the form item with its children.
            designComponentsCategory.Items.Add(designComponentItem);
            model.Categories.Add(designComponentsCategory);
            if (localsCategory.Items.Count > 0)
            {
                model.Categories.Add(localsCategory);
            }
            return model;
        }

        /// <summary>
        /// categorize is true for the opened adapter or listener and false when it is built as a
        /// dependency. Only the opened one gets globals, forms, the hidden-count item and
        /// UI-connector flags.
        /// </summary>
        private ObjectExplorerModel GetAdapterModel(IDesignComponent designComponent, KnownFileType fileType, bool categorize)
        {
            ObjectExplorerModel model = mObjectExplorerModelHelper.CreateModel(designComponent, fileType);

            ObjectExplorerCategoryModel designComponentsCategory = mObjectExplorerModelHelper.CreateCategoryModel(CategoryType.Controls, !categorize, true);
            // Marking Controls as supporting hidden items lets ReparentComponentModel recompute
            // visibility for items moved within it.
            designComponentsCategory.SupportsHiddenItems = true;
            ObjectExplorerCategoryModel factoriesCategory = mObjectExplorerModelHelper.CreateCategoryModel(designComponent.Id, CategoryType.Factories, !categorize, false);

            // add the design component inside the category
            ObjectExplorerItemModel designComponentItem = mObjectExplorerModelHelper.CreateItemModel(designComponentsCategory, designComponent);

            ObjectExplorerCategoryModel globalsCategory = null;
            ObjectExplorerCategoryModel formsCategory = null;

            // Globals are resolved only for the opened adapter.
            if (categorize)
            {
                // add containers
                string globalContainerId = GetGlobalContainerId(designComponent, out CategoryType globalsCategoryType);
                // Asset globals are shown only when the container resolves as AssetGlobals, its id
                // is non-empty, and the helper confirms asset support for this adapter. Plain
                // Globals containers are not shown in an adapter model.
                if (globalsCategoryType == CategoryType.AssetGlobals && !string.IsNullOrEmpty(globalContainerId) && mGlobalContainerHelper.GlobalContainerSupportsAssets(designComponent.UniqueId))
                {
                    //add asset globals
                    var globalsDesignComp = new ComponentIdentity(globalContainerId);
                    globalsCategory = mObjectExplorerModelHelper.CreateCategoryModel(globalsDesignComp, CategoryType.AssetGlobals, true, false);
                    // The container's design component is fetched from the dictionary and its
                    // components become the category's items.
                    var componentItems = mObjectExplorerModelHelper.GetComponentModel(mComponentDictionaryService.Get(globalsDesignComp, true));
                    globalsCategory.Items.AddRange(componentItems, false);
                    globalsCategory.Items.ForEach(i => i.Parent = globalsCategory, false);

                    //add forms dependent on this asset global container
                    IEnumerable<string> formIds = GetContainerDependencyIds(designComponent.UniqueId);
                    // The id sequence is lazy, so the workspace query runs once for Count and
                    // again for the ForEach below.
                    if (formIds.Count() > 0)
                    {
                        formsCategory = mObjectExplorerModelHelper.CreateCategoryModel(model, CategoryType.Forms, true, false);
                        formIds.ForEach(formId =>
                        {
                            // Each form is built uncategorized, and only its first category's
                            // items, which hold the form item, are copied into Forms.
                            var formModel = GetWinFormModel(mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(formId), true), KnownFileType.WinForm, false);
                            if (formModel.Categories.Count > 0)
                            {
                                var category = formModel.Categories[0];
                                if (category.Items.Count > 0)
                                {
                                    formsCategory.Items.AddRange(category.Items, false);
                                }
                            }
                        }, false);
                    }
                }
            }
            // The hidden-count item is added before the adapter item, so it is the first entry of
            // Controls.
            if (categorize)
            {
                // add hidden category
                designComponentsCategory.Items.Add(mObjectExplorerModelHelper.CreateHiddenItemsCountCategoryModel(designComponentsCategory));
            }
            // When categorized, only items typed as Controls are accepted; when not, every item
            // except Factories is. Accepted items go under the adapter item, and factoryItems
            // fills the Factories category.
            ICollection<ObjectExplorerItemModel> designComponentItems = mObjectExplorerModelHelper.GetComponentModel(designComponent, item =>
            {
                CategoryType categoryType = mObjectExplorerCategoryResolver.GetAdapterCategoryType(item.ComponentType);
                return (!categorize && (categoryType != CategoryType.Factories)) || (categoryType == CategoryType.Controls);
            }, out ICollection<ObjectExplorerItemModel> factoryItems);

            designComponentItem.Items.AddRange(designComponentItems, false);
            designComponentItem.Items.ForEach(i => i.Parent = designComponentItem, false);

            factoriesCategory.Items.AddRange(factoryItems, false);
            factoriesCategory.Items.ForEach(i => i.Parent = factoriesCategory, false);

            designComponentsCategory.Items.Add(designComponentItem);
            model.Categories.Add(designComponentsCategory);
            // Factories and Forms are added only when non-empty, and asset globals whenever they
            // were built. Controls stays first, so a dependency read of Categories[0] gets the
            // adapter item, and no hidden-count item, because that item is only added when
            // categorizing.
            if (factoriesCategory.Items.Count > 0)
            {
                model.Categories.Add(factoriesCategory);
            }
            if (globalsCategory != null)
            {
                model.Categories.Add(globalsCategory);
            }
            if (formsCategory != null && formsCategory.Items.Count > 0)
            {
                model.Categories.Add(formsCategory);
            }

            // Visibility and UI-connector flags are set on the adapter item's children and their
            // descendants; the adapter item and factory items are not visited.
            designComponentItems.ForEach(i => UpdateAdapterModelItemRecursive(model, i, categorize), false);

            return model;
        }

        /// <summary>
        /// isAdaptersDesigner is the categorize flag of the adapter being built.
        /// </summary>
        private void UpdateAdapterModelItemRecursive(ObjectExplorerModel model, ObjectExplorerItemModel modelItem, bool isAdaptersDesigner)
        {
            // The UI-connector check runs only for the opened adapter; as a dependency,
            // IsUIConnector is left as created.
            if (isAdaptersDesigner)
            {
                // Determine if the adapter control uses a uiconnector
                if (mAdapterControlInfoService == null)
                {
                    // Resolved lazily and cached in the field once found.
                    mAdapterControlInfoService = mDIProvider.TryGetInstance<IAdapterControlInfoService>();
                }
                // Without the service, every item is marked as not using a UI connector.
                modelItem.IsUIConnector = mAdapterControlInfoService != null && mAdapterControlInfoService.UsesUIConnector(modelItem.ComponentId);
            }
            // Determine if the model item should be displayed in the palette
            modelItem.HiddenFromPalette = mObjectExplorerVisibilityService.ShouldHide(model, modelItem);

            // Determine if the children should be displayed in the palette
            modelItem.Items.ForEach(i => UpdateAdapterModelItemRecursive(model, i, isAdaptersDesigner), false);
        }

        /// <summary>
        /// Called only for dependencies, where the single category becomes the source that
        /// AddAutomationDependencies copies into its globals category.
        /// </summary>
        private ObjectExplorerModel GetGlobalContainerModel(IDesignComponent designComponent, KnownFileType fileType, bool categorize)
        {
            ObjectExplorerModel model = mObjectExplorerModelHelper.CreateModel(designComponent, fileType);

            // create the globals category
            ObjectExplorerCategoryModel globalsCategory = mObjectExplorerModelHelper.CreateCategoryModel(designComponent.Id,
                fileType == KnownFileType.GlobalContainer ? CategoryType.Globals : CategoryType.AssetGlobals, !categorize, true);

            // add the globals items
            ICollection<ObjectExplorerItemModel> designComponentItems = mObjectExplorerModelHelper.GetComponentModel(designComponent);

            globalsCategory.Items.AddRange(designComponentItems, false);
            globalsCategory.Items.ForEach(i => i.Parent = globalsCategory, false);
            model.Categories.Add(globalsCategory);

            return model;
        }

        /// <summary>
        /// Returns the container id that supplies globals and sets categoryType to match. The
        /// result can be null or empty when no container resolves.
        /// </summary>
        private string GetGlobalContainerId(IDesignComponent designComponent, out CategoryType categoryType)
        {
            string scopedGlobalsId = mScopedAutomationHelper.GetScopedContainerId(designComponent.UniqueId.ToString());
            // Only asset items get an asset-scoped id: the scoped id when there is one, otherwise
            // the asset-scoped lookup.
            string assetScopedGlobalsId = mAssetManager.IsAssetItem(designComponent.UniqueId) ? (string.IsNullOrEmpty(scopedGlobalsId) ? mScopedAutomationHelper.GetAssetScopedContainerId(designComponent) : scopedGlobalsId) : string.Empty;
            string result;
            // Precedence: an asset item with a scoped id S returns S as AssetGlobals. An asset
            // item without one uses the asset-scoped lookup, and falls through to the general
            // container as Globals when that lookup is empty too.
            if (!string.IsNullOrEmpty(assetScopedGlobalsId))
            {
                result = assetScopedGlobalsId;
                categoryType = CategoryType.AssetGlobals;
            }
            else if (string.IsNullOrEmpty(scopedGlobalsId))
            {
                result = mGlobalContainerHelper.GetGlobalContainerId(false)?.ToString();
                categoryType = CategoryType.Globals;
            }
            else
            {
                // A non-asset item with a scoped id returns the helper's container for this design
                // component, not the scoped id itself, and is still typed AssetGlobals.
                result = mGlobalContainerHelper.GetGlobalContainerId(designComponent.UniqueId)?.ToString();
                categoryType = CategoryType.AssetGlobals;
            }
            return result;
        }

        /// <summary>
        /// Lists the form ids under the scoped container's file path, or nothing when the design
        /// component has no scoped container.
        /// </summary>
        private IEnumerable<string> GetContainerDependencyIds(ComponentIdentity designComponentId)
        {
            string globalContainerId = mScopedAutomationHelper.GetScopedContainerId(designComponentId.ToString());
            if (string.IsNullOrEmpty(globalContainerId)) return Enumerable.Empty<string>();

            // Every workspace file under the container's path is taken, and only those whose file
            // type is WinForm are kept.
            var formFiles = mWorkspaceIndexService.GetAllFiles(mWorkspaceIndexService.GetFileById(globalContainerId).Path).Where(f => mFileSupportService.GetFileType(f.Path) == KnownFileType.WinForm);
            return formFiles.Select(p => p.Id);
        }

        /// <summary>
        /// Each call creates fresh Automations, Applications and Forms categories, and adds them to
        /// the model only when they gain items. categoryState, when given, restores expansion flags
        /// at the end.
        /// </summary>
        private void AddAutomationDependencies(IDesignComponent designComponent, ObjectExplorerModel model, List<CategoryState> categoryState = null)
        {
            var depIds = mDesignComponentDependenciesService.GetDependencies(designComponent).ToList();

            var automationsCategory = mObjectExplorerModelHelper.CreateCategoryModel(model, CategoryType.Automations, true, false);
            automationsCategory.DesignComponentsOnly = true;
            var uiCategory = mObjectExplorerModelHelper.CreateCategoryModel(model, CategoryType.Applications, true, false);
            uiCategory.SupportsHiddenItems = true;
            var formsCategory = mObjectExplorerModelHelper.CreateCategoryModel(model, CategoryType.Forms, true, false);
            ObjectExplorerCategoryModel globalsCategory = null;

            // add hidden category
            if (model.FindHiddenCategoryModel() == null)
            {
                // Only one hidden-count item is created per model, so the count kept by
                // UpdateComponentModelVisibility refers to a single category.
                uiCategory.Items.Add(mObjectExplorerModelHelper.CreateHiddenItemsCountCategoryModel(uiCategory));
            }
            // Add globals
            var globalContainerId = GetGlobalContainerId(designComponent, out CategoryType categoryType);
            // The globals container goes first in the dependency list, added only if not already
            // listed.
            if (!string.IsNullOrEmpty(globalContainerId))
            {
                // Inserting at index 0 processes the container before the other dependencies.
                if (!depIds.Contains(globalContainerId))
                    depIds.Insert(0, globalContainerId);
                globalsCategory = mObjectExplorerModelHelper.CreateCategoryModel(model, categoryType, true, false);

                //forms dependent on the asset global container
                if (categoryType == CategoryType.AssetGlobals)
                {
                    // Forms that depend on an asset globals container are appended as dependencies
                    // unless already listed.
                    var formIds = GetContainerDependencyIds(designComponent.UniqueId);
                    formIds.ForEach(id =>
                    {
                        if (!depIds.Contains(id))
                            depIds.Add(id);
                    }, false);
                }
            }
            foreach (string id in depIds)
            {
                ObjectExplorerCategoryModel category;
                var designId = new ComponentIdentity(id);
                var processedCategories = model.Categories.Where(c => c.IsDependent && c.Items.Any(i => i.ComponentId == designId));
                // A dependency whose item already sits in a dependent category is skipped. This
                // lets repeated calls, as from UpdateDependencyModel or RefreshDependencyModel,
                // add only what is missing.
                if (processedCategories.Count() > 0)
                {
                    mLogger.LogDebug<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Design component '{designComponent.Name}' dependency {id} has already been processed");
                    continue;
                }
                var file = mWorkspaceIndexService.GetFileById(id);
                // Unresolvable files or missing design components are logged and skipped, and the
                // remaining dependencies are still processed.
                if (file == null || string.IsNullOrEmpty(file.Path))
                {
                    mLogger.LogError<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, $"Failed to resolve {id} dependency for '{designComponent.Name}'");
                    continue;
                }
                if (!mComponentDictionaryService.TryGet(new ComponentIdentity(id), out IDesignComponent dependentDesignComponent))
                {
                    mLogger.LogError<ObjectExplorerLoaderService>(StudioLoggerConsts.OBJECT_EXPLORER, "Failed to resolve " + id + " dependent design component");
                    continue;
                }
                var fileType = mFileSupportService.GetFileType(file.Path);
                ObjectExplorerModel dependentDcModel;
                // The file type picks the target category and a builder that adds no further
                // dependencies or categorization. File types not listed are skipped without
                // logging.
                switch (fileType)
                {
                    case KnownFileType.Automation:
                    case KnownFileType.Skin:
                        {
                            //Set the design component as this so that dependent categories do not contain
                            // their automation dependencies.
                            if (dependentDesignComponent.Id == designComponent.Id) { continue; }
                            category = automationsCategory;
                            dependentDcModel = GetAutomationModel(dependentDesignComponent, fileType, processDependencies: false);
                        }
                        break;
                    case KnownFileType.WinForm:
                    case KnownFileType.Connector:
                        {
                            category = formsCategory;
                            dependentDcModel = GetWinFormModel(dependentDesignComponent, fileType, categorize: false);
                        }
                        break;
                    case KnownFileType.Adapter:
                    case KnownFileType.Listener:
                        {
                            category = uiCategory;
                            dependentDcModel = GetAdapterModel(dependentDesignComponent, fileType, categorize: false);
                        }
                        break;
                    case KnownFileType.AssetGlobalContainer:
                    case KnownFileType.GlobalContainer:
                        {
                            category = globalsCategory;
                            dependentDcModel = GetGlobalContainerModel(dependentDesignComponent, fileType, categorize: false);
                        }
                        break;
                    default:
                        {
                            continue;
                        }
                }
                // Only the dependency model's first category is copied. That is Locals with the
                // automation item, Controls with the form or adapter item, or the container's
                // Globals with all its items, and each copied item is reparented to the target
                // category.
                if (dependentDcModel.Categories.Count > 0)
                {
                    var depCategory = dependentDcModel.Categories[0];
                    if (category.IsGlobals)
                    {
                        // The globals category takes the container category's DesignComponentId,
                        // tying it to the container rather than to the opened model.
                        category.DesignComponentId = depCategory.DesignComponentId;
                    }
                    category.Items.AddRange(depCategory.Items, false);
                    category.Items.ForEach(i => i.Parent = category, false);
                }
            }
            // A globals category is added even when empty; the other categories are added only
            // when they have items and are not yet in the model.
            if (globalsCategory != null && !model.Categories.Contains(globalsCategory))
            {
                model.Categories.Add(globalsCategory);
            }
            if (automationsCategory.Items.Count > 0 && !model.Categories.Contains(automationsCategory))
            {
                model.Categories.Add(automationsCategory);
            }
            // Applications counts as non-empty only when it holds something besides the
            // hidden-count item, and every item's hidden count is refreshed before it is shown.
            if (uiCategory.Items.Any(i => !(i is ObjectExplorerHiddenItemsCountCategoryModel)))
            {
                uiCategory.Items.ForEach(i => i.UpdateHiddenItemCount(), false); // Update hidden item count
                if (!model.Categories.Contains(uiCategory))
                {
                    model.Categories.Add(uiCategory);
                }
            }
            if (formsCategory.Items.Count > 0 && !model.Categories.Contains(formsCategory))
            {
                model.Categories.Add(formsCategory);
            }

            // Expansion is restored on the first category of each recorded type. Repeated entries
            // for one type carry the same flag, so their order does not matter.
            if (categoryState != null)
            {
                foreach (var state in categoryState)
                {
                    var category = model.Categories.FirstOrDefault(c => c.Type == state.Type);
                    if (category != null)
                    {
                        category.IsExpanded = state.IsExpanded;
                    }
                }
            }
        }

        /// <summary>
        /// A snapshot of one category's type and expansion state, taken before pruning so the
        /// rebuilt category can reopen the same way.
        /// </summary>
        [DebuggerDisplay("{Type}")]
        private class CategoryState
        {
            public CategoryType Type { get; set; }

            public bool IsExpanded { get; set; }
        }

        /// <summary>
        /// isDependentDc false removes items whose ComponentId is no longer among the current
        /// dependencies, for example B's item when the dependencies go from {A, B} to {A}.
        /// isDependentDc true removes only items of the given design component.
        /// </summary>
        private List<CategoryState> PruneAutomationDependencies(IDesignComponent designComponent, ObjectExplorerModel model, bool isDependentDc)
        {
            var depIds = new List<ComponentIdentity>();

            // In dependent mode the list stays empty because the match is against the reloaded
            // design component's UniqueId instead.
            if (!isDependentDc)
                depIds = mDesignComponentDependenciesService.GetDependencies(designComponent).Select(id => new ComponentIdentity(id)).ToList();

            // Items are collected first and removed afterwards so no Items collection changes
            // during enumeration; each maps to the category it came from.
            var itemsToDelete = new Dictionary<ObjectExplorerItemModel, ObjectExplorerCategoryModel>();
            var categoryState = new List<CategoryState>();
            foreach (ObjectExplorerCategoryModel category in model.Categories.Where(c => c.IsDependent))
            {
                foreach (ObjectExplorerItemModel modelItem in category.Items)
                {
                    // Hidden-count items are never removed.
                    if (modelItem is ObjectExplorerHiddenItemsCountCategoryModel)
                    {
                        continue;
                    }
                    // The second mode needs no dependency list: only items matching the reloaded
                    // design component are selected.
                    var diffDep = isDependentDc ? designComponent.UniqueId == modelItem.ComponentId : depIds.Contains(modelItem.ComponentId) == false;
                    if (diffDep && !itemsToDelete.ContainsKey(modelItem))
                    {
                        itemsToDelete.Add(modelItem, category);
                        // One state entry is recorded per removed item, taken before removal, so a
                        // category can appear several times with the same flag.
                        categoryState.Add(new CategoryState { Type = category.Type, IsExpanded = category.IsExpanded });
                    }
                }
            }
            itemsToDelete.Keys.ForEach(i => itemsToDelete[i].Items.Remove(i), false);
            // Categories emptied by the removal are dropped right away, before
            // AddAutomationDependencies rebuilds them.
            PruneCategories(model);

            return categoryState;
        }

        private void PruneCategories(ObjectExplorerModel model)
        {
            // Only dependent, non-globals categories with no items, or whose only item is the
            // hidden-count item, are dropped. Own categories such as the opened model's Locals,
            // and globals categories, are never pruned.
            var emptyDepCategories = model.Categories.Where(c => c.IsDependent && !c.IsGlobals && (c.Items.Count == 0 || (c.Items.Count == 1 && c.Items[0] is ObjectExplorerHiddenItemsCountCategoryModel)));
            emptyDepCategories.ForEach(c => model.Categories.Remove(c), true);
        }
    }
}
