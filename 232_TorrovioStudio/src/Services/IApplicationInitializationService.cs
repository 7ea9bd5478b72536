namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Application initialization service
    /// </summary>
    public interface IApplicationInitializationService
    {
        /// <summary>
        /// Initialize
        /// </summary>
        void Initialize();

        /// <summary>
        /// Notify started
        /// </summary>
        void NotifyStarted();
    }
}
