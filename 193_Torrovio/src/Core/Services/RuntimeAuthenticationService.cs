/*
 * Exposes the stored user name to callers in plain text while the runtime settings keep it
 * protected. Reads unprotect the value held by IRuntimeSettingsProvider, and writes protect the
 * value before storing it. The constructor initializes the provider so that its settings are
 * loaded before the first access.
 */
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Implementation of <see cref="IAuthenticationService"/> which stores the authentication data for the Runtime.
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(IAuthenticationService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.Studio)]
    public class RuntimeAuthenticationService:IAuthenticationService
    {
        private readonly IRuntimeSettingsProvider mRuntimeSettingsProvider;
        private readonly IDataProtectionService mDataProtectionService;

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeAuthenticationService"/> class.
        /// </summary>
        /// <param name="runtimeSettingsProvider"><see cref="IRuntimeSettingsProvider"/>.</param>
        /// <param name="dataProtectionService"><see cref="IDataProtectionService"/>.</param>
        public RuntimeAuthenticationService(IRuntimeSettingsProvider runtimeSettingsProvider, IDataProtectionService dataProtectionService)
        {
            
            mRuntimeSettingsProvider = runtimeSettingsProvider;
            // The provider's settings are read once (its Initialize is guarded): the load may ask for the user name first.
            mRuntimeSettingsProvider.Initialize();
            mDataProtectionService = dataProtectionService;
        }

        #region IAuthenticationService
        /// <inheritdoc/>
        public string UserName
        {
            // The stored value passes through Unprotect on every read; nothing is cached here.
            get => mDataProtectionService.Unprotect(mRuntimeSettingsProvider.UserName, true);
            // Assigning goes through the provider's setter, which also saves the settings.
            set => mRuntimeSettingsProvider.UserName = mDataProtectionService.Protect(value, true);
        }

        #endregion
    }
}
