namespace Torrovio.Diagnostics.Common.Services.Utilities.Process;

/// <summary>
/// The process service's wizard that collects the dumps and logs of a problem to report.
/// </summary>
public interface IReportProblemUtility : IDiagnosticsUtility
{
}
