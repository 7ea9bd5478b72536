namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Provides access to registered services and their metadata.
/// Manages discovery and retrieval of service information from the DI container.
/// </summary>
public interface IServiceInfoContainer
{
    /// <summary>
    /// Gets all service info instances registered in the container.
    /// </summary>
    /// <returns>Enumerable of available service infos.</returns>
    IEnumerable<IServiceInfo> GetServiceInfos();

    /// <summary>
    /// Gets a diagnostics service instance by its type.
    /// </summary>
    /// <param name="diagnosticsServiceTpe">Diagnostics service type.</param>
    /// <returns>Diagnostics service instance or null.</returns>
    IDiagnosticsService GetDiagnosticsService(Type diagnosticsServiceTpe);
}
