namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// The integration diagnostics service.
/// </summary>
public interface IIntegrationService : IDiagnosticsService
{
}
