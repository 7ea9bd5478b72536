/*
 * Passes each GetRuntimeService call straight to the injected IRuntimeService with the same type
 * argument and context id, so results and null handling come entirely from that service.
 */
namespace Torrovio.Design.Services;

using RaltaRix;
using global::RaltaRix.Design;
using Torrovio.RaltaRix;

/// <summary>
/// Provides a bridge to the IRuntimeService in the host.
/// </summary>
[Service(typeof(IRuntimeServiceBridge), ServiceType.Singleton, SupportedContainers.Studio)]
public class RuntimeServiceBridge : IRuntimeServiceBridge
{
    private readonly IRuntimeService mRuntimeService;

    /// <summary>
    /// Constructor for the `RuntimeServiceBridge` class.
    /// </summary>
    /// <param name="runtimeService">Provides access to runtimes and their services loaded in the host process.</param>
    public RuntimeServiceBridge(IRuntimeService runtimeService)
    {
        mRuntimeService = runtimeService;
    }

    /// <summary>
    /// Fetch the service identified by the given request type.
    /// </summary>
    /// <typeparam name="T">The service request type used as the identifier for the service.</typeparam>
    /// <param name="contextId">Optional unique runtime context Id. Only specify if the service needs to be fetched from a specific runtime context.</param>
    /// <returns>An instance of T if a matching runtime service is available, otherwise null.</returns>
    public T GetRuntimeService<T>(string contextId = null)
    {
        // contextId is forwarded unchanged, null included; nothing is cached here, so each call
        // goes back to the runtime service.
        return mRuntimeService.GetRuntimeService<T>(contextId);
    }
}
