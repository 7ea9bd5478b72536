/*
 * Backs the adapter's cover tab, which shows a screenshot of the application and a property list
 * whose selected property can be opened in the environment override editor. Initialize casts
 * DesignComponent to IAdapter, loads the first screenshot and sets the initial filter. Afterwards
 * the screenshot service's update event refreshes the image for this adapter only and tells the
 * designer index that the designer changed. The override command and its context-menu entry are
 * enabled only for properties of components that the override service accepts.
 */
using Torrovio.RaltaRix;
using Torrovio.Shared.Extensions;
using Torrovio.Applications.Design.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Services;
using Torrovio.Design.ViewModels;
using Torrovio.Studio.Shared;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design.Service;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Telerik.Windows.Controls.Data.PropertyGrid;
using Torrovio;

namespace Torrovio.Applications.Design.ViewModels;

[Service(typeof(ApplicationCoverViewModel))]
public class ApplicationCoverViewModel : DesignComponentChildViewModel
{
    /// <summary>
    /// Not readonly because Dispose clears it after unsubscribing; the parameterless constructor
    /// leaves it null and subscribes to nothing.
    /// </summary>
    private IAdapterSceenshotService mAdapterScreenshotService;
    private readonly IApplicationImageConverter mImageConverter;
    private readonly IEnvironmentOverrideEditorUIService mEnvironmentOverrideEditorUIService;
    private ImageSource mApplicationScreenshot;
    private IDesignerIndexService mDesignerIndexService;
    private IAdapter mAdapter;
    private string mFilter;
    private object mSelectedProperty;

    [ExcludeFromCodeCoverage]
    public ApplicationCoverViewModel()
    {
    }

    public ApplicationCoverViewModel(IEventAggregator eventAggregator,
        IAdapterSceenshotService adapterScreenshotService, IApplicationImageConverter imageConverter,
        ICommandFactory commandFactory, IEnvironmentOverrideEditorUIService environmentOverrideEditorUIService)
        : base(eventAggregator)
    {
        mAdapterScreenshotService = adapterScreenshotService;
        mImageConverter = imageConverter;
        mEnvironmentOverrideEditorUIService = environmentOverrideEditorUIService;
        EnvironmentOverrideCommand = commandFactory.CreateCommand(EnvironmentOverrideExecute, EnvironmentOverrideCanExecute);
        UpdateContextMenuCommand = commandFactory.CreateCommand(UpdateContextMenuExecute);
        mAdapterScreenshotService.ScreenshotUpdated += AdapterScreenshotServiceOnScreenshotUpdated;
    }


    public IAdapter Adapter
    {
        get => mAdapter;
        set
        {
            mAdapter = value;

            RaisePropertyChanged(nameof(Adapter));
        }
    }

    public object SelectedProperty
    {
        get => mSelectedProperty;
        set
        {
            mSelectedProperty = value;

            RaisePropertyChanged(nameof(SelectedProperty));
        }
    }

    /// <summary>
    /// A selection that is not a Telerik PropertyDefinition makes this and the two properties below
    /// null.
    /// </summary>
    protected internal PropertyDefinition SelectedPropertyDefinition => SelectedProperty as PropertyDefinition;

    [ExcludeFromCodeCoverage]
    public virtual object SelectedPropertyInstance => SelectedPropertyDefinition?.Instance;

    [ExcludeFromCodeCoverage]
    public virtual ItemPropertyInfo SelectedSourceProperty => SelectedPropertyDefinition?.SourceProperty;

    /// <summary>
    /// Visible only when a definition is selected, its instance is a component and the override
    /// service can override its descriptor; otherwise Collapsed.
    /// </summary>
    public Visibility EnvironmentOverrideVisibility
    {
        get
        {
            if (SelectedPropertyDefinition == null)
            {
                return Visibility.Collapsed;
            }

            if (!(SelectedPropertyInstance is IComponent _))
            {
                return Visibility.Collapsed;
            }

            if (!mEnvironmentOverrideEditorUIService.CanOverride(SelectedPropertyDefinition.PropertyDescriptor))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }

    public ImageSource ApplicationScreenshot
    {
        get => mApplicationScreenshot;
        set
        {
            mApplicationScreenshot = value;
            RaisePropertyChanged(nameof(ApplicationScreenshot));
        }
    }

    public string Filter
    {
        get => mFilter;
        set
        {
            mFilter = value;
            RaisePropertyChanged(nameof(Filter));
        }
    }

    public ICommand EnvironmentOverrideCommand { get; }
    public ICommand UpdateContextMenuCommand { get; }

    protected override void Initialize()
    {
        // Both checks run before base.Initialize, so a missing or non-adapter DesignComponent
        // fails before any set-up.
        if (DesignComponent == null)
        {
            throw new ArgumentNullException(nameof(DesignComponent));
        }

        Adapter = DesignComponent as IAdapter;
        if (Adapter == null)
        {
            throw new ApplicationException(
                $"Failed to convert {nameof(DesignComponent)} to {typeof(IAdapter)}.");
        }

        base.Initialize();

        // Resolved here rather than injected; the update handler uses it, so screenshot updates
        // are handled correctly only after Initialize.
        mDesignerIndexService = Container.GetInstance<IDesignerIndexService>();
        UpdateScreenshot();

        // Initial value of the property filter.
        Filter = "Main";
    }

    public override void Dispose()
    {
        // Unsubscribes before clearing the field so later screenshot updates no longer reach this
        // view model.
        if (mAdapterScreenshotService != null)
        {
            mAdapterScreenshotService.ScreenshotUpdated -= AdapterScreenshotServiceOnScreenshotUpdated;
            mAdapterScreenshotService = null;
        }

        mSelectedProperty = null;
        Adapter = null;

        base.Dispose();
    }

    protected internal void UpdateScreenshot()
    {
        // A null screenshot keeps the current image; otherwise the screenshot is converted and
        // disposed right after conversion.
        var screenshot = mAdapterScreenshotService.GetScreenshot(Adapter);
        if (screenshot == null)
        {
            return;
        }

        using (screenshot)
        {
            ApplicationScreenshot = mImageConverter.Convert(screenshot);
        }
    }

    protected internal void EnvironmentOverrideExecute(object parameter)
    {
        var component = SelectedPropertyInstance as IComponent;
        mEnvironmentOverrideEditorUIService.ShowOverrideEditor(component, SelectedPropertyDefinition.PropertyDescriptor);
    }

    protected internal bool EnvironmentOverrideCanExecute(object arg)
    {
        var component = SelectedPropertyInstance as IComponent;
        // A missing component or a blank source property name disables the command; otherwise it
        // follows EnvironmentOverrideVisibility, so menu visibility and command state agree.
        if (component == null || string.IsNullOrWhiteSpace(SelectedSourceProperty.Name))
        {
            return false;
        }

        return EnvironmentOverrideVisibility == Visibility.Visible;
    }

    private void AdapterScreenshotServiceOnScreenshotUpdated(object sender, ComponentIdentityEventArgs e)
    {
        // Updates for other adapters are ignored by comparing ids with the current adapter.
        if (e.Id != Adapter.Id)
        {
            return;
        }

        UpdateScreenshot();

        // Marks this designer as changed once the image has been replaced.
        mDesignerIndexService.NotifyDesignerChanged(DesignComponent.Id.ToString());
    }

    [ExcludeFromCodeCoverage]
    private void UpdateContextMenuExecute(object parameter)
    {
        // EnvironmentOverrideVisibility is computed on read and raises no notification of its own,
        // so this command makes bindings read it again when the context menu updates.
        RaisePropertyChanged(nameof(EnvironmentOverrideVisibility));
    }
}
