/*
 * Groups one process's name with the modules found in it, split into two lists, and a list of
 * per-module results. ModuleAnalysisResult records a module's name and path and whether it was
 * judged valid.
 */
using System.Diagnostics.CodeAnalysis;
using Torrovio.Diagnostics.Common;

namespace Torrovio.Diagnostics.EnvironmentService.DataModels;

public class ProcessAnalysis
{
    public string ProcessName { get; set; }

    /// <summary>
    /// RaltaRix Modules
    /// </summary>
    public List<Module> RaltaRixModules { get; } = [];
    /// <summary>
    /// Modules Added by the Torrovio Runtime
    /// </summary>
    public List<Module> TorrovioModules { get; } = [];
    public List<ModuleAnalysisResult> AnalysisResults { get; set; } = [];

    public ProcessAnalysis(string processName)
    {
        ProcessName = processName;
    }
}

[ExcludeFromCodeCoverage]
public struct ModuleAnalysisResult
{
    public string ModuleName { get; set; }
    public bool Valid { get; set; }
    public string ModulePath { get; set; }
}
