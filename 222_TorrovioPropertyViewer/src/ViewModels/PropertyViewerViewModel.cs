/*
 * View-model for a designer properties panel: it tracks which component is selected and decides
 * which of its properties the grid shows. On Initialize it loads the component list from the
 * property viewer service and hooks the site's selection, verb and rename services. It also
 * applies saved view settings and registers itself as IPropertyViewerUIService. After that,
 * designer selection events, ShowComponent/ShowDesignComponent calls and the commands keep
 * SelectedComponent, HiddenProperties and Verbs current. HiddenProperties is rebuilt from the
 * standard-members list whenever the view, sort or selection changes. Dispose undoes every
 * subscription made in the constructor and in Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Services;
using Torrovio.PropertyViewer.Models;
using Torrovio.PropertyViewer.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.UI.Controls;
using Telerik.Windows.Controls.Data.PropertyGrid;
using RaltaRix.Design;

namespace Torrovio.PropertyViewer.ViewModels
{
  [Service(typeof(PropertyViewerViewModel), ServiceType.Singleton, SupportedContainers.All)]
  public partial class PropertyViewerViewModel : DesignerChildViewModel, IPropertyViewerUIService, IWorkspaceSettingsProvider
  {
    #region Instance Fields

    /// <summary>
    /// Not readonly because Dispose sets it to null after unsubscribing and disposing it.
    /// </summary>
    private IPropertyViewerService mPropertyViewerService;
    private readonly IStandardMembersService mStandardMembersService;
    private IStateChangeService mStateChangeService;
    private readonly IWorkspaceSettingsManager mWorkspaceSettingsManager;
    private readonly IEnvironmentOverrideEditorUIService mEnvironmentOverrideEditorUIService;
    private readonly IObjectExplorerCapabilitiesService mObjectExplorerCapabilitiesService;
    private readonly IUIThreadInvoker mUiThreadInvoker;
    private readonly IComponentInfoService mComponentInfoService;
    /// <summary>
    /// Starts true so the panel is enabled until SetState or a shell state change says otherwise.
    /// </summary>
    private bool mIsEnabled = true;
    private IComponent mSelectedComponent;
    private PropertyViewerItemModel mSelectedComponentModel;
    /// <summary>
    /// Wraps the service's model components once Initialize runs; the view binds to it through
    /// Components.
    /// </summary>
    private DisposableCollectionView mComponents;
    private bool mEnableGrouping;
    private Visibility mDescriptionPanelVisibility;
    private bool mIsStandardView;
    private PropertyGridViewType mViewSelectorContent;
    private PropertyGridMode mMode;
    private string mComponentLabel;
    /// <summary>
    /// Nesting counter for SuspendSelectionChanges; the SelectedComponent setter ignores
    /// assignments while it is above zero.
    /// </summary>
    private int mSuspendCount;
    private bool mExpandFirstLevelFields;
    private CustomPropertyDefinition mSelectedProperty;
    private Visibility mPropertyGridVisibility;
    /// <summary>
    /// These two names are the keys written by GetSettings and read back by UpdateSettings, so they
    /// must stay in step with those literals.
    /// </summary>
    protected internal const string PROP_STANDARD_VIEW = "StandardView";
    protected internal const string PROP_ENABLE_GROUPING = "EnableGrouping";

    #endregion Instance Fields

    /// <summary>
    /// Builds only a component view holding one new Component; no services are assigned, so any
    /// member that calls a service fails on an instance made this way.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public PropertyViewerViewModel(IObjectExplorerCapabilitiesService objectExplorerCapabilitiesService)
    {
      this.mComponents = new DisposableCollectionView(new ObservableCollection<IComponent>()
      {
        new System.ComponentModel.Component()
      });
    }

    public PropertyViewerViewModel(IEventAggregator eventAggregator, IPropertyViewerService propertyViewerService, IStandardMembersService standardMembersService, ICommandFactory commandFactory, IWorkspaceSettingsManager workspaceSettingsManager, IStateChangeService stateChangeService, IEnvironmentOverrideEditorUIService environmentOverrideEditorUIService, IComponentInfoService componentInfoService, IObjectExplorerCapabilitiesService objectExplorerCapabilitiesService, IUIThreadInvoker uiThreadInvoker)
      : base(eventAggregator)
    {
      this.mPropertyViewerService = propertyViewerService;
      this.mStandardMembersService = standardMembersService;
      this.mStateChangeService = stateChangeService;
      this.mWorkspaceSettingsManager = workspaceSettingsManager;
      this.mEnvironmentOverrideEditorUIService = environmentOverrideEditorUIService;
      this.mComponentInfoService = componentInfoService;
      this.mObjectExplorerCapabilitiesService = objectExplorerCapabilitiesService;
      this.mUiThreadInvoker = uiThreadInvoker;
      // Each command delegates to a handler below; only EnvironmentOverrideCommand has a
      // can-execute check.
      this.ViewCommand = commandFactory.CreateCommand(new Action<object>(this.ViewExecute));
      this.SortCommand = commandFactory.CreateCommand(new Action<object>(this.SortExecute));
      this.EnvironmentOverrideCommand = commandFactory.CreateCommand(new Action<object>(this.EnvironmentOverrideExecute), new Func<object, bool>(this.EnvironmentOverrideCanExecute));
      this.AddToStandardCommand = commandFactory.CreateCommand(new Action<object>(this.AddToStandardExecute));
      this.RemoveFromStandardCommand = commandFactory.CreateCommand(new Action<object>(this.RemoveFromStandardExecute));
      this.UpdateContextMenuCommand = commandFactory.CreateCommand(new Action<object>(this.UpdateContextMenuExecute));
      this.InvokeVerbCommand = commandFactory.CreateCommand(new Action<object>(this.InvokeVerbExecute));
      this.UpdatePropertiesVisibilityCommand = commandFactory.CreateCommand(new Action<object>(this.UpdatePropertiesVisibilityExecute));
      // These subscriptions are made here and not in Initialize, so they exist even if Initialize
      // returns early; Dispose removes them.
      this.mPropertyViewerService.ComponentAdded += new ComponentEventHandler(this.PropertyViewerService_ComponentAdded);
      this.mPropertyViewerService.ComponentRemoved += new ComponentEventHandler(this.PropertyViewerService_ComponentRemoved);
    }

    public override void Dispose()
    {
      // Unregisters first so the settings manager no longer holds this instance while the rest is
      // torn down.
      this.mWorkspaceSettingsManager.UnregisterProvider(this);
      if (this.SelectionService != null)
      {
        this.SelectionService.SelectionChanged -= new EventHandler(this.OnSelectionChanged);
        this.SelectionService = null;
      }
      if (this.DesignerVerbService != null)
      {
        this.DesignerVerbService.Initialized -= new EventHandler(this.DesignerVerbService_Initialized);
        this.DesignerVerbService.Refreshed -= new EventHandler(this.DesignerVerbService_Refreshed);
        this.DesignerVerbService = null;
      }
      if (this.ComponentChangeService != null)
      {
        this.ComponentChangeService.ComponentRename -= new ComponentRenameEventHandler(this.ComponentChangeService_ComponentRename);
        this.ComponentChangeService = null;
      }
      if (this.mPropertyViewerService != null)
      {
        this.mPropertyViewerService.ComponentAdded -= new ComponentEventHandler(this.PropertyViewerService_ComponentAdded);
        this.mPropertyViewerService.ComponentRemoved -= new ComponentEventHandler(this.PropertyViewerService_ComponentRemoved);
        // The service is disposed only if it implements IDisposable; the reference is dropped
        // either way.
        if (this.mPropertyViewerService is IDisposable propertyViewerService)
          propertyViewerService.Dispose();
        this.mPropertyViewerService = null;
      }
      if (this.mStateChangeService != null)
      {
        this.mStateChangeService.StateChanged -= new Torrovio.Studio.Shared.StateChangeEventHandler(this.StateChangeService_StateChanged);
        this.mStateChangeService = null;
      }
      if (this.mComponents != null)
      {
        this.mComponents.Dispose();
        this.mComponents = null;
      }
      this.mSelectedComponent = null;
      this.mSelectedComponentModel = null;
      // Cleared after the services are released, so no handler can add names again during
      // teardown.
      this.HiddenProperties.Clear();
      base.Dispose();
    }

    #region Instance Properties

    /// <summary>
    /// Names of properties the grid should hide; UpdateVisibleProperties rebuilds it, and
    /// RemoveFromStandardExecute appends to it directly.
    /// </summary>
    public ObservableCollection<string> HiddenProperties { get; } = new ObservableCollection<string>();

    /// <summary>
    /// Only the verbs the verb service reports as visible, refilled by RefreshVerbs on the UI
    /// thread.
    /// </summary>
    public ObservableCollection<DesignerVerb> Verbs { get; } = new ObservableCollection<DesignerVerb>();

    #endregion Instance Properties

    public string Name { get; } = "Properties";

    public bool SaveDesignerState { get; } = true;

    /// <summary>
    /// The root component passed to Initialize; it is the fallback whenever the designer has no
    /// primary selection that is an IComponent.
    /// </summary>
    public IComponent Component { get; private set; }

    /// <summary>
    /// Set only at the end of a successful Initialize; the visibility getters and
    /// UpdateVisibleProperties return early until then.
    /// </summary>
    protected internal bool Initialized { get; set; }

    public PropertyGridMode Mode
    {
      get => this.mMode;
      set
      {
        this.mMode = value;
        this.RaisePropertyChanged("Mode");
      }
    }

    public bool ExpandFirstLevelFields
    {
      get => this.mExpandFirstLevelFields;
      set
      {
        this.mExpandFirstLevelFields = value;
        this.RaisePropertyChanged("ExpandFirstLevelFields");
      }
    }

    public string ComponentLabel
    {
      get => this.mComponentLabel;
      set
      {
        this.mComponentLabel = value;
        this.RaisePropertyChanged("ComponentLabel");
      }
    }

    protected internal ISelectionService SelectionService { get; set; }

    protected internal IComponentChangeService ComponentChangeService { get; set; }

    protected internal IDesignerVerbService DesignerVerbService { get; set; }

    public ICommand AddToStandardCommand { get; }

    public ICommand RemoveFromStandardCommand { get; }

    public ICommand ViewCommand { get; }

    public ICommand SortCommand { get; }

    public ICommand EnvironmentOverrideCommand { get; }

    public ICommand UpdateContextMenuCommand { get; }

    public ICommand InvokeVerbCommand { get; }

    public ICommand UpdatePropertiesVisibilityCommand { get; }

    public bool IsEnabled
    {
      get => this.mIsEnabled;
      set
      {
        this.mIsEnabled = value;
        this.RaisePropertyChanged("IsEnabled");
      }
    }

    public PropertyGridViewType ViewSelectorContent
    {
      get => this.mViewSelectorContent;
      set
      {
        this.mViewSelectorContent = value;
        this.RaisePropertyChanged("ViewSelectorContent");
      }
    }

    /// <summary>
    /// Assignments are dropped while selection changes are suspended. Otherwise the matching item
    /// model is looked up by reference, and it is null when the service holds no model for the
    /// value. Unlike SelectedComponentModel, this setter never pushes the selection to the
    /// designer.
    /// </summary>
    public IComponent SelectedComponent
    {
      get => this.mSelectedComponent;
      set
      {
        if (this.SelectionChangesSuspended())
          return;
        this.mSelectedComponent = value;
        this.mSelectedComponentModel = this.mPropertyViewerService.Model.Components.FirstOrDefault<PropertyViewerItemModel>(c => c.Component == value);
        this.RaisePropertyChanged("SelectedComponent");
        this.RaisePropertyChanged("SelectedComponentName");
        this.RaisePropertyChanged("SelectedComponentModel");
      }
    }

    public PropertyViewerItemModel SelectedComponentModel
    {
      get => this.mSelectedComponentModel;
      // Change detection compares the wrapped components, not the models, so setting a different
      // model for the same component does nothing. Assigning null clears the selection but does
      // not tell the selection service. This setter also ignores the suspend counter.
      set
      {
        IComponent newComponent = value == null ? null : value.Component;
        IComponent currentComponent = this.mSelectedComponentModel == null ? null : this.mSelectedComponentModel.Component;
        if (newComponent == currentComponent)
          return;
        this.mSelectedComponent = newComponent;
        this.mSelectedComponentModel = value;
        this.RaisePropertyChanged("SelectedComponent");
        this.RaisePropertyChanged("SelectedComponentName");
        this.RaisePropertyChanged("SelectedComponentModel");
        if (this.mSelectedComponent == null)
          return;
        // If the selection service then raises SelectionChanged, OnSelectionChanged reads the
        // primary selection back through SelectedComponent, which does not push again, so the
        // round trip ends there.
        this.SelectionService?.SetSelectedComponents(new IComponent[1]
        {
          this.mSelectedComponent
        });
      }
    }

    public ICollectionView Components => this.mComponents;

    public bool EnableGrouping
    {
      get => this.mEnableGrouping;
      set
      {
        this.mEnableGrouping = value;
        this.RaisePropertyChanged("EnableGrouping");
      }
    }

    /// <summary>
    /// The view and sort chosen by the user in design-component mode; ShowDesignComponent restores
    /// them after ShowComponent has overridden the live values.
    /// </summary>
    protected internal bool IsStandardViewSaved { get; set; }

    protected internal bool EnableGroupingSaved { get; set; }

    public Visibility DescriptionPanelVisibility
    {
      get => this.mDescriptionPanelVisibility;
      set
      {
        this.mDescriptionPanelVisibility = value;
        this.RaisePropertyChanged("DescriptionPanelVisibility");
      }
    }

    public CustomPropertyDefinition SelectedProperty
    {
      get => this.mSelectedProperty;
      set
      {
        this.mSelectedProperty = value;
        this.RaisePropertyChanged("SelectedProperty");
      }
    }

    /// <summary>
    /// Visible only in the advanced view, with a component and property selected, when that
    /// property's name is not already in the type's standard list. A null list from the service
    /// collapses the item.
    /// </summary>
    public Visibility AddToStandardVisibility
    {
      get
      {
        if (!this.Initialized)
          return Visibility.Collapsed;
        if (this.IsStandardView)
          return Visibility.Collapsed;
        Type type = this.SelectedComponent?.GetType();
        if (type == null)
          return Visibility.Collapsed;
        if (this.SelectedProperty == null)
          return Visibility.Collapsed;
        IEnumerable<StandardPropertyModel> properties = this.mStandardMembersService.GetProperties(type);
        return properties != null ? (properties.Any<StandardPropertyModel>(p => p.Name == this.SelectedProperty.PropertyDescriptor.Name) ? Visibility.Collapsed : Visibility.Visible) : Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Needs the owning instance to be an IComponent and the property to have a descriptor; the
    /// override service then decides per descriptor.
    /// </summary>
    public Visibility EnvironmentOverrideVisibility
    {
      get
      {
        if (!this.Initialized || !(this.SelectedPropertyInstance is IComponent) || this.SelectedProperty?.PropertyDescriptor == null)
          return Visibility.Collapsed;
        return this.mEnvironmentOverrideEditorUIService.CanOverride(this.SelectedProperty.PropertyDescriptor) ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Unlike Add, this is shown in both views. It is visible only when the property is in the
    /// standard list and that entry is user defined. Example: a built-in standard property gives
    /// Collapsed, and one added through AddToStandardExecute gives Visible if the service marks it
    /// user defined.
    /// </summary>
    public Visibility RemoveFromStandardVisibility
    {
      get
      {
        if (!this.Initialized)
          return Visibility.Collapsed;
        Type type = this.SelectedComponent?.GetType();
        if (type == null)
          return Visibility.Collapsed;
        if (this.SelectedProperty == null)
          return Visibility.Collapsed;
        IEnumerable<StandardPropertyModel> properties = this.mStandardMembersService.GetProperties(type);
        if (properties == null)
          return Visibility.Collapsed;
        StandardPropertyModel standardPropertyModel = properties.FirstOrDefault<StandardPropertyModel>(p => p.Name == this.SelectedProperty.PropertyDescriptor.Name);
        return standardPropertyModel == null || !standardPropertyModel.IsUserDefined ? Visibility.Collapsed : Visibility.Visible;
      }
    }

    /// <summary>
    /// A top-level property has no parent property, so its owner is the grid's item; a nested
    /// property reports its own Instance.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public virtual object SelectedPropertyInstance
    {
      get
      {
        return this.SelectedProperty.ParentProperty == null ? (object) this.SelectedProperty.ParentPropertyGrid?.Item : this.SelectedProperty?.Instance;
      }
    }

    [ExcludeFromCodeCoverage]
    public virtual ItemPropertyInfo SelectedSourceProperty => this.SelectedProperty?.SourceProperty;

    /// <summary>
    /// A component using an alias shows the alias name; otherwise the site name is used. Empty is
    /// returned when nothing is selected or the component has no site.
    /// </summary>
    public string SelectedComponentName
    {
      get
      {
        if (this.SelectedComponent == null)
          return string.Empty;
        return this.SelectedComponent is IComponentAlias selectedComponent && selectedComponent.UseAlias ? selectedComponent.AliasName : this.SelectedComponent.Site?.Name ?? string.Empty;
      }
    }

    public Visibility PropertyGridVisibility
    {
      get => this.mPropertyGridVisibility;
      set
      {
        this.mPropertyGridVisibility = value;
        this.RaisePropertyChanged("PropertyGridVisibility");
      }
    }

    /// <summary>
    /// The order matters. Initialized is set before UpdateSettings and UpdateVisibleProperties
    /// because both depend on it. The saved view flags are captured after the persisted settings
    /// are applied, so ShowDesignComponent returns to the persisted choice. Returns early, leaving
    /// nothing hooked, when the base reports disabled or data is not an IComponent.
    /// </summary>
    protected internal override void Initialize(object data)
    {
      base.Initialize(data);
      if (!this.Enabled)
        return;
      this.Component = data as IComponent;
      if (this.Component == null)
        return;
      this.mPropertyViewerService.Initialize(this.Component);
      // This default is overwritten a few lines below if the settings manager returns stored
      // settings.
      this.IsStandardView = this.mStandardMembersService.DefaultToStandardView;
      this.DescriptionPanelVisibility = Visibility.Visible;
      this.mComponents = new DisposableCollectionView(this.mPropertyViewerService.Model.Components);
      this.RaisePropertyChanged("Components");
      this.RaisePropertyChanged("IsEnabled");
      // Runs before any selection service is hooked, so it fires no designer round trip.
      this.SelectedComponent = this.Component;
      this.SelectionService = this.Component.Site?.GetService<ISelectionService>(false);
      if (this.SelectionService != null)
        this.SelectionService.SelectionChanged += new EventHandler(this.OnSelectionChanged);
      this.DesignerVerbService = this.Component.Site?.GetService<IDesignerVerbService>(false);
      if (this.DesignerVerbService != null)
      {
        this.DesignerVerbService.Initialized += new EventHandler(this.DesignerVerbService_Initialized);
        this.DesignerVerbService.Refreshed += new EventHandler(this.DesignerVerbService_Refreshed);
      }
      this.ComponentChangeService = this.Component.Site?.GetService<IComponentChangeService>(false);
      if (this.ComponentChangeService != null)
        this.ComponentChangeService.ComponentRename += new ComponentRenameEventHandler(this.ComponentChangeService_ComponentRename);
      this.Initialized = true;
      // RegisterProvider returns the stored settings for this provider; UpdateSettings ignores a
      // null result.
      this.UpdateSettings(this.mWorkspaceSettingsManager.RegisterProvider(this));
      this.IsStandardViewSaved = this.IsStandardView;
      this.EnableGroupingSaved = this.EnableGrouping;
      this.UpdateVisibleProperties();
      // Registered in both the designer host and this view-model's container, so either one can
      // resolve the panel as IPropertyViewerUIService.
      this.Component.Site?.GetService<IDesignerHost>(false)?.AddService(typeof (IPropertyViewerUIService), this);
      ((IServiceContainer) this.Container).AddService(typeof (IPropertyViewerUIService), this);
      if (this.mStateChangeService == null)
        return;
      this.mStateChangeService.StateChanged += new Torrovio.Studio.Shared.StateChangeEventHandler(this.StateChangeService_StateChanged);
    }

    public event VisibilityChangedEventHandler VisibilityChanged;

    /// <summary>
    /// Setting this also keeps ViewSelectorContent in step: true selects Standard and false selects
    /// Advanced.
    /// </summary>
    public bool IsStandardView
    {
      get => this.mIsStandardView;
      set
      {
        this.mIsStandardView = value;
        this.ViewSelectorContent = this.IsStandardView ? PropertyGridViewType.Standard : PropertyGridViewType.Advanced;
        this.RaisePropertyChanged("IsStandardView");
      }
    }

    /// <summary>
    /// Switches back from a component shown by ShowComponent. It restores the saved view and sort,
    /// selects the designer's primary selection or the root component, and recomputes hidden
    /// properties. It reads Component.Site without a null check.
    /// </summary>
    public void ShowDesignComponent()
    {
      VisibilityChanged?.Invoke(this, new VisibilityChangedEventArgs(true));
      this.Mode = PropertyGridMode.DesignComponent;
      this.ComponentLabel = null;
      this.IsStandardView = this.IsStandardViewSaved;
      this.EnableGrouping = this.EnableGroupingSaved;
      this.ExpandFirstLevelFields = false;
      ISelectionService serviceRequired = this.Component.Site.GetService<ISelectionService>(true);
      this.SelectedComponent = serviceRequired.PrimarySelection is IComponent primarySelection ? primarySelection : this.Component;
      this.UpdateVisibleProperties();
    }

    /// <summary>
    /// Shows an arbitrary component under a label. The standard view, sort and expansion apply only
    /// to this display and leave the saved design-mode values untouched. EnableGrouping is the
    /// inverse of alphaSort, so alphaSort true gives a flat alphabetical list.
    /// </summary>
    public void ShowComponent(IComponent component, string label, bool standardView, bool alphaSort, bool expandFields = true)
    {
      if (component == null)
        throw new ArgumentNullException(nameof (component));
      if (string.IsNullOrWhiteSpace(label))
        throw new ArgumentNullException(nameof (label));
      // VisibilityChanged is raised before the early return, so a repeat call for the component
      // already shown still asks the host to show the panel but resets nothing.
      VisibilityChanged?.Invoke(this, new VisibilityChangedEventArgs(true));
      if (this.Mode == PropertyGridMode.Component && this.SelectedComponent == component)
        return;
      this.Mode = PropertyGridMode.Component;
      this.ComponentLabel = label;
      this.IsStandardView = standardView;
      this.EnableGrouping = !alphaSort;
      this.ExpandFirstLevelFields = expandFields;
      this.SelectedComponent = component;
      this.UpdateVisibleProperties();
    }

    /// <summary>
    /// Also records the value as InitialIsEnabled, so a later shell state change cannot re-enable a
    /// panel turned off here.
    /// </summary>
    public void SetState(bool state)
    {
      this.IsEnabled = state;
      this.InitialIsEnabled = state;
    }

    /// <summary>
    /// Calls nest: two suspends need two resumes before SelectedComponent accepts assignments
    /// again.
    /// </summary>
    public void SuspendSelectionChanges() => ++this.mSuspendCount;

    public void ResumeSelectionChanges()
    {
      // Extra resumes are ignored, so the counter never goes negative.
      if (this.mSuspendCount <= 0)
        return;
      --this.mSuspendCount;
    }

    public bool SelectionChangesSuspended() => this.mSuspendCount > 0;

    public bool InitialIsEnabled { get; private set; } = true;

    /// <summary>
    /// Stores the grid visibility first, because UpdateComponentSelection skips work while the grid
    /// is collapsed.
    /// </summary>
    public void NotifyVisibilityChanged(Visibility visibility)
    {
      this.PropertyGridVisibility = visibility;
      this.UpdateComponentSelection();
    }

    public string DesignerId => this.Id;

    /// <summary>
    /// Returns a new dictionary on every call, keyed by the same strings UpdateSettings casts back
    /// to bool.
    /// </summary>
    public IDictionary<string, object> GetSettings() => new Dictionary<string, object>()
    {
      {
        "StandardView",
        this.IsStandardView
      },
      {
        "EnableGrouping",
        this.EnableGrouping
      }
    };

    /// <summary>
    /// When the shell reaches Initialized, the current IsEnabled becomes the baseline. While the
    /// panel is visible, it is enabled only if that baseline is true, the selected component is
    /// sited and the object explorer supports grid editing for it.
    /// </summary>
    private void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
    {
      if (e.CurrentState == ShellState.Initialized)
        this.InitialIsEnabled = this.IsEnabled;
      if (this.Visibility != Visibility.Visible)
        return;
      bool canEditProperties = this.SelectedComponent?.Site != null && this.mObjectExplorerCapabilitiesService.SupportsFeature(this.SelectedComponent, ObjectExplorerFeature.PropertyGridEditor);
      this.IsEnabled = this.InitialIsEnabled && canEditProperties;
    }

    /// <summary>
    /// Uses the descriptor name as the key; a null property or component does nothing.
    /// </summary>
    protected internal void AddToStandardExecute(object parameter)
    {
      Type type = this.SelectedComponent?.GetType();
      if (type == null || this.SelectedProperty == null)
        return;
      this.mStandardMembersService.AddProperty(type, this.SelectedProperty.PropertyDescriptor.Name);
    }

    protected internal void RemoveFromStandardExecute(object parameter)
    {
      Type type = this.SelectedComponent?.GetType();
      if (type == null || this.SelectedProperty == null)
        return;
      this.mStandardMembersService.RemoveProperty(type, this.SelectedProperty.PropertyDescriptor.Name);
      // In the standard view the removed property is hidden at once by appending its name, without
      // rebuilding the whole list.
      if (!this.IsStandardView)
        return;
      this.HiddenProperties.Add(this.SelectedProperty.PropertyDescriptor.Name);
    }

    /// <summary>
    /// The parameter must be a boxed bool. The choice is also stored as the saved value, so it
    /// survives a later ShowComponent/ShowDesignComponent cycle.
    /// </summary>
    protected internal void ViewExecute(object parameter)
    {
      if (!(parameter is bool))
        throw new ArgumentException(string.Format("{0} must be of {1} type.", nameof (parameter), typeof (bool)));
      this.IsStandardView = Convert.ToBoolean(parameter);
      this.IsStandardViewSaved = this.IsStandardView;
      this.UpdateVisibleProperties();
    }

    /// <summary>
    /// Same pattern as ViewExecute, but for grouping; true groups by category.
    /// </summary>
    protected internal void SortExecute(object parameter)
    {
      if (!(parameter is bool))
        throw new ArgumentException(string.Format("{0} must be of {1} type.", nameof (parameter), typeof (bool)));
      this.EnableGrouping = Convert.ToBoolean(parameter);
      this.EnableGroupingSaved = this.EnableGrouping;
      this.UpdateVisibleProperties();
    }

    protected internal void EnvironmentOverrideExecute(object parameter)
    {
      // Opens the editor only when the property's owner is a component and the source property has
      // a non-blank name.
      if (!(this.SelectedPropertyInstance is IComponent selectedPropertyInstance) || string.IsNullOrWhiteSpace(this.SelectedSourceProperty.Name))
        return;
      this.mEnvironmentOverrideEditorUIService.ShowOverrideEditor(selectedPropertyInstance, this.SelectedProperty.PropertyDescriptor);
    }

    /// <summary>
    /// Mirrors EnvironmentOverrideVisibility, so the command is enabled exactly when its menu item
    /// is shown.
    /// </summary>
    protected internal bool EnvironmentOverrideCanExecute(object arg)
    {
      return this.EnvironmentOverrideVisibility == Visibility.Visible;
    }

    /// <summary>
    /// The three visibility properties are computed and have no setters, so the context menu only
    /// re-reads them when this raises change notifications, such as before it opens.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void UpdateContextMenuExecute(object parameter)
    {
      this.RaisePropertyChanged("EnvironmentOverrideVisibility");
      this.RaisePropertyChanged("AddToStandardVisibility");
      this.RaisePropertyChanged("RemoveFromStandardVisibility");
    }

    protected internal void UpdatePropertiesVisibilityExecute(object parameter)
    {
      this.UpdateVisibleProperties();
    }

    /// <summary>
    /// Rebuilt from scratch each time. In the advanced view or before Initialize the list ends up
    /// empty. In the standard view, every property of the selected type missing from the standard
    /// list is hidden. Example: a type with Name, Text and Tag and a standard list of Name gives
    /// HiddenProperties Text and Tag.
    /// </summary>
    protected internal void UpdateVisibleProperties()
    {
      if (!this.Initialized)
        return;
      this.HiddenProperties.Clear();
      if (!this.IsStandardView)
        return;
      Type type = this.SelectedComponent?.GetType();
      if (type == null)
        return;
      IEnumerable<StandardPropertyModel> properties = this.mStandardMembersService.GetProperties(type);
      if (properties == null)
        return;
      // Reads properties from the type, not the instance, so properties a component adds per
      // instance are not considered.
      foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(type))
      {
        // The Contains check keeps a name from being added twice if the descriptor collection
        // repeats it.
        if (!this.HiddenProperties.Contains(descriptor.Name) && !properties.Any<StandardPropertyModel>(p => p.Name == descriptor.Name))
          this.HiddenProperties.Add(descriptor.Name);
      }
    }

    /// <summary>
    /// Reassigning the same component re-runs the setter's model lookup, so a model added after the
    /// component was selected is picked up.
    /// </summary>
    protected internal void PropertyViewerService_ComponentAdded(object sender, ComponentEventArgs e)
    {
      if (this.SelectedComponent == e.Component)
        this.SelectedComponent = e.Component;
      this.UpdateVisibility();
    }

    protected internal void ComponentChangeService_ComponentRename(
      object sender,
      ComponentRenameEventArgs e)
    {
      this.UpdateVisibility();
    }

    /// <summary>
    /// While the grid is collapsed it keeps its current selection instead of following the
    /// designer. When shown it follows the primary selection, falling back to the root component.
    /// </summary>
    protected internal void UpdateComponentSelection()
    {
      if (this.PropertyGridVisibility == Visibility.Collapsed)
        return;
      this.SelectedComponent = this.SelectionService?.PrimarySelection as IComponent ?? this.Component;
      this.UpdateVisibleProperties();
    }

    /// <summary>
    /// The verb service numbers verbs from 1, so the position in its Verbs list is shifted by one.
    /// Example: the second verb, at index 1, is invoked as 2.
    /// </summary>
    protected internal void InvokeVerbExecute(object parameter)
    {
      if (!(parameter is DesignerVerb designerVerb))
        throw new ArgumentException(string.Format("{0} must be of {1} type.", nameof (parameter), typeof (DesignerVerb)));
      this.DesignerVerbService?.InvokeVerb(this.DesignerVerbService.Verbs.IndexOf<DesignerVerb>(designerVerb) + 1);
    }

    /// <summary>
    /// Any designer selection change first leaves ShowComponent mode, so the grid goes back to the
    /// design selection.
    /// </summary>
    private void OnSelectionChanged(object sender, EventArgs args)
    {
      if (this.Mode != PropertyGridMode.DesignComponent)
      {
        this.ShowDesignComponent();
      }
      else
      {
        this.UpdateComponentSelection();
      }
    }

    private void DesignerVerbService_Initialized(object sender, EventArgs e)
    {
      this.RefreshVerbs();
    }

    private void DesignerVerbService_Refreshed(object sender, EventArgs e) => this.RefreshVerbs();

    /// <summary>
    /// The rebuild is scheduled on the UI thread because Verbs is bound to the view. A null service
    /// makes the count comparison false, so the list just stays empty.
    /// </summary>
    private void RefreshVerbs()
    {
      this.mUiThreadInvoker.ScheduleInvoke(new Action(() =>
      {
        this.Verbs.Clear();
        List<DesignerVerb> verbs = this.DesignerVerbService?.Verbs.ToList<DesignerVerb>();
        for (int index = 0; index < verbs?.Count; ++index)
        {
          // Uses the same 1-based numbering as InvokeVerbExecute. Hidden verbs are skipped, and
          // each kept verb gets its current text from the service.
          if (this.DesignerVerbService?.GetVerbVisibility(index + 1) == Visibility.Visible)
          {
            verbs[index].Properties["Text"] = this.DesignerVerbService?.GetVerbText(index + 1);
            this.Verbs.Add(verbs[index]);
          }
        }
      }), Array.Empty<object>());
    }

    private void PropertyViewerService_ComponentRemoved(object sender, ComponentEventArgs e)
    {
      this.UpdateVisibility();
    }

    /// <summary>
    /// Re-announces every selection-related property and asks the selected model to refresh, after
    /// components are added, removed or renamed.
    /// </summary>
    [ExcludeFromCodeCoverage]
    private void UpdateVisibility()
    {
      this.RaisePropertyChanged("Components");
      this.RaisePropertyChanged("SelectedComponent");
      this.RaisePropertyChanged("SelectedComponentName");
      this.RaisePropertyChanged("SelectedComponentModel");
      this.RaisePropertyChanged("ComponentLabel");
      this.SelectedComponentModel?.Update();
    }

    /// <summary>
    /// Both keys must be present with bool values, because the indexer and casts run unchecked;
    /// only a null dictionary is tolerated.
    /// </summary>
    protected internal void UpdateSettings(IDictionary<string, object> settings)
    {
      if (settings == null)
        return;
      this.IsStandardView = (bool) settings["StandardView"];
      this.EnableGrouping = (bool) settings["EnableGrouping"];
    }
  }
}
