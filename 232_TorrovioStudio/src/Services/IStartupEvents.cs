namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Startup events aggregated by StartupService
    /// </summary>
    public interface IStartupEvents
    {
        /// <summary>
        /// Nofities loaded workspace
        /// </summary>
        void NotifyLoaded();
    }
}
