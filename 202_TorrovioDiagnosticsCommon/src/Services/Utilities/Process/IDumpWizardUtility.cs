namespace Torrovio.Diagnostics.Common.Services.Utilities.Process;

/// <summary>
/// The process service's wizard that captures memory dumps of chosen processes for hang and crash scenarios.
/// </summary>
public interface IDumpWizardUtility : IDiagnosticsUtility
{
}
