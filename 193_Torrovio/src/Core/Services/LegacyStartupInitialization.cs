/*
 * Runs the one-time startup of the legacy server stack for the injected container, in a fixed
 * order. Configuration file settings come first, then the server helper, then authentication
 * service registration, and finally the connection manager.
 */
namespace Torrovio.Core.Services
{
    using RaltaRix;
    using global::RaltaRix.Configuration;
    using global::RaltaRix.Server;
    using Torrovio.Authentication.Services;
    using Torrovio.Shared;

    /// <summary>
    /// Defines the startup initialization service.
    /// </summary>
    [Service(typeof(ILegacyStartupInitialization), ServiceType.Global, SupportedContainers.RuntimeBuilderContainer | SupportedContainers.StandardComponentClassLoadContainer | SupportedContainers.RuntimeContainer | SupportedContainers.DesignerContainer | SupportedContainers.Studio)]
    public class LegacyStartupInitialization : ILegacyStartupInitialization
    {
        private readonly IDIContainer mDIContainer;

        private bool mInitialized;

        public LegacyStartupInitialization(IDIContainer diContainer)
        {
            mDIContainer = diContainer;
        }

        public void Initialize()
        {
            // After a successful run, later calls return at once, so the steps run at most once
            // per instance.
            if (mInitialized)
            {
                return;
            }

            ConfigurationFileSettings.Initialize(mDIContainer);

            RaltaRixServerHelper.Initialize(mDIContainer);

            // A fresh registration object loads the authentication services into the same
            // container that the earlier steps were given.
            AuthenticationRegistrationService registrationService = new AuthenticationRegistrationService();
            registrationService.LoadContainerServices(mDIContainer);

            // Create the connection manager service.
            RaltaRixServerHelper.CreateConnectionManagerService();
            // The flag is set only after every step has finished, so if one step throws, the next
            // call starts again from the first step.
            mInitialized = true;
        }
    }
}
