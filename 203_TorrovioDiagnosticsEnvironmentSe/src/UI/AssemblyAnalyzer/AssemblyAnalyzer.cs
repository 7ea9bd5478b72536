using Torrovio.Diagnostics.Common.Services.Utilities.Environment;
using Torrovio.Diagnostics.Common.Startup.Services;
using System;
using System.Windows.Controls;

namespace Torrovio.Diagnostics.EnvironmentService.UI.AssemblyAnalyzer;

/// <summary>
/// The Assembly Analyzer utility: finds the processes Torrovio is injected into and checks where their Torrovio
/// modules were loaded from (<see cref="AssemblyView"/>, shown with the AssemblyViewModel).
/// </summary>
public class AssemblyAnalyzer : IAssemblyAnalyzerUtility
{
    private readonly IFileLoggerService mFileLoggerService;

    public AssemblyAnalyzer(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
        View = new AssemblyView();
    }

    public UserControl View { get; }

    public void Initialize()
    {
        mFileLoggerService.Debug($"Initializing the {nameof(AssemblyAnalyzer)}", LogCategories.AssemblyAnalyzer);
    }

    public void ProcessCommandLine(string[] args)
    {
        throw new NotImplementedException($"{nameof(AssemblyAnalyzer)} does not support command line");
    }
}
