namespace Torrovio.Diagnostics.Common.Services.Utilities.Environment;

/// <summary>
/// The environment service's analyzer of the installed Torrovio products, their environment variables and cache folders.
/// </summary>
public interface IImageAnalyzerUtility : IDiagnosticsUtility
{
}
