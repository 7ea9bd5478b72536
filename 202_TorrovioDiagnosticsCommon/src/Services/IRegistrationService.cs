using System.Reflection;
using Torrovio.Shared;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Provides methods for registering services and managing dependency injection.
/// Handles the initialization and registration of various diagnostic services within the application.
/// </summary>
public interface IRegistrationService
{
    /// <summary>
    /// Gets the dependency injection container managing all registered services.
    /// </summary>
    IDIContainer Container { get; }

    /// <summary>
    /// Registers core startup services using command-line arguments.
    /// Initializes the container, registers startup services, and loads diagnostic services.
    /// </summary>
    /// <param name="arguments">
    /// Command-line arguments used to determine which diagnostic services to load.
    /// A null array value implies running in application mode.
    /// </param>
    void RegisterStartupServices(string[] arguments);

    /// <summary>
    /// Registers required services and their dependencies from the specified assemblies.
    /// Searches for all non-abstract types implementing <see cref="IRequiredService"/> and registers them.
    /// </summary>
    /// <param name="assemblies">Assemblies to search for required services.</param>
    void RegisterRequiredServices(params Assembly[] assemblies);

    /// <summary>
    /// Registers UI components for the specified assemblies.
    /// Discovers types with <see cref="UiAttribute"/> and registers them as navigation and view services.
    /// </summary>
    /// <param name="assemblies">Assemblies to search for UI components.</param>
    void RegisterUI(params Assembly[] assemblies);

    /// <summary>
    /// Creates and initializes monitor services for all registered diagnostic services.
    /// </summary>
    void CreateMonitorServices();
}
