namespace Torrovio.Studio.Services
{
    /// <summary>An application shell.</summary>
    public interface IApplicationInitializationService
    {
        /// <summary>Initializes the service.</summary>
        void Initialize();

        /// <summary>
        /// To be Used for  all non  UI Service that needs to be executed after the Autopilot is started 
        /// </summary>
        void NotifyStarted();
    }
}
