/*
 * Edits the per-environment override values of one component property in a dialog.
 * InitializeDialog takes an OverrideInstancePropertyItemModel and checks its component and
 * property name. It resolves the component's identity and name through the component info service,
 * then asks the environment object provider for a DynamicItemObject whose parameters are edited in
 * the view. The property grid reports validation errors through ErrorCommand, and Validate, which
 * gates both submit and environment management, holds only while HasErrors is false. Managing
 * environments opens the environments editor, saves, rebuilds the object and carries over values
 * whose environment name still matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.Design.DynamicItems;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Environments.Design.Models;
using Torrovio.Environments.Design.Services;
using Torrovio.Environments.Design.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.UI;

namespace Torrovio.Environments.Design.ViewModels;

/// <summary>
/// Represents a view model for editing environment overrides.
/// </summary>
[Service(typeof(EditEnvironmentOverrideViewModel))]
public class EditEnvironmentOverrideViewModel : ModelBindableBase, IDialogResultProvider<EditEnvironmentOverrideResult>, IDialogInitializer
{
    private bool mCloseWindow;
    private string mComponentName;
    private readonly IEnvironmentOverrideService mEnvironmentOverrideService;
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IDialogService mDialogService;
    /// <summary>
    /// Backing field for EnvironmentObject. The object is replaced as a whole rather than changed
    /// in place whenever it is rebuilt.
    /// </summary>
    private DynamicItemObject mEnvironmentObject;
    private readonly ILogger mLogger;
    private readonly IEnvironmentObjectProviderService mEnvironmentObjectProviderService;

    /// <summary>
    /// Dev constructor that initializes a new instance of the <see cref="EditEnvironmentOverrideViewModel"/> class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public EditEnvironmentOverrideViewModel()
    {
        // Sample data for the designer only. No services are assigned, so none of the commands
        // exist on this path.
        ComponentName = "component";
        Item = new OverrideInstancePropertyItemModel
        {
            PropertyDescriptor = null
        };

        // A single sample parameter for the designer preview.
        var parameterCollection = new List<DynamicItemParameter>
        {
            new DynamicItemParameter(null)
            {
                Name = "Development",
                Description = "Development",
                Value = "defaultValue"
            }
        };

        // The sample object is built from the sample parameter list rather than from the
        // environment object provider.
        EnvironmentObject = new DynamicItemObject(Item.Component, parameterCollection);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EditEnvironmentOverrideViewModel"/> class.
    /// </summary>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="environmentOverrideService">Environment override service.</param>
    /// <param name="componentInfoService">Component info service.</param>
    /// <param name="dialogService">Dialog service instance.</param>
    /// <param name="logger">Logger service instance.</param>
    /// <param name="environmentObjectProviderService">Service for providing DynamicItemProvider for templated property structure editing with environments.</param>
    public EditEnvironmentOverrideViewModel(
        ICommandFactory commandFactory,
        IEnvironmentOverrideService environmentOverrideService,
        IComponentInfoService componentInfoService,
        IDialogService dialogService,
        ILogger logger,
        IEnvironmentObjectProviderService environmentObjectProviderService)
    {
        // Services are stored for use in InitializeDialog and the command handlers.
        mEnvironmentOverrideService = environmentOverrideService;
        mComponentInfoService = componentInfoService;
        mDialogService = dialogService;
        mLogger = logger;
        mEnvironmentObjectProviderService = environmentObjectProviderService;

        CancelCommand = commandFactory.CreateCommand(CancelExecute);
        SubmitCommand = commandFactory.CreateCommand(SubmitExecute, SubmitCanExecute);
        // Managing environments is disabled while validation errors exist, because it rebuilds
        // EnvironmentObject from the current values.
        ManageEnvironmentsCommand = commandFactory.CreateCommand(ManageEnvironmentsExecute, ManageEnvironmentsCanExecute);
        // Handles validation notifications raised by the property grid in the view.
        ErrorCommand = commandFactory.CreateCommand(ErrorExecute);
    }

    /// <summary>
    /// Gets cancel command.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Gets submit command.
    /// </summary>
    public ICommand SubmitCommand { get; }

    /// <summary>
    /// Gets manage environments command.
    /// </summary>
    public ICommand ManageEnvironmentsCommand { get; }

    /// <summary>
    /// Gets error command.
    /// </summary>
    public ICommand ErrorCommand { get; }

    /// <summary>
    /// Gets header for the dialog.
    /// </summary>
    public string Header => $"{ComponentName}.{Item?.PropertyDescriptor.Name}";

    /// <summary>
    /// Gets or sets component name.
    /// </summary>
    public string ComponentName
    {
        get => mComponentName;
        set
        {
            mComponentName = value;
            RaisePropertyChanged(nameof(ComponentName));
        }
    }

    /// <summary>
    /// Gets a value indicating whether the window containing the user control should be closed.
    /// </summary>
    public bool CloseWindow
    {
        get => mCloseWindow;
        set
        {
            mCloseWindow = value;
            RaisePropertyChanged(nameof(CloseWindow));
        }
    }

    /// <summary>
    /// Gets or sets dynamic item object.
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
    /// Gets override instance property item model.
    /// </summary>
    protected internal OverrideInstancePropertyItemModel Item { get; set; }

    /// <summary>
    /// Gets component identity.
    /// </summary>
    protected internal ComponentIdentity ComponentIdentity { get; set; }

    /// <summary>
    /// Gets or sets result.
    /// </summary>
    public EditEnvironmentOverrideResult Result { get; set; }

    /// <summary>
    /// Initializes a dialog view-model of <see cref="EditEnvironmentOverrideViewModel"/> type.
    /// </summary>
    /// <param name="arguments">Dialog arguments containing <see cref="OverrideInstancePropertyItemModel"/> instance.</param>
    public void InitializeDialog(object arguments = null)
    {
        // Null is rejected explicitly because the parameter defaults to null.
        if (arguments == null)
        {
            throw new ArgumentNullException(nameof(arguments));
        }

        // Only OverrideInstancePropertyItemModel is accepted. Any other type throws before Item is
        // changed.
        if (arguments is not OverrideInstancePropertyItemModel)
        {
            throw new ArgumentException($"Argument of {typeof(OverrideInstancePropertyItemModel)} is expected.");
        }

        Item = (OverrideInstancePropertyItemModel)arguments;

        // A component is required because the identity lookup, the name lookup and the provider
        // call all use it.
        if (Item.Component == null)
        {
            throw new ArgumentNullException(nameof(Item.Component));
        }

        // The property name must be non-blank. It forms the second half of Header, so component
        // "Pump1" and property "Speed" give "Pump1.Speed".
        if (string.IsNullOrWhiteSpace(Item.PropertyDescriptor?.Name))
        {
            throw new ArgumentNullException(nameof(Item.PropertyDescriptor.Name));
        }

        // Because || short-circuits, the name lookup is skipped when the id lookup fails. On
        // either failure the dialog closes without creating EnvironmentObject, so Result stays
        // null and SubmitCanExecute, which requires a non-null EnvironmentObject, stays false.
        if (!mComponentInfoService.TryGetUniqueId(Item.Component, out var componentIdentity) || !mComponentInfoService.TryGetName(Item.Component, out var componentName))
        {
            // A failed lookup is only logged as a warning; the caller learns of it through a null
            // Result, not an exception.
            mLogger.LogWarning<EditEnvironmentOverrideViewModel>(StudioLoggerConsts.ENVIRONMENT, "Failed to get info for component.");
            CloseWindow = true;
            return;
        }

        // Both values are assigned only after both lookups succeed.
        ComponentIdentity = componentIdentity;
        ComponentName = componentName;
        // Header is computed from ComponentName and Item and has no setter of its own, so its
        // change is raised by hand once both are in place.
        RaisePropertyChanged(nameof(Header));

        // This must run after Item is assigned, because the provider reads Item.Component and
        // Item.PropertyDescriptor.
        InitializeEnvironmentObject();
    }

    /// <summary>
    /// Validates dynamic item object.
    /// </summary>
    /// <returns>Flag value indicating whether the dynamic item object is valid or not.</returns>
    public override bool Validate() => !HasErrors;

    /// <summary>
    /// Sets dialog result and closes window.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void CancelExecute(object obj)
    {
        // Cancel leaves Result as it is, which is null unless a submit already set it.
        CloseWindow = true;
    }

    /// <summary>
    /// Sets dialog result and closes window.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void SubmitExecute(object obj)
    {
        // Submit re-checks validity, so a direct call while errors exist does nothing.
        if (!Validate())
        {
            return;
        }

        // DynamicItem is the same EnvironmentObject instance the view edited, not a copy, so it
        // carries the entered values.
        Result = new EditEnvironmentOverrideResult()
        {
            ComponentIdentity = ComponentIdentity,
            PropertyDescriptor = Item.PropertyDescriptor,
            DynamicItem = EnvironmentObject
        };

        CloseWindow = true;
    }

    /// <summary>
    /// Determines whether submit command can execute.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    /// <returns>Flag value indicating whether the submit command can execute.</returns>
    protected internal bool SubmitCanExecute(object obj)
        => EnvironmentObject != null && EnvironmentObject.Parameters.Any() && Validate();

    /// <summary>
    /// Executes command for managing environments (adding and deleting).
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void ManageEnvironmentsExecute(object obj)
    {
        // A false result from the environments editor ends here and leaves the current object and
        // its values unchanged.
        var result = mDialogService.ShowDialog<EditEnvironmentsWindow, bool>(null);
        if (!result)
        {
            return;
        }

        // Environment changes are saved before the object is rebuilt. The old object is kept so
        // its values can be copied into the rebuilt one.
        mEnvironmentOverrideService.SaveEnvironments();
        var currentObjects = EnvironmentObject;
        InitializeEnvironmentObject();

        // Parameters are matched by exact, case-sensitive name. Example: old "Dev"=5 and "Test"=7,
        // then "Test" is renamed "QA" and "Prod" is added. The new "Dev" gets 5 back, while "QA"
        // and "Prod" keep the provider's values and "Test"'s value is dropped.
        foreach (var currentParameter in currentObjects.Parameters)
        {
            foreach (var newParameter in EnvironmentObject.Parameters)
            {
                if (newParameter.Name == currentParameter.Name)
                {
                    newParameter.Value = currentParameter.Value;
                    // IsDefault is carried over along with Value, so a parameter the user had left
                    // at its default stays marked that way.
                    newParameter.IsDefault = currentParameter.IsDefault;
                }
            }
        }
    }

    /// <summary>
    /// Determines whether manage environments command can execute.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    /// <returns>Flag value indicating whether the manage environments command can execute.</returns>
    protected internal bool ManageEnvironmentsCanExecute(object obj) => Validate();

    /// <summary>
    /// Initializes environment object.
    /// </summary>
    protected internal void InitializeEnvironmentObject()
    {
        // Every call asks the provider for a fresh object and replaces EnvironmentObject. The
        // setter raises change notification so the view rebinds.
        EnvironmentObject = mEnvironmentObjectProviderService.GetOverrideItem(Item.Component, Item.PropertyDescriptor);
    }

    /// <summary>
    /// Validates the property.
    /// </summary>
    /// <param name="parameter">Create validation error event args.</param>
    protected internal void ErrorExecute(object parameter)
    {
        // Any other argument, including null, throws.
        if (parameter is not PropertyGridValidationErrorEventArgs args)
        {
            throw new ArgumentException($"Argument of {typeof(PropertyGridValidationErrorEventArgs)} is expected.");
        }

        // Actions other than Added and Removed are ignored.
        switch (args.Action)
        {
            // Records the error under the property name, which makes HasErrors true and so
            // disables submit and environment management.
            case ValidationErrorEventAction.Added: RaiseError(args.PropertyName, args.Error); break;
            // Clears that property's errors. Validate becomes true again once no errors remain.
            case ValidationErrorEventAction.Removed: ClearErrors(args.PropertyName); break;
        }
    }
}
