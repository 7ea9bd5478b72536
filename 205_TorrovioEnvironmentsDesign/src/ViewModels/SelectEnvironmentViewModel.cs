using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RaltaRix.Design;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Environments.Design.ViewModels;

/// <summary>
/// Represents a view model for choosing the active environment: no environment (the default values) or one of the
/// project's environments. The chosen one becomes active and its name is the result.
/// </summary>
[Service(typeof(SelectEnvironmentViewModel))]
public class SelectEnvironmentViewModel : BindableBase, IDialogResultProvider<string>, IDialogInitializer
{
    // the name the active environment service gives while no environment is active
    private const string DEFAULT_ENVIRONMENT = "Default";

    private readonly IEnvironmentOverrideService mEnvironmentOverrideService;
    private readonly IActiveEnvironmentService mActiveEnvironmentService;
    private bool mCloseWindow;
    private EnvironmentInformation mSelectedEnvironment;

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectEnvironmentViewModel"/> class.
    /// </summary>
    /// <param name="commandFactory">Command factory.</param>
    /// <param name="environmentOverrideService">Environment override service.</param>
    /// <param name="activeEnvironmentService">Active environment service.</param>
    public SelectEnvironmentViewModel(ICommandFactory commandFactory, IEnvironmentOverrideService environmentOverrideService,
        IActiveEnvironmentService activeEnvironmentService)
    {
        mEnvironmentOverrideService = environmentOverrideService;
        mActiveEnvironmentService = activeEnvironmentService;

        SelectCommand = commandFactory.CreateCommand(SelectExecute, SelectCanExecute);
        CancelCommand = commandFactory.CreateCommand(CancelExecute);
    }

    /// <summary>
    /// Gets or sets result: the name of the chosen environment.
    /// </summary>
    public string Result { get; set; }

    /// <summary>
    /// Gets select command.
    /// </summary>
    public ICommand SelectCommand { get; }

    /// <summary>
    /// Gets cancel command.
    /// </summary>
    public ICommand CancelCommand { get; }

    /// <summary>
    /// Gets the environments to choose from, the default (no environment) first.
    /// </summary>
    public ObservableCollection<EnvironmentInformation> Environments { get; } = new();

    /// <summary>
    /// Gets or sets the environment chosen.
    /// </summary>
    public EnvironmentInformation SelectedEnvironment
    {
        get => mSelectedEnvironment;
        set
        {
            mSelectedEnvironment = value;
            RaisePropertyChanged(nameof(SelectedEnvironment));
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
    /// Lists the environments and selects the active one.
    /// </summary>
    /// <param name="arguments">Not used.</param>
    public void InitializeDialog(object arguments = null)
    {
        Environments.Add(new EnvironmentInformation { Id = ComponentIdentity.Empty, Name = DEFAULT_ENVIRONMENT });
        foreach (var environment in mEnvironmentOverrideService.GetEnvironments())
        {
            Environments.Add(environment);
        }

        var active = mActiveEnvironmentService.GetActiveEnvironment();
        SelectedEnvironment = Environments.FirstOrDefault(e => e.Id == active) ?? Environments[0];
    }

    /// <summary>
    /// Makes the selected environment the active one and closes the window.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void SelectExecute(object obj)
    {
        mActiveEnvironmentService.SetActiveEnvironment(SelectedEnvironment.Id);
        Result = SelectedEnvironment.Name;
        CloseWindow = true;
    }

    /// <summary>
    /// Determines whether select command can execute.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    /// <returns>Flag value indicating whether an environment is selected.</returns>
    protected internal bool SelectCanExecute(object obj) => SelectedEnvironment != null;

    /// <summary>
    /// Closes the window without choosing.
    /// </summary>
    /// <param name="obj">Object from mvvm command.</param>
    protected internal void CancelExecute(object obj)
    {
        CloseWindow = true;
    }
}
