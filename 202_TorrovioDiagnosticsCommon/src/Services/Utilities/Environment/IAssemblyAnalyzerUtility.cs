namespace Torrovio.Diagnostics.Common.Services.Utilities.Environment;

/// <summary>
/// The environment service's analyzer of the Torrovio assemblies loaded in injected processes.
/// </summary>
public interface IAssemblyAnalyzerUtility : IDiagnosticsUtility
{
}
