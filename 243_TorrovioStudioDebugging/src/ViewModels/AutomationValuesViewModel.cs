/*
 * Keeps a list of the values of a paused automation's input, variable and constant fittings and of
 * its entry-point input parameters, lets the user filter and edit them, and navigates to the block
 * behind a selected entry. When the evaluator reports that evaluation started, the automator is
 * resolved and the list is cleared. When evaluation ends, a model is built for each qualifying
 * fitting and parameter, its value is read through the fitting evaluator, and it gets a
 * one-parameter method descriptor for editing. Edits are written back through the same evaluator.
 * Debugger status changes and designer switches clear stale entries and raise change notifications
 * for the derived properties, and every collection change is marshalled to the UI thread.
 */
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Debugging;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Debugging.Models;
using Torrovio.Studio.Debugging.Services.Evaluation;
using Torrovio.Studio.Debugging.Services.Playback;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows.Input;

namespace Torrovio.Studio.Debugging.ViewModels;

[Service(typeof(AutomationValuesViewModel), ServiceType.Implementation, SupportedContainers.Shell)]
public class AutomationValuesViewModel : BindableBase, IDisposable
{
    /// <summary>
    /// Source of the evaluation started and ended events. Dispose unsubscribes from it and sets the
    /// field to null.
    /// </summary>
    private Torrovio.Studio.Debugging.Services.Evaluation.IAutomationEvaluator mAutomationEvaluator;
    /// <summary>
    /// Reads and writes both fitting data values and entry-point input parameter values, for
    /// display, refresh and edits.
    /// </summary>
    private global::RaltaRix.Automation.Design.Debugging.IFittingEvaluator mFittingEvaluator;
    private readonly IMethodDescriptorFactory mMethodDescriptorFactory;
    private global::RaltaRix.Automation.Design.Debugging.IAutomationDebuggerService mAutomationDebuggerService;
    private readonly IComponentDictionaryService mComponentDictionaryService;
    private readonly global::RaltaRix.Design.IComponentIndexService mComponentIndexService;
    private readonly global::RaltaRix.Services.ISensitiveDataService mSensitiveDataService;
    private readonly global::Torrovio.Shared.IUIThreadInvoker mUiThreadInvoker;
    private IDesignerIndexService mDesignerIndexService;
    private readonly global::RaltaRix.Automation.Design.Debugging.IAutomationDebuggerMux mAutomationDebuggerMux;
    /// <summary>
    /// Filtered view over FittingModels, using OnFilter. Dispose disposes it and sets the field to
    /// null.
    /// </summary>
    private DisposableCollectionView mFittings;
    /// <summary>
    /// Set when evaluation starts. The ended handler reads it and returns if it is null, and
    /// GetMethodDescriptor assigns it as each descriptor's instance.
    /// </summary>
    private global::RaltaRix.Automation.IAutomator mAutomator;

    /// <summary>
    /// VALUE names the single dynamic parameter and FITTING names the dynamic method built in
    /// GetMethodDescriptor.
    /// </summary>
    private const string VALUE = "Value";
    private const string FITTING = "Fitting";
    /// <summary>
    /// Starts empty, so OnFilter lets every entry through until the user types.
    /// </summary>
    private string mSearchText = string.Empty;
    private const string NO_AUTOMATION_VALUES_AVAILABLE = "No automation values are available to display.";
    private const string INACTIVE_DEBUGGING_AUTOMATION_DEFAULT_TEXT = "Robot Studio only displays values for the paused automation.";

    /// <summary>
    /// Gets the view model for the fittings.
    /// </summary>
    protected internal ObservableCollection<BaseFittingModel> FittingModels { get; } = new ObservableCollection<BaseFittingModel>();

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationValuesViewModel"/> class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public AutomationValuesViewModel()
    {
        // This constructor wires no services or commands and only adds one placeholder model, so
        // nothing event-driven happens on an instance built this way.
        FittingModels.Add(new BaseFittingModel());
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AutomationValuesViewModel"/> class.
    /// </summary>
    public AutomationValuesViewModel(ICommandFactory commandFactory,
        IAutomationEvaluator automationEvaluator,
        IFittingEvaluator fittingEvaluator, IMethodDescriptorFactory methodDescriptorFactory,
        IAutomationDebuggerService automationDebuggerService, IComponentDictionaryService componentDictionaryService, IComponentIndexService componentIndexService,
        ISensitiveDataService sensitiveDataService, IUIThreadInvoker uiThreadInvoker, IDesignerIndexService designerIndexService,
        IAutomationDebuggerMux automationDebuggerMux)
    {
        mAutomationEvaluator = automationEvaluator;
        mFittingEvaluator = fittingEvaluator;
        mMethodDescriptorFactory = methodDescriptorFactory;
        mAutomationDebuggerService = automationDebuggerService;
        mComponentDictionaryService = componentDictionaryService;
        mComponentIndexService = componentIndexService;
        mSensitiveDataService = sensitiveDataService;
        mUiThreadInvoker = uiThreadInvoker;
        mDesignerIndexService = designerIndexService;
        mAutomationDebuggerMux = automationDebuggerMux;

        // The view wraps the same collection, so models added or cleared on the UI thread show up
        // in the view directly.
        mFittings = new DisposableCollectionView(FittingModels);
        mFittings.Filter += OnFilter;

        PropertyEditedCommand = commandFactory.CreateCommand(PropertyEditedExecute);
        RefreshValuesCommand = commandFactory.CreateCommand(RefreshValuesExecute, RefreshValuesCanExecute);
        NavigateToBlockCommand = commandFactory.CreateCommand(NavigateToBlockExecute);

        // Dispose removes these handlers, and until it does, the event sources hold references to
        // this instance.
        mAutomationEvaluator.AutomationEvaluationStarted += AutomationEvaluator_EvaluationStarted;
        mAutomationEvaluator.AutomationEvaluationEnded += AutomationEvaluator_AutomationEvaluationEnded;
        mAutomationDebuggerService.StatusChanged += AutomationDebuggerService_StatusChanged;
        mDesignerIndexService.ActiveDesignerChanged += DesignerIndexService_ActiveDesignerChanged;
    }

    /// <inheritdoc cref="IDisposable.Dispose" />
    public void Dispose()
    {
        // Each block checks for null and then clears its field, so calling Dispose a second time
        // does nothing.
        if(mFittings != null)
        {
            mFittings.Dispose();
            mFittings = null;
        }
        if(mAutomationEvaluator != null)
        {
            mAutomationEvaluator.AutomationEvaluationStarted -= AutomationEvaluator_EvaluationStarted;
            mAutomationEvaluator.AutomationEvaluationEnded -= AutomationEvaluator_AutomationEvaluationEnded;
            mAutomationEvaluator = null;
        }

        if(mAutomationDebuggerService != null)
        {
            mAutomationDebuggerService.StatusChanged -= AutomationDebuggerService_StatusChanged;
            mAutomationDebuggerService = null;
        }

        if(mDesignerIndexService != null)
        {
            mDesignerIndexService.ActiveDesignerChanged -= DesignerIndexService_ActiveDesignerChanged;
            mDesignerIndexService = null;
        }
    }

    /// <summary>
    /// Gets the command that gets invoked whenever a property is modified.
    /// </summary>
    public ICommand PropertyEditedCommand { get; }

    /// <summary>
    /// Gets the command that gets invoked whenever the refresh button is clicked.
    /// </summary>
    public ICommand RefreshValuesCommand { get; }

    /// <summary>
    /// Gets the command that gets invoked whenever a context menu option to navigate is clicked.
    /// </summary>
    public ICommand NavigateToBlockCommand { get; }

    /// <summary>
    /// Gets or sets the selected fitting model.
    /// </summary>
    public BaseFittingModel SelectedModel { get; set; }

    /// <summary>
    /// Gets the collection view for fittings.
    /// </summary>
    public ICollectionView Fittings => mFittings;

    /// <summary>
    /// Gets or sets the search text.
    /// </summary>
    public string SearchText
    {
        get
        {
            return mSearchText;
        }
        set
        {
            // The new text is stored before Refresh, because Refresh re-runs OnFilter and OnFilter
            // reads SearchText.
            mSearchText = value;
            RaisePropertyChanged();
            Fittings.Refresh();
            RaisePropertyChanged(nameof(Fittings));
        }
    }

    /// <summary>
    /// Gets a value indicating whether debugger is paused.
    /// </summary>
    public bool IsDebuggerPaused
    {
        get
        {
            // A pause counts only when the current debugger is not a playback debugger, which
            // matches the ended handler skipping model creation under playback.
            return mAutomationDebuggerService.IsPaused && mAutomationDebuggerMux.CurrentDebugger is not IPlaybackDebugger;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the debugger is after paused on an automation.
    /// </summary>
    public bool IsPausedAutomationActive
    {
        get
        {
            // Set selectedAutomationId equal to the active designer
            if(!mAutomationDebuggerService.IsPaused)
            {
                return false;
            }
            // If there is no paused link, the null-conditional yields null, and IsNullOrEmpty then
            // returns false.
            var pausedId = mAutomationDebuggerService.PausedLink?.AutomationId;
            if(ComponentIdentity.IsNullOrEmpty(pausedId))
            {
                return false;
            }

            string activeDesignerID = mDesignerIndexService.GetActiveDesigner()?.Id;
            if (string.IsNullOrEmpty(activeDesignerID))
            {
                return false;
            }

            // The active designer's id string is wrapped in a ComponentIdentity so it is compared
            // with the same equality as the paused automation id.
            ComponentIdentity selectedAutomationId = new ComponentIdentity(activeDesignerID);
            return pausedId == selectedAutomationId;
        }
    }

    /// <summary>
    /// Gets the automation values no data text.
    /// </summary>
    public string AutomationValuesNoDataInformation
    {
        get
        {
            // If the paused automation is not the one in the active designer, the
            // inactive-debugging text is returned instead of the no-values text.
            if (!IsPausedAutomationActive)
            {
                return INACTIVE_DEBUGGING_AUTOMATION_DEFAULT_TEXT;
            }

            return NO_AUTOMATION_VALUES_AVAILABLE;
        }
    }

    /// <summary>
    /// Gets a value indicating whether to display the specified entry in the view.
    /// </summary>
    /// <param name="arg">A reference to the fitting.</param>
    protected internal bool OnFilter(object arg)
    {
        // The view only ever holds BaseFittingModel items, so any other item is treated as a
        // programming error and throws.
        var fittingViewModel = arg as BaseFittingModel;

        if (fittingViewModel == null)
        {
            throw new ArgumentException($"Item of {typeof(BaseFittingModel)} type is expected.");
        }

        if (string.IsNullOrWhiteSpace(SearchText))
        {
            return true;
        }

        // The match is case-insensitive and substring-based, so "count" matches "RetryCount". A
        // null Name gives null >= 0, which is false, so that entry is hidden whenever a search is
        // active.
        return fittingViewModel.Name?.IndexOf(this.SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Executes when the property of a fitting is edited.
    /// </summary>
    /// <param name="parameter">The fitting as a paramater.</param>
    protected internal void PropertyEditedExecute(object parameter)
    {
        BaseFittingModel fittingViewModel = parameter as BaseFittingModel;

        if (fittingViewModel == null)
        {
            throw new ArgumentException($"Item of {typeof(BaseFittingModel)} type is expected.");
        }
        // Parameter 0 is the only parameter GetMethodDescriptor creates, so the edited value is
        // copied from it into the model before being written back.
        fittingViewModel.Value = fittingViewModel.MethodDescriptor.GetValue(0);

        if (fittingViewModel is EvaluationFittingModel evaluationFitting)
        {
            // Evaluation fittings are written by fitting, while entry-point parameters are written
            // by entry point and parameter name.
            mFittingEvaluator.SetFittingDataValue(evaluationFitting.EvaluationFitting, evaluationFitting.Value);
        }
        else if (fittingViewModel is EntryPointParamFittingModel entryPointParamFitting)
        {
            mFittingEvaluator.SetInputParamDataValue(entryPointParamFitting.EntryPoint, entryPointParamFitting.ParameterInfo.Name, entryPointParamFitting.Value);
        }
    }

    /// <summary>
    /// Executes when the navigate menu item is clicked.
    /// </summary>
    /// <param name="parameter">The fitting as a paramater.</param>
    protected internal void NavigateToBlockExecute(object parameter)
    {
        // The command parameter is ignored, and navigation uses SelectedModel.
        if(SelectedModel == null)
        {
            return;
        }

        // The automation is taken to be the parent of the selected connectable's id.
        var automationId = SelectedModel.ConnectableId.ParentId;
        var partId = SelectedModel.PartId;
        var connectableId = SelectedModel.ConnectableId;

        // Ids are compared as strings, and the designer is opened and activated only when it is
        // not already the active one.
        if (mDesignerIndexService.GetActiveDesigner()?.Id != automationId.ToString())
        {
            mDesignerIndexService.OpenDesigner(automationId.ToString(), activate: true);
        }

        // Both components load on demand, and the connectable is then made the sole selection in
        // that automation's designer.
        var automator = mComponentDictionaryService.GetDesignComponent<IAutomator>(automationId, loadIfNecessary: true);

        var connectable = mComponentDictionaryService.Get(connectableId, loadIfNecessary: true);
        var selectionService = automator.Site.GetService<ISelectionService>();
        selectionService.SetSelectedComponents(new[] { connectable });

        var designer = automator.Site.GetService<IAutomationDesigner>();
        // Only the scroll is sent through the UI thread invoker, and it targets the model's part
        // id.
        mUiThreadInvoker.Invoke(() => designer.ScrollToVisible(partId));
    }

    /// <summary>
    /// Method that handles the 'AutomationEvaluationStarted' event raised by the evaluator.
    /// </summary>
    /// <param name="automationId">The resolved automation id.</param>
    /// <param name="fittings">The fittings list.</param>
    private void AutomationEvaluator_EvaluationStarted(ComponentIdentity automationId, List<IEvaluationFitting> fittings)
    {
        // This lookup does not ask to load the automator. If it yields null, the ended handler
        // later builds no models.
        mAutomator = mComponentDictionaryService.GetDesignComponent<IAutomator>(automationId);

        // Values from the previous evaluation are dropped before new ones arrive.
        mUiThreadInvoker.Invoke(() => FittingModels.Clear());
    }

    /// <summary>
    /// Method that handles the 'AutomationEvaluationEnded' event raised by the evaluator.
    /// </summary>
    /// <param name="automationId">The resolved automation id.</param>
    /// <param name="fittings">The fittings list.</param>
    private void AutomationEvaluator_AutomationEvaluationEnded(ComponentIdentity automationId, List<IEvaluationFitting> fittings)
    {
        // Under the playback debugger no models are built, so the list stays as the started
        // handler left it, which is empty.
        if (mAutomationDebuggerMux.CurrentDebugger is IPlaybackDebugger) return;
        if (mAutomator == null) return;

        // Create the models
        fittings.ForEach(fitting => CreateFittingModel(fitting));

        // Only the first entry-point block in the automation document supplies parameters.
        var entryPointBlock = mAutomator.AutomationDocument.Objects.FindFirst<IEntryPointBlock>();

        var inputParameters = entryPointBlock?.EntryPoint?.GetInputParameters();
        // If there is no block, no entry point or no parameter list, processing stops after the
        // fitting models.
        if (inputParameters == null)
        {
            return;
        }

        foreach (var parameter in inputParameters)
        {
            var entryPointModel = new EntryPointParamFittingModel(entryPointBlock, parameter);
            // Sensitivity has to be set before UpdateFittingModel, because GetMethodDescriptor
            // reads IsSensitive when it builds the attributes.
            var proxyId = entryPointModel.EntryPoint.GetParamProxyId(entryPointModel.ParameterInfo.Name);
            if (!ComponentIdentity.IsNullOrEmpty(proxyId))
            {
                var comp = mComponentIndexService.GetInstance(proxyId);
                if (comp != null)
                {
                    entryPointModel.IsSensitive = mSensitiveDataService.IsSensitive(comp);
                }
            }

            // Update the model
            UpdateFittingModel(entryPointModel);

            // Each parameter model is added only after its value and state have been read, so it
            // shows up already populated.
            mUiThreadInvoker.Invoke(() => FittingModels.Add(entryPointModel));
        }
    }

    /// <summary>
    /// Creates a model for the specified fitting.
    /// </summary>
    /// <param name="fitting">The fitting.</param>
    private void CreateFittingModel(IEvaluationFitting fitting)
    {
        // Only show input, constant and variable fitting types
        if (!fitting.EvaluationFittingType.In(EvaluationFittingType.Input, EvaluationFittingType.Variable, EvaluationFittingType.Constant))
        {
            return;
        }

        // Only add fittings that evaluate during automation evaluation
        if (!fitting.CanEvaluate)
        {
            return;
        }

        // Only show fittings with out ports.
        if(!fitting.HasOutPort)
        {
            return;
        }

        // Create the fitting model
        var model = new EvaluationFittingModel(fitting);

        // Update the model
        UpdateFittingModel(model);

        // Like the parameter models, each fitting model is added only after UpdateFittingModel has
        // run.
        mUiThreadInvoker.Invoke(() => FittingModels.Add(model));
    }

    /// <summary>
    /// Updates the fitting model with a value and evaluation state.
    /// </summary>
    /// <param name="model">The view model of the fitting.</param>
    protected internal void UpdateFittingModel(BaseFittingModel model)
    {
        // The order Value, state, descriptor matters, because the descriptor is seeded from Value.
        // If the getter throws, Value and MethodDescriptor keep whatever they held before, and
        // only the state changes.
        try
        {
            if (model is EvaluationFittingModel evaluation)
            {
                model.Value = mFittingEvaluator.GetFittingDataValue(evaluation.EvaluationFitting);
                model.EvaluationState = EvaluationState.Evaluated;
                model.MethodDescriptor = GetMethodDescriptor(model);
            }
            else if (model is EntryPointParamFittingModel entryPoint)
            {
                model.Value = mFittingEvaluator.GetInputParamDataValue(entryPoint.EntryPoint, entryPoint.ParameterInfo.Name);
                model.EvaluationState = EvaluationState.Evaluated;
                model.MethodDescriptor = GetMethodDescriptor(model);
            }
        }
        catch (KeyNotExecutedException)
        {
            // A key that has not been executed yet maps to NotExecuted rather than Error.
            model.EvaluationState = EvaluationState.NotExecuted;
        }
        catch (ControlNotCreatedException)
        {
            // A control that has not been created maps to its own state.
            model.EvaluationState = EvaluationState.ControlNotCreated;
        }
        catch (Exception ex)
        {
            // Any other failure, including one thrown while building the descriptor, maps to
            // Error.
            model.EvaluationState = EvaluationState.Error;
        }

        // Listeners are notified even when reading the value failed, so a state change such as a
        // new Error is shown.
        model.NotifyEvaluationChange();
    }

    /// <summary>
    /// Executes when the refresh button is clicked.
    /// </summary>
    /// <param name="parameter">The specified parameter.</param>
    protected internal void RefreshValuesExecute(object parameter)
    {
        // Models are refreshed one after another, in list order, on the calling thread.
        FittingModels.ForEach(f => UpdateFittingModel(f), parallelExecution: false);
    }

    /// <summary>
    /// Determines whether the refresh button can execute.
    /// </summary>
    /// <param name="parameter">The specified parameter.</param>
    protected internal bool RefreshValuesCanExecute(object parameter)
    {
        // Refresh requires both that the paused automation is the active designer and that the
        // pause is not from playback.
        return IsPausedAutomationActive && IsDebuggerPaused;
    }

    /// <summary>
    /// Gets the method descriptor for the specified fitting.
    /// </summary>
    /// <param name="fitting">The fitting.</param>
    private IMethodDescriptor GetMethodDescriptor(BaseFittingModel fitting)
    {
        // The method has one parameter, named by VALUE and typed by the model's Type, and returns
        // string.
        var parameterInfo = new List<DynamicParameterInfo> { new DynamicParameterInfo(VALUE, fitting.Type) };
        var methodInfo = new DynamicMethodInfo(FITTING, parameterInfo.ToArray(), typeof(string));

        var parameters = methodInfo.GetParameters();
        var attributes = new Dictionary<string, List<System.Attribute>>();
        // With a single parameter this loop runs once: Order becomes 0, and the display name is
        // the alias of the dynamic parameter.
        for (int i = 0; i < parameters.Length; i++)
        {
            var param = parameters[i];
            DisplayAttribute displayAttribute = new DisplayAttribute();
            displayAttribute.Order = i;
            displayAttribute.Name = param is DynamicParameterInfo dynamicParam ? dynamicParam.AliasName : param.Name;

            attributes.Add(param.Name, new List<System.Attribute> { displayAttribute });
            if (fitting.IsSensitive)
            {
                // For sensitive models, a SensitiveAttribute joins the same attribute list, keyed
                // by the parameter name.
                attributes[param.Name].Add(new SensitiveAttribute());
            }
        }

        // The descriptor is requested as editable and non-dynamic, carrying the attributes built
        // above.
        var descriptor = mMethodDescriptorFactory.GetDescriptor(methodInfo, dynamicMethodDescriptor: false, isReadonly: false, attributes);
        // Seeding parameter 0 with the current value is what lets PropertyEditedExecute read the
        // edited value back from the same slot.
        descriptor.SetValue(0, fitting.Value);
        // The instance is the automator that was current when the descriptor was built.
        descriptor.Instance = mAutomator;
        return descriptor;
    }

    /// <summary>
    /// Handles the 'StatusChanged' event raised by the debugger.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">A reference to the event argument.</param>
    private void AutomationDebuggerService_StatusChanged(object sender, DebugStatusEventArgs e)
    {
        // When the debugger resumes, the shown values are cleared, since they would no longer
        // match the paused state.
        if (e.NewStatus == DebugStatus.Resume)
        {
            mUiThreadInvoker.Invoke(() => FittingModels.Clear());
        }

        // These three properties have no backing fields, so bindings are told to re-read them
        // after every status change.
        RaisePropertyChanged(nameof(IsDebuggerPaused));
        RaisePropertyChanged(nameof(IsPausedAutomationActive));
        RaisePropertyChanged(nameof(AutomationValuesNoDataInformation));
    }

    /// <summary>
    /// Executes when active designer gets changed.
    /// </summary>
    private void DesignerIndexService_ActiveDesignerChanged(object sender, DesignerChangedFileInformationEventArgs e)
    {
        // If the newly active designer is not the paused automation, the list is cleared through
        // ScheduleInvoke rather than Invoke.
        if (!IsPausedAutomationActive)
        {
            mUiThreadInvoker.ScheduleInvoke(() => FittingModels.Clear());
        }

        // IsDebuggerPaused does not depend on the active designer, so only the two
        // designer-dependent properties are raised here.
        RaisePropertyChanged(nameof(IsPausedAutomationActive));
        RaisePropertyChanged(nameof(AutomationValuesNoDataInformation));
    }
}
