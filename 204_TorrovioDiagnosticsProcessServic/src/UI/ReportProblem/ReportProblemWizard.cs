/*
 * Builds the report-a-problem wizard in its constructor: it forces the shared dump mode to
 * DumpNow, starts automatic process selection inside a progress window, then assembles a process,
 * configuration and output navigation view driven by the shared navigation manager and opens it on
 * the output page. Afterwards only View, a log entry from Initialize and a throwing
 * ProcessCommandLine are exposed.
 */
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services.Utilities.Process;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.Common.UI.Navigation;
using Torrovio.Diagnostics.Common.UI.Progress;
using Torrovio.Diagnostics.ProcessService.Shared;
using Torrovio.Diagnostics.ProcessService.UI.Wizard;
using Torrovio.Diagnostics.ProcessService.ViewModels;
using System;
using System.Windows.Controls;

namespace Torrovio.Diagnostics.ProcessService.UI.ReportProblem;

public class ReportProblemWizard : IReportProblemUtility
{
    private const string CLASS_NAME = nameof(ReportProblemWizard);

    private readonly IFileLoggerService mFileLoggerService;

    public ReportProblemWizard(ISharedViewModelData sharedViewData, INavigationViewManager sharedViewManager, IFileLoggerService fileLoggerService)
    {
        string methodName = CLASS_NAME + ".c'tor";
        mFileLoggerService = fileLoggerService;

        // Written into data shared with the other views, so later steps read DumpNow.
        sharedViewData.DumpMode = DumpMode.DumpNow;
        var outputView = new OutputView();

        var processSelectionView = new ProcessSelectionView();

        // The views are expected to come with their view models already set as DataContext; any
        // other DataContext stops construction with an exception.
        if (processSelectionView.DataContext is not ProcessSelectionViewModel processSelectionViewModel)
        {
            throw new ApplicationException($"{methodName}: LightInject failed to set the ProcessSelectionViewModel on the ProcessSelectionView: {processSelectionView}");
        }

        var processSelectionProgressWindow = new ProgressWindow { Title = "Auto Process Selection" };
        if (processSelectionProgressWindow.DataContext is not IProgressWindowContent processSelectionProgressViewModel)
        {
            throw new ApplicationException($"{methodName}: LightInject failed to set the ProgressViewModel on the ProgressWindow: {processSelectionProgressWindow}");
        }
        processSelectionProgressViewModel.ContentView = processSelectionView;

        // Runs before the navigation view is built, so selection starts as soon as the wizard is
        // constructed.
        processSelectionViewModel.StartProcessSelection(processSelectionProgressWindow);

        INavigationView navView = new NavigationView.Builder()
            .AddNavView(new ProcessView())
            .AddNavView(new ConfigurationView())
            .AddNavView(outputView)
            .UseExternalNavigationControl(sharedViewManager)
            .Build();
        View = navView.View;
        // Opens on the output page instead of the first page added.
        navView.NavigateView(outputView.ViewName);
    }

    public UserControl View { get; }

    public void Initialize()
    {
        mFileLoggerService.Debug($"Initializing the {nameof(ReportProblemWizard)}", LogCategories.DataCollection);
    }

    public void ProcessCommandLine(string[] args)
    {
        throw new NotImplementedException($"{nameof(ReportProblemWizard)} does not support command line");
    }
}
