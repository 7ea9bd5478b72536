/*
 * Supplies the monitor screen as a process monitor utility: the constructor builds a navigation
 * view holding a debugger setup page followed by a debugger status page and exposes its control as
 * View. Initialize only writes a debug log entry.
 */
using Torrovio.Diagnostics.Common.Services.Utilities.Process;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.Common.UI.Navigation;
using System;
using System.Windows.Controls;

namespace Torrovio.Diagnostics.ProcessService.UI.Monitor;

public class MonitorView : IProcessMonitorUtility
{
    private readonly IFileLoggerService mFileLoggerService;

    public MonitorView(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
        View = new NavigationView.Builder()
            .AddNavView(new DebuggerSetupView())
            .AddNavView(new DebuggerStatusView())
            .Build()
            .View;
    }

    public UserControl View { get; }

    public void Initialize()
    {
        mFileLoggerService.Debug($"Initializing the {nameof(MonitorView)}", LogCategories.Monitor);
    }

    public void ProcessCommandLine(string[] args)
    {
        // Always throws; this view has no command-line mode.
        throw new NotImplementedException($"{nameof(MonitorView)} does not support command line");
    }
}
