/*
 * Supplies the performance screen as a process performance utility, exposing a single
 * ProcessMetricsView as View; Initialize only logs, and ProcessCommandLine always throws, since no
 * command-line mode exists.
 */
using Torrovio.Diagnostics.Common.Services.Utilities.Process;
using Torrovio.Diagnostics.Common.Startup.Services;
using System;
using System.Windows.Controls;

namespace Torrovio.Diagnostics.ProcessService.UI.Performance;

public class PerformanceView : IProcessPerformanceUtility
{
    private readonly IFileLoggerService mFileLoggerService;

    public PerformanceView(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
        // Created once in the constructor, so every read of View returns the same control.
        View = new ProcessMetricsView();
    }

    public UserControl View { get; }

    public void Initialize()
    {
        mFileLoggerService.Debug($"Initializing the {nameof(PerformanceView)}", LogCategories.Performance);
    }

    public void ProcessCommandLine(string[] args)
    {
        throw new NotImplementedException($"{nameof(PerformanceView)} does not support command line");
    }
}
