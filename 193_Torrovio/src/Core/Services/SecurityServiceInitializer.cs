/*
 * Wires the secure data store into the dependency container at startup. Initialize registers a
 * singleton factory that builds SecureDataStoreService with a logger routed to the Diagnostic
 * trace methods. It then passes the container to RpaCredentialsHelper.
 */
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Security;
using RaltaRix.Server;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Core.AssemblyServices;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services;

/// <summary>
/// Implementation of <see cref="ISecurityServiceInitializer"/>.
/// </summary>
[Service(typeof(ISecurityServiceInitializer), ServiceType.Default, SupportedContainers.Studio | SupportedContainers.Runtime | SupportedContainers.ScriptRunner)]
public class SecurityServiceInitializer : ISecurityServiceInitializer, IStartupInitialization
{
    #region Fields
    /// <summary><see cref="IDIContainer"/>.</summary>
    private readonly IDIContainer mDiContainer;
    #endregion

    #region Ctors
    /// <summary>
    /// Initializes a new instance of the <see cref="SecurityServiceInitializer"/> class.
    /// </summary>
    /// <param name="diContainer"><see cref="IDIContainer"/>.</param>
    public SecurityServiceInitializer(IDIContainer diContainer)
    {
        mDiContainer = diContainer;
    }
    #endregion

    #region ISecurityServiceInitializer
    /// <inheritdoc/>
    public void Initialize()
    {
        // The error, warning, info and verbose traces and exception publishing each map to the
        // matching Diagnostic member.
        mDiContainer.AddSingleton<ISecureDataStoreService>(() => new SecureDataStoreService(new SecureDataStoreLogger(
                        Diagnostic.TraceError,
                        Diagnostic.TraceWarning,
                        Diagnostic.TraceInfo,
                        Diagnostic.TraceVerbose,
                        Diagnostic.PublishException)));

        // Runs after the registration, so the container it receives already holds the
        // ISecureDataStoreService entry.
        RpaCredentialsHelper.Initialize(mDiContainer);
    }
    #endregion
}
