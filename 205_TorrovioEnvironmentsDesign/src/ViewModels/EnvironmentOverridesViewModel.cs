/*
 * Shows environment-specific property overrides in a designer, with an "All Properties" tab
 * followed by one tab per environment. It keeps a flat list with one row per environment and
 * override, and a combined list that groups one component property across environments.
 * InitializeData builds the collection views, reloads the override service model and fills all
 * three backing collections through ReloadEnvironmentsAndOverrides. After that, the tab index and
 * search text drive one filter that both views share. Deletes, grid edits, the environments dialog
 * and service events write to the override service, patch the local lists and call
 * MarkDesignerAsDirty to reserialize the model and notify the designer and workspace indexes.
 */
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Services;
using Torrovio.Design;
using Torrovio.Design.DynamicItems;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.Environments.Design.Models;
using Torrovio.Environments.Design.Services;
using Torrovio.Environments.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.Controls;
using RaltaRix.Design;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Rect = System.Windows.Rect;

namespace Torrovio.Environments.Design.ViewModels
{
    /// <summary>
    /// Registered as transient in the workspace container, so each resolve creates a separate
    /// instance with its own event subscriptions, and each instance must be disposed to release
    /// them.
    /// </summary>
    [Service(typeof(EnvironmentOverridesViewModel), ServiceType.Transient, SupportedContainers.Workspace)]
    public class EnvironmentOverridesViewModel : DesignerViewModel
    {
        #region Members

        /// <summary>
        /// The service fields that are not readonly are the ones Dispose unsubscribes from and sets
        /// to null: this one and the designer index, workspace index, selection and global change
        /// services.
        /// </summary>
        private IEnvironmentOverrideService mEnvironmentOverrideService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ISerializerService mSerializerService;
        private IDesignerIndexService mDesignerIndexService;
        private IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDialogService mDialogService;
        private readonly IStudioFileSupportService mStudioFileSupportService;

        private IEnvironmentSelectionService mEnvironmentSelectionService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IEnvironmentObjectProviderService mEnvironmentObjectProviderService;
        private readonly ILogger mLogger;
        private IGlobalComponentChangeService mGlobalComponentChangeService;
        private readonly ISensitiveDataVerifier mSensitiveDataVerifier;

        /// <summary>
        /// These view sources wrap the three model collections. InitializeData recreates them and
        /// attaches the shared filter, so nothing is filtered before that call.
        /// </summary>
        private CollectionViewSource mEnvironmentTabs;
        private CollectionViewSource mEnvironmentOverrides;
        private CollectionViewSource mCombinedOverrides;

        /// <summary>
        /// ReloadEnvironmentsAndOverrides always puts AllPropertiesText at position 0, followed by
        /// the environment names in model order. SelectedTabIndex indexes this list, so tab n &gt;
        /// 0 stands for the environment named at position n.
        /// </summary>
        protected internal RangeObservableCollection<string> EnvironmentTabModels { get; } = new RangeObservableCollection<string>();
        /// <summary>
        /// Holds one row per (environment, override) pair. The same component property overridden
        /// in two environments gives two rows here.
        /// </summary>
        protected internal SortedObservableCollection<EnvironmentOverrideItemModel> EnvironmentOverridesModels { get; } = new SortedObservableCollection<EnvironmentOverrideItemModel>();
        /// <summary>
        /// Holds one row per component id, property name and parent design component identity,
        /// collecting every environment that overrides that property.
        /// </summary>
        protected internal SortedObservableCollection<CombinedEnvironmentOverrideItemModel> CombinedOverridesModels { get; } = new SortedObservableCollection<CombinedEnvironmentOverrideItemModel>();

        /// <summary>
        /// A value of 0 means the All Properties tab. A negative value makes
        /// OnEnvironmentOverridesFilter return without setting Accepted.
        /// </summary>
        private int mSelectedTabIndex;
        private string mSearchText;
        private string mEnvironmentOverridesData;
        private EnvironmentOverrideItemModel mSelectedOverride;
        private DynamicItemObject mEnvironmentObject;
        private string mActiveEnvironmentName;

        private const string ALL_PROPERTIES = "All Properties";

        #endregion
        
        #region Constructors

        /// <summary>
        /// Runs without services. It fills sample tab names and one sample override and attaches no
        /// filter, and mCombinedOverrides stays null, so CombinedOverrides returns null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public EnvironmentOverridesViewModel()
        {
            mEnvironmentTabs = new CollectionViewSource { Source = EnvironmentTabModels };
            EnvironmentTabModels.AddRange(new[] { AllPropertiesText, "Development", "Production" });

            mEnvironmentOverrides = new CollectionViewSource { Source = EnvironmentOverridesModels };
            EnvironmentOverridesModels.Add(new EnvironmentOverrideItemModel
            {
                ComponentName = "compName",
                ParentDesignComponentName = "location",
                EnvironmentName = "env",
                EnvironmentId = new ComponentIdentity("id"),
                EnvironmentOverride = new EnvironmentOverride()
            });
        }

        /// <summary>
        /// Stores the services, subscribes to service events that are detached in Dispose, and
        /// creates the commands. The collection views are not built here; InitializeData builds
        /// them.
        /// </summary>
        public EnvironmentOverridesViewModel(IEventAggregator eventAggregator, IDIProvider diProvider, ICommandFactory commandFactory,
            IStateChangeService stateChangeService, IDebuggerService debuggerService, IDesignerIndexService designerIndexService,
            ICommandContextService commandContextService, IWorkspaceSettingsManager workspaceSettingsManager,
            ILogger logger, IEnvironmentOverrideService environmentOverrideService, IComponentInfoService componentInfoService,
            ISerializerService serializerService, IWorkspaceIndexService workspaceIndexService, IDialogService dialogService,
            IStudioFileSupportService studioFileSupportService, INotificationMessageService notificationService,
            IEnvironmentSelectionService environmentSelectionService, IComponentDictionaryService componentDictionaryService,
            IEnvironmentObjectProviderService environmentObjectProviderService, IGlobalComponentChangeService globalComponentChangeService,
            ISensitiveDataVerifier sensitiveDataVerifier, ICommandManagerService commandManagerService)
: base(eventAggregator, diProvider, commandFactory, stateChangeService, debuggerService, designerIndexService,
            workspaceSettingsManager, logger, notificationService, commandManagerService)
        {
            mEnvironmentOverrideService = environmentOverrideService;
            mComponentInfoService = componentInfoService;
            mSerializerService = serializerService;
            mDesignerIndexService = designerIndexService;
            mWorkspaceIndexService = workspaceIndexService;
            mDialogService = dialogService;
            mStudioFileSupportService = studioFileSupportService;
            mEnvironmentSelectionService = environmentSelectionService;
            mComponentDictionaryService = componentDictionaryService;
            mEnvironmentObjectProviderService = environmentObjectProviderService;
            mGlobalComponentChangeService = globalComponentChangeService;
            mLogger = logger;
            mSensitiveDataVerifier = sensitiveDataVerifier;

            // Each subscription keeps this instance reachable from the service until Dispose
            // removes it.
            mEnvironmentOverrideService.EnvironmentsSaved += EnvironmentOverrideServiceOnEnvironmentsSaved;
            mEnvironmentOverrideService.EnvironmentEdited += EnvironmentEditOverrideServiceOnEnvironmentEdited;
            mGlobalComponentChangeService.ComponentRename += GlobalComponentChangeServiceOnComponentRename;
            mGlobalComponentChangeService.ComponentChanged += GlobalComponentChangeServiceOnComponentChanged;
            mWorkspaceIndexService.FileRenamed += WorkspaceIndexServiceOnFileRenamed;
            mDesignerIndexService.DesignerSaved += DesignerIndexServiceOnDesignerSaved;
            mEnvironmentSelectionService.ActiveEnvironmentChanged += OnActiveEnvironmentSelectionChanged;

            // setup commands
            DeleteEnvironmentOverrideCommand = commandFactory.CreateCommand(DeleteEnvironmentOverrideExecute);
            DeleteCombinedOverrideCommand = commandFactory.CreateCommand(DeleteCombinedOverrideExecute);
            EditEnvironmentsCommand = commandFactory.CreateCommand(EditEnvironmentsExecute);
            SelectEnvironmentCommand = commandFactory.CreateCommand(SelectEnvironmentExecute);
            PropertyEditedCommand = commandFactory.CreateCommand(PropertyEditedExecute);

            // This designer hides the object explorer and the toolbox.
            SupportsObjectExplorer = false;
            SupportsToolbox = false;
        }

        public ICommand DeleteEnvironmentOverrideCommand { get; set; }
        public ICommand DeleteCombinedOverrideCommand { get; set; }
        public ICommand EditEnvironmentsCommand { get; set; }
        public ICommand SelectEnvironmentCommand { get; set; }
        public ICommand PropertyEditedCommand { get; }
        #endregion

        #region Properties
          
        /// <summary>
        /// Exposes the constant so bindings and the tab list use the same text as tab 0.
        /// </summary>
        public string AllPropertiesText => ALL_PROPERTIES;

        /// <summary>
        /// The setter also raises AllPropertiesTabSelected, because that value is derived from the
        /// index. RefreshViews then refilters the visible view and may move the selection between
        /// the flat and combined lists.
        /// </summary>
        public int SelectedTabIndex
        {
            get => mSelectedTabIndex;
            set
            {
                mSelectedTabIndex = value;
                RaisePropertyChanged(nameof(SelectedTabIndex));
                RaisePropertyChanged(nameof(AllPropertiesTabSelected));
                RefreshViews();
            }
        }

        /// <summary>
        /// Each set refilters through RefreshViews, so filtering runs on every change of the text
        /// with no delay.
        /// </summary>
        public string SearchText
        {
            get => mSearchText;
            set
            {
                mSearchText = value;
                RaisePropertyChanged(nameof(SearchText));
                RefreshViews();
            }
        }

        /// <summary>
        /// These views are null until a view source exists. With no view source, bindings receive
        /// null rather than an empty view.
        /// </summary>
        public ICollectionView EnvironmentTabs => mEnvironmentTabs?.View;

        public ICollectionView EnvironmentOverrides => mEnvironmentOverrides?.View;

        public ICollectionView CombinedOverrides => mCombinedOverrides?.View;

        /// <summary>
        /// Holds the serialized override model. Data returns it, and MarkDesignerAsDirty and the
        /// EnvironmentsSaved handler keep it in step with the service model.
        /// </summary>
        protected internal string EnvironmentOverridesData
        {
            get => mEnvironmentOverridesData;
            set
            {
                mEnvironmentOverridesData = value;
                RaisePropertyChanged(nameof(EnvironmentOverridesData));
            }
        }

        public bool AllPropertiesTabSelected => SelectedTabIndex == 0;

        public string ActiveEnvironmentName
        {
            get => mActiveEnvironmentName;
            set
            {
                mActiveEnvironmentName = value;
                RaisePropertyChanged(nameof(ActiveEnvironmentName));
            }
        }

        /// <summary>
        /// Holds the property-grid object with one parameter per environment for the selected
        /// override. ReloadEnvironmentObject rebuilds it, and PropertyEditedExecute reads it back.
        /// </summary>
        public DynamicItemObject EnvironmentObject
        {
            get => mEnvironmentObject;
            set
            {
                mEnvironmentObject = value;
                RaisePropertyChanged(nameof(EnvironmentObject));
            }
        }

        /// <summary>
        /// Setting this rebuilds EnvironmentObject, and setting null clears it. RefreshViews and
        /// EnvironmentEdited assign it, so they also trigger that rebuild.
        /// </summary>
        public EnvironmentOverrideItemModel SelectedOverride
        {
            get => mSelectedOverride;
            set
            {
                mSelectedOverride = value;
                RaisePropertyChanged(nameof(SelectedOverride));
                ReloadEnvironmentObject();
            }
        }

        public override object Data => EnvironmentOverridesData;

        #endregion

        /// <summary>
        /// Throws unless data is a FileInformation. The filter is attached before the models are
        /// filled, so the first population already goes through the search and tab filter.
        /// </summary>
        protected override void InitializeData(object data)
        {
            if (data is not FileInformation file)
                throw new ApplicationException($"{data} must be of {typeof(FileInformation)} type");

            mId = file.Id;
            // These replace any view sources from the parameterless constructor. Both list views
            // share one filter handler, while the tab view is left unfiltered.
            mEnvironmentTabs = new CollectionViewSource {Source = EnvironmentTabModels};
            mEnvironmentOverrides = new CollectionViewSource {Source = EnvironmentOverridesModels};
            mCombinedOverrides = new CollectionViewSource { Source = CombinedOverridesModels };
            mEnvironmentOverrides.Filter += OnEnvironmentOverridesFilter;
            mCombinedOverrides.Filter += OnEnvironmentOverridesFilter;

            // ReloadEnvironmentsAndOverrides reads Model.Environments directly, so the model is
            // reloaded before the collections are built from it.
            mEnvironmentOverrideService.ReloadModel();
            ReloadEnvironmentsAndOverrides();

            // Needed for Save As and editing sync between open instances
            EnvironmentOverridesData = mEnvironmentOverrideService.Model == null ? string.Empty : mSerializerService.Serialize(mEnvironmentOverrideService.Model);
            // Reads the starting value here; later changes arrive through
            // OnActiveEnvironmentSelectionChanged.
            ActiveEnvironmentName = mEnvironmentSelectionService.GetActiveEnvironmentName();
        }

        #region Methods

        /// <summary>
        /// Each block unsubscribes and then nulls its service, and the null checks make a second
        /// Dispose skip the blocks already handled. The readonly services are left as they are.
        /// </summary>
        public override void Dispose()
        {
            if (mEnvironmentOverrideService != null)
            {
                mEnvironmentOverrideService.EnvironmentsSaved -= EnvironmentOverrideServiceOnEnvironmentsSaved;
                mEnvironmentOverrideService.EnvironmentEdited -= EnvironmentEditOverrideServiceOnEnvironmentEdited;
                mEnvironmentOverrideService = null;
            }
            if (mGlobalComponentChangeService != null)
            {
                mGlobalComponentChangeService.ComponentRename -= GlobalComponentChangeServiceOnComponentRename; 
                mGlobalComponentChangeService.ComponentChanged -= GlobalComponentChangeServiceOnComponentChanged; 
                mGlobalComponentChangeService = null;
            }
            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.FileRenamed -= WorkspaceIndexServiceOnFileRenamed;
                mWorkspaceIndexService = null;
            }
            if (mDesignerIndexService != null)
            {
                mDesignerIndexService.DesignerSaved -= DesignerIndexServiceOnDesignerSaved;
                mDesignerIndexService = null;
            }
            if (mEnvironmentSelectionService != null)
            {
                mEnvironmentSelectionService.ActiveEnvironmentChanged -= OnActiveEnvironmentSelectionChanged;
                mEnvironmentSelectionService = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Rebuilds all rows and refreshes the serialized data when the service saves. Unlike
        /// MarkDesignerAsDirty, it does not call NotifyDesignerChanged, so a save pushes the data
        /// without marking the designer changed. The workspace update is skipped while Id is null.
        /// </summary>
        protected internal void EnvironmentOverrideServiceOnEnvironmentsSaved(object sender, EventArgs e)
        {
            ReloadEnvironmentsAndOverrides();

            EnvironmentOverridesData = mEnvironmentOverrideService.Model == null ? string.Empty : mSerializerService.Serialize(mEnvironmentOverrideService.Model);
            if (Id != null)
            {
                mWorkspaceIndexService.UpdateDataById(Id, EnvironmentOverridesData);
            }
        }

        /// <summary>
        /// Shared by the flat and combined views, so combined rows must also be
        /// EnvironmentOverrideItemModel instances. Any other item type throws.
        /// </summary>
        protected internal void OnEnvironmentOverridesFilter(object sender, FilterEventArgs e)
        {
            if (SelectedTabIndex < 0)
                return;

            var item = e.Item as EnvironmentOverrideItemModel;
            if (item == null) throw new ArgumentException($"{nameof(e.Item)} must be of {typeof(EnvironmentOverrideItemModel)} type.");

            e.Accepted = FilterItems(item);
        }

        /// <summary>
        /// Tab 0 filters on the search text alone. Other tabs also require the environment name to
        /// equal the tab text, ignoring case. For example, with tabs ["All Properties",
        /// "Development", "Production"] and index 2, a row whose EnvironmentName is "production"
        /// passes if it also matches the search.
        /// </summary>
        protected internal bool FilterItems(EnvironmentOverrideItemModel item)
        {
            if (SelectedTabIndex == 0) // show all properties
                return IsSearchResult(item);
            return item.EnvironmentName.Equals(EnvironmentTabModels[SelectedTabIndex], StringComparison.OrdinalIgnoreCase) && IsSearchResult(item);
        }

        /// <summary>
        /// Empty or whitespace search text matches everything. Otherwise a match is a
        /// case-insensitive substring in the display name, the value (which may be null), the
        /// parent design component name or the environment name. For example, "dev" matches any row
        /// in "Development".
        /// </summary>
        protected internal bool IsSearchResult(EnvironmentOverrideItemModel item)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
                return true;

            return item != null && (
                       item.DisplayName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                       item.Value?.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                       item.ParentDesignComponentName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                       item.EnvironmentName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Deletes one environment's override in the service, in the flat list and in the combined
        /// row. The combined row is removed once it holds no environments, so a property overridden
        /// only in this environment leaves the All Properties tab too.
        /// </summary>
        protected internal void DeleteEnvironmentOverrideExecute(object parameters)
        {
            // parameters should be of type EnvironmentOverrideItemModel
            EnvironmentOverrideItemModel item = parameters as EnvironmentOverrideItemModel;
            if (item == null) throw new ArgumentException($"{nameof(parameters)} must be of {typeof(EnvironmentOverrideItemModel)} type.");

            // The service identifies an override by environment id, component id and property
            // name.
            mEnvironmentOverrideService.RemoveOverride(item.EnvironmentId, item.EnvironmentOverride.ComponentId, item.EnvironmentOverride.PropertyName);

            EnvironmentOverridesModels.Remove(item);

            // Remove environment from combined overrides model
            CombinedEnvironmentOverrideItemModel combined = FindCombinedModel(item);
            combined?.RemoveEnvironment(item.EnvironmentId);

            // If combined model is empty remove it
            if (combined?.Environments.Count == 0)
            {
                CombinedOverridesModels.Remove(combined);
            }

            // Raising change notifications for both views makes bindings re-read them after the
            // lists changed.
            RaisePropertyChanged(nameof(EnvironmentOverrides));
            RaisePropertyChanged(nameof(CombinedOverrides));

            // Reserializes the model and notifies both indexes, so the delete is reflected in the
            // saved data.
            MarkDesignerAsDirty();
        }

        /// <summary>
        /// Deletes the property's override in every environment of the combined row. Each
        /// Environments entry's Key is an environment id. It then removes every flat row with the
        /// same component, property and parent identity.
        /// </summary>
        protected internal void DeleteCombinedOverrideExecute(object parameters)
        {
            if (parameters is not CombinedEnvironmentOverrideItemModel item)
                throw new ArgumentException($"{nameof(parameters)} must be of {typeof(CombinedEnvironmentOverrideItemModel)} type.");

            item.Environments.ForEach(i => mEnvironmentOverrideService.RemoveOverride(i.Key, item.EnvironmentOverride.ComponentId, item.EnvironmentOverride.PropertyName));
            CombinedOverridesModels.Remove(item);

            // The matches are copied to a list before removal, so the collection is not changed
            // while the query is still enumerating it.
            List<EnvironmentOverrideItemModel> matches = EnvironmentOverridesModels.Where(model => item.EnvironmentOverride.ComponentId == model.EnvironmentOverride.ComponentId &&
                                                                                                   item.EnvironmentOverride.PropertyName == model.EnvironmentOverride.PropertyName &&
                                                                                                   item.ParentDesignComponentIdentity == model.ParentDesignComponentIdentity).ToList();

            matches.ForEach(match => { EnvironmentOverridesModels.Remove(match); });

            RaisePropertyChanged(nameof(EnvironmentOverrides));
            RaisePropertyChanged(nameof(CombinedOverrides));

            MarkDesignerAsDirty();
        }

        /// <summary>
        /// Matches on the same three-part key that ReloadEnvironmentsAndOverrides groups by. It
        /// returns the first match, or null when the flat row has no combined row.
        /// </summary>
        protected internal CombinedEnvironmentOverrideItemModel FindCombinedModel(EnvironmentOverrideItemModel item)
        {
            return CombinedOverridesModels.FirstOrDefault(m => m.EnvironmentOverride.ComponentId == item.EnvironmentOverride.ComponentId &&
                                                               m.EnvironmentOverride.PropertyName == item.EnvironmentOverride.PropertyName &&
                                                               m.ParentDesignComponentIdentity == item.ParentDesignComponentIdentity);
        }

        /// <summary>
        /// Does nothing unless the dialog returns true. The tab index is reset to 0 before the
        /// reload, so FilterItems does not index a tab position that the reload may have removed.
        /// </summary>
        protected internal void EditEnvironmentsExecute(object parameters)
        {
            if (!mDialogService.ShowDialog<EditEnvironmentsWindow, bool>(null))
                return;

            SelectedTabIndex = 0;
            ReloadEnvironmentsAndOverrides();

            // Refresh override edit control, in case the edited property is currently selected
            ReloadEnvironmentObject();
            MarkDesignerAsDirty();
        }

        /// <summary>
        /// Builds the tab, flat and combined lists entirely from the service model before touching
        /// the bound collections, then hands each over with a single AddRange call. Overrides whose
        /// lookup throws are removed from the model, and the model is saved if any were removed.
        /// </summary>
        protected internal void ReloadEnvironmentsAndOverrides()
        {
            var environmentTabs = new List<string> { AllPropertiesText };
            var overrideItemModels = new List<EnvironmentOverrideItemModel>();
            var combinedItemModels = new List<CombinedEnvironmentOverrideItemModel>();

            bool invalidOverridesFound = false;
            // For each environment, its name becomes a tab. Each of its overrides becomes a flat
            // row and is merged into the combined row for its key.
            mEnvironmentOverrideService.Model.Environments.ForEach(e =>
            {
                var invalidOverrides = new List<EnvironmentOverride>();
                environmentTabs.Add(e.Name);
                e.Overrides.ForEach(o =>
                {
                    // Overrides whose component is missing from the dictionary are skipped but
                    // kept in the model. Only an exception during the lookups below marks an
                    // override for removal.
                    try
                    {
                        // if component is no longer found in workspace assume it is deleted
                        if (!mComponentDictionaryService.TryGet(o.ComponentId, out IComponent component))
                            return;

                        string componentName = mComponentInfoService.GetName(o.ComponentId);
                        string parentDesignComponentName = mComponentInfoService.GetName(o.ComponentId.ParentId);
                        IDesignComponent parentDesignComponent = mComponentInfoService.GetDesignComponent(o.ComponentId.ParentId);
                        var fileType = mStudioFileSupportService.GetFileType(parentDesignComponent);

                        var itemModel = new EnvironmentOverrideItemModel
                        {
                            ComponentName = componentName,
                            ParentDesignComponentName = parentDesignComponentName,
                            EnvironmentName = e.Name,
                            EnvironmentId = e.Id,
                            EnvironmentOverride = o,
                            ParentDesignComponentFileType = fileType,
                            ParentDesignComponentIdentity = o.ComponentId.ParentId,
                            IsSensitive = mSensitiveDataVerifier.IsSensitive(component)
                        };

                        overrideItemModels.Add(itemModel);

                        // Create combined model for combined overrides view
                        CombinedEnvironmentOverrideItemModel combinedModel = combinedItemModels.FirstOrDefault(c => c.EnvironmentOverride.ComponentId == itemModel.EnvironmentOverride.ComponentId &&
                                                                                                                   c.EnvironmentOverride.PropertyName == itemModel.EnvironmentOverride.PropertyName &&
                                                                                                                   c.ParentDesignComponentIdentity == itemModel.ParentDesignComponentIdentity);
                        if (combinedModel == null)
                        {
                            combinedItemModels.Add(new CombinedEnvironmentOverrideItemModel(componentName, o, e.Id, e.Name,
                                parentDesignComponentName, fileType));
                        }
                        else
                        {
                            combinedModel.AddEnvironment(e);
                        }
                    }
                    catch // Most likely component no longer exists
                    {
                        // Failed overrides are only collected here. They are removed after this
                        // environment's loop, so e.Overrides is not changed while ForEach walks
                        // it.
                        mLogger.LogError<EnvironmentOverridesViewModel>(StudioLoggerConsts.ENVIRONMENT,
                                   $"Removed override from Environment: {e.Name}, Component: {o.ComponentId}, Reason: Component not found.");
                        invalidOverrides.Add(o);
                        invalidOverridesFound = true;
                    }
                });

                // Removes the failed overrides from the service once the iteration over this
                // environment is finished.
                invalidOverrides.ForEach(o =>
                {
                    mEnvironmentOverrideService.RemoveOverride(e.Id, o.ComponentId, o.PropertyName);
                });
            });

            // Saves the model only when at least one invalid override was removed.
            if (invalidOverridesFound)
            {
                mEnvironmentOverrideService.SaveEnvironments();
            }

            EnvironmentTabModels.AddRange(environmentTabs, true);
            EnvironmentOverridesModels.AddRange(overrideItemModels, true);
            CombinedOverridesModels.AddRange(combinedItemModels, true);
        }

        /// <summary>
        /// A null selection clears EnvironmentObject. A missing component or property returns early
        /// and keeps the previous EnvironmentObject. Otherwise the property is found on the
        /// component type's descriptors, and the provider builds the grid object.
        /// </summary>
        protected internal void ReloadEnvironmentObject()
        {
            if (mSelectedOverride == null)
            {
                EnvironmentObject = null;
                return;
            }
            
            // Use the Dict Service to avoid issues when the desigher has those components open for editing, which won't be persisted to disk yet
            if (!mComponentDictionaryService.TryGet(mSelectedOverride.EnvironmentOverride.ComponentId, out IComponent component))
                return;

            Type componentType = mComponentInfoService.GetComponentType(component);
            
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(componentType);

            // Passing false makes the property name match case-sensitive.
            PropertyDescriptor propDescriptor = props.Find(mSelectedOverride.EnvironmentOverride.PropertyName, false);

            if (propDescriptor == null)
                return;

            EnvironmentObject = mEnvironmentObjectProviderService.GetOverrideItem(component, propDescriptor);
        }

        /// <summary>
        /// The parameter is a function, so the click bounds are read only when the command runs.
        /// The dialog opens at the rectangle's bottom-right corner with coordinates truncated to
        /// int; for example, Right 120.7 becomes 120. The returned name becomes
        /// ActiveEnvironmentName.
        /// </summary>
        protected internal void SelectEnvironmentExecute(object parameters)
        {
            if (!(parameters is Func<Rect>))
                throw new ArgumentException("parameter is not a Func<Rect>", nameof(parameters));

            Func<Rect> getClickLocation = parameters as Func<Rect>;
            Rect location = getClickLocation();
            ActiveEnvironmentName = mEnvironmentSelectionService.ShowEnvironmentSelectionDialog((int)location.Right, (int)location.Bottom);
        }

        /// <summary>
        /// Each parameter's Name is read as an environment id. An existing override that was reset
        /// to default is removed, and an existing one with another value is updated. A missing
        /// override with a non-default value is added, and a missing default one is left alone.
        /// </summary>
        protected internal void SaveOverrideToService(ComponentIdentity componentIdentity, string propertyName, DynamicItemObject dynamicItem)
        {
            // the default value parameter is a special record containing the current default value. It appears with the environment name Default.
            foreach (DynamicItemParameter param in dynamicItem.Parameters)
            {
                ComponentIdentity envId = new ComponentIdentity(param.Name);

                if (mEnvironmentOverrideService.HasOverride(envId, componentIdentity, propertyName))
                {
                    if (param.IsDefault)
                    {
                        mEnvironmentOverrideService.RemoveOverride(envId, componentIdentity, propertyName);
                    }
                    else
                    {
                        mEnvironmentOverrideService.SetOverrideValue(envId, componentIdentity, propertyName, param.Value);
                    }
                }
                else
                {
                    // Initial value can be the same as default, so we can't rely on the PGE's IsDefault flag alone
                    if (!param.IsDefault)
                    {
                        mEnvironmentOverrideService.AddOverride(envId, componentIdentity, propertyName, param.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when there is no grid object or when any non-default parameter value fails
        /// ConvertFromString. Parameters left at their default are not checked.
        /// </summary>
        protected internal bool Validate()
        {
            if (EnvironmentObject == null)
            {
                return false;
            }

            foreach (var parameter in EnvironmentObject.Parameters)
            {
                if (!parameter.IsDefault)
                {
                    try
                    {
                        parameter.ConvertFromString(parameter.Value);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        
        // Need to separate tracking of edit changes from handling saving of the EnvOverride Service changes. 
        // For example, after an environment is deleted we can't compute the envId to configuration param key for that deleted env.
        protected internal void PropertyEditedExecute(object parameter)
        {
            // Ignores any argument that is not a PropertyGridEditedEventArgs. After saving to the
            // service, it finds the edited parameter by Description, which holds the environment's
            // display name, and updates the flat and combined rows. The finally block refreshes
            // and marks the designer dirty after every path inside the try, including its early
            // returns.
            if (parameter is not PropertyGridEditedEventArgs eventArgs)
                return;

            // if we're not selecting an override or validation fails then stop processing
            if (mSelectedOverride == null || !Validate())
                return;

            SaveOverrideToService(mSelectedOverride.EnvironmentOverride.ComponentId, 
                mSelectedOverride.EnvironmentOverride.PropertyName, EnvironmentObject);
            

            // The edited grid property name is compared with each parameter's Description, so a
            // parameter with no matching description leaves the rows as they are.
            DynamicItemParameter param = EnvironmentObject.Parameters.FirstOrDefault(p => p.Description == eventArgs.PropertyName);
            if (param == null) 
                return;

            try
            {
                // Matches the environment through EnvironmentId.ToString() against param.Name,
                // which is the form SaveOverrideToService used for the environment id.
                EnvironmentOverrideItemModel existingOverrideItemModel = EnvironmentOverridesModels.Where(o => o.EnvironmentId.ToString() == param.Name).
                                                                                                    FirstOrDefault(o => mSelectedOverride.EnvironmentOverride.ComponentId == o.EnvironmentOverride.ComponentId &&
                                                                                                                        mSelectedOverride.EnvironmentOverride.PropertyName == o.EnvironmentOverride.PropertyName);
                // A parameter reset to default removes that environment from the combined row,
                // removes the combined row when it is empty, and removes the flat row.
                if (param.IsDefault && existingOverrideItemModel != null)
                {
                    CombinedEnvironmentOverrideItemModel existingCombined = FindCombinedModel(mSelectedOverride);
                    existingCombined?.RemoveEnvironment(existingOverrideItemModel.EnvironmentId);
                    if (existingCombined?.Environments.Count == 0)
                        CombinedOverridesModels.Remove(existingCombined);
                    EnvironmentOverridesModels.Remove(existingOverrideItemModel);
                    return;
                }

                // look for existing override and return
                if (existingOverrideItemModel != null || param.IsDefault)
                    return;
                
                // verify environment for value still exist
                EnvironmentInformation environment = mEnvironmentOverrideService.Model.Environments.Find(e => e.Id.ToString() == param.Name);
                // The override must now exist in the service model after SaveOverrideToService. If
                // it is absent, no row is added.
                EnvironmentOverride environmentOverride = environment?.Overrides.Find(o => o.ComponentId == mSelectedOverride.EnvironmentOverride.ComponentId && 
                    o.PropertyName == mSelectedOverride.EnvironmentOverride.PropertyName);
                if (environmentOverride == null)
                    return;

                // verify component still exists
                if (!mComponentDictionaryService.TryGet(mSelectedOverride.EnvironmentOverride.ComponentId, out IComponent component))
                    return;

                // At this point we know that we need to add a new override that the grid just produced.
                EnvironmentOverridesModels.Add(new EnvironmentOverrideItemModel
                {
                    ComponentName = mSelectedOverride.ComponentName,
                    ParentDesignComponentName = mSelectedOverride.ParentDesignComponentName,
                    EnvironmentName = param.Description,
                    EnvironmentId = environment.Id,
                    EnvironmentOverride = environmentOverride,
                    ParentDesignComponentFileType = mSelectedOverride.ParentDesignComponentFileType,
                    ParentDesignComponentIdentity = mSelectedOverride.EnvironmentOverride.ComponentId.ParentId,
                    IsSensitive = mSensitiveDataVerifier.IsSensitive(component)
                });

                // When no combined row exists yet, only the flat row is added. The combined row is
                // created on the next ReloadEnvironmentsAndOverrides.
                CombinedEnvironmentOverrideItemModel combined = FindCombinedModel(mSelectedOverride);
                if (combined == null) 
                    return;

                combined.AddEnvironment(environment);
            }
            finally
            {
                RaisePropertyChanged(nameof(EnvironmentOverrides));
                RaisePropertyChanged(nameof(CombinedOverrides));
                MarkDesignerAsDirty();
            }
        }

        /// <summary>
        /// Re-reads the name from the service, so the displayed name follows selections made
        /// anywhere.
        /// </summary>
        private void OnActiveEnvironmentSelectionChanged(object sender, EventArgs args)
        {
            ActiveEnvironmentName = mEnvironmentSelectionService.GetActiveEnvironmentName();
        }

        /// <summary>
        /// Called after each local change. It serializes the current model into
        /// EnvironmentOverridesData, reports this designer as changed and pushes the same data to
        /// the workspace index by Id.
        /// </summary>
        private void MarkDesignerAsDirty()
        {
            EnvironmentOverridesData = mEnvironmentOverrideService.Model == null ? string.Empty : mSerializerService.Serialize(mEnvironmentOverrideService.Model);
            mDesignerIndexService.NotifyDesignerChanged(Id);
            mWorkspaceIndexService.UpdateDataById(Id, EnvironmentOverridesData);
        }

        /// <summary>
        /// Applies an edit made in the separate override editor, rebuilds every row and marks the
        /// designer dirty. It then reselects the first flat row with the same component and
        /// property, which can be another environment's row. When no row matches, the selection
        /// becomes null and EnvironmentObject is cleared.
        /// </summary>
        private void EnvironmentEditOverrideServiceOnEnvironmentEdited(object sender, EditOverrideResultReceivedEventArgs e)
        {
            EditEnvironmentOverrideResult editorResult = e.EditOverrideResult;

            SaveOverrideToService(editorResult.ComponentIdentity, editorResult.PropertyDescriptor.Name, editorResult.DynamicItem);

            ReloadEnvironmentsAndOverrides();
            MarkDesignerAsDirty();

            // Try to find same selection to handle cases where the user edited the selected configurations
            SelectedOverride = EnvironmentOverridesModels.FirstOrDefault(m => m.EnvironmentOverride.ComponentId == editorResult.ComponentIdentity &&
                                                                              m.EnvironmentOverride.PropertyName == editorResult.PropertyDescriptor.Name);
        }

        /// <summary>
        /// Renames only components that resolve to a unique identity. Any other component is
        /// ignored.
        /// </summary>
        private void GlobalComponentChangeServiceOnComponentRename(object sender, ComponentRenameEventArgs e)
        {
            IComponent comp = e.Component as IComponent;

            if (!mComponentInfoService.TryGetUniqueId(comp, out _, out ComponentIdentity uniqueId))
                return;

            UpdateComponentName(uniqueId, e.NewName);
        }

        /// <summary>
        /// Reacts only to changes of sensitive members. It recomputes IsSensitive for every flat
        /// row whose component is still in the dictionary; combined rows are not updated here.
        /// </summary>
        private void GlobalComponentChangeServiceOnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            if (e.Member == null)
                return;

            // We don't want to force dirty on designer just because there was a change to a component somewhere in the workspace.
            if (!mSensitiveDataVerifier.IsSensitive(e.Member))
                return;

            // We can have ANY overrideModel which had this component's sensitive property overridden
            EnvironmentOverridesModels.ForEach(m =>
            {
                if (mComponentDictionaryService.TryGet(m.EnvironmentOverride.ComponentId, out IComponent component))
                {
                    m.IsSensitive = mSensitiveDataVerifier.IsSensitive(component); // => can now turn back to non-sensitive 
                }
            });
        }

        /// <summary>
        /// Handles only component designer files, using the file id as the component identity and
        /// taking the new name from the dictionary entry.
        /// </summary>
        private void WorkspaceIndexServiceOnFileRenamed(object sender, FileRenamedEventArgs e)
        {
            if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Component)
                return;

            var compId = new ComponentIdentity(e.FileInfo.Id);

            if (!mComponentDictionaryService.TryGet(compId, out IDesignComponent component))
                return;

            UpdateComponentName(compId, component.Name);
        }

        /// <summary>
        /// Renames rows that point to the component itself and rows whose parent design component
        /// is that component, in both the flat and the combined lists.
        /// </summary>
        private void UpdateComponentName(ComponentIdentity compId, string newName)
        {
            // update any models for this selection
            EnvironmentOverridesModels.Where(o => o.EnvironmentOverride.ComponentId == compId)
                .ForEach(o => { o.ComponentName = newName; });

            // update any potential models who's parent is this selection
            EnvironmentOverridesModels.Where(o => o.ParentDesignComponentIdentity == compId)
                .ForEach(o => { o.ParentDesignComponentName = newName; });

            CombinedOverridesModels.Where(o => o.EnvironmentOverride.ComponentId == compId)
                .ForEach(o => { o.ComponentName = newName; });

            CombinedOverridesModels.Where(o => o.ParentDesignComponentIdentity == compId)
                .ForEach(o => { o.ParentDesignComponentName = newName; });
        }

        /// <summary>
        /// Reloads only when the saved designer is this one, matched by Id.
        /// </summary>
        private void DesignerIndexServiceOnDesignerSaved(object sender, FileInformationEventArgs e)
        {
            if (e.FileInfo.Id != Id)
                return;

            ReloadEnvironmentsAndOverrides();
        }

        /// <summary>
        /// Refreshes only the view that the current tab shows. If the selection is of the other
        /// kind, it reselects from the other list after filtering: the equal item if present,
        /// otherwise the first item, otherwise null. For example, moving from a flat row on
        /// Development to tab 0 selects the equal combined row, or else the first combined row.
        /// </summary>
        private void RefreshViews()
        {
            // We need to avoid a reentrancy issue... the designer refresh request may cause the EditEnvIWindow to select an Ant that no longer
            // exists on the sheet and it picks a new one
            IEnumerable<EnvironmentOverrideItemModel> newOverrideList = null;
            var lastSelection = mSelectedOverride;
            if (SelectedTabIndex == 0) // all properties tab selected
            {
                // The view source is null before InitializeData, and in that case the selection is
                // left unchanged.
                if (mCombinedOverrides == null)
                    return;

                mCombinedOverrides.View.Refresh();

                if (lastSelection is not CombinedEnvironmentOverrideItemModel && lastSelection != null)
                    newOverrideList = CombinedOverridesModels;
            }
            else
            {
                if (mEnvironmentOverrides == null)
                    return;

                mEnvironmentOverrides.View.Refresh();

                if (lastSelection is CombinedEnvironmentOverrideItemModel && SelectedTabIndex > 0)
                    newOverrideList = EnvironmentOverridesModels;
            }

            if (newOverrideList != null)
            {
                // The filtered sequence is lazy, so FilterItems runs again for each FirstOrDefault
                // below.
                newOverrideList = newOverrideList.Where(FilterItems);
                SelectedOverride = newOverrideList.FirstOrDefault(e => lastSelection.Equals(e)) ?? // Try to find same selection again
                    newOverrideList.FirstOrDefault(); // default to first selection if can't find it
            }
        }

        #endregion
    }
}
