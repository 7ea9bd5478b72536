namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// The environment diagnostics service.
/// </summary>
public interface IEnvironmentService : IDiagnosticsService
{
}
