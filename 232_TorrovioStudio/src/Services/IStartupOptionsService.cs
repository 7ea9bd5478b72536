namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Initializes application shell options
    /// </summary>
    public interface IStartupOptionsService
    {
        /// <summary>
        /// Opens the designer for options
        /// option to open designer on startup
        /// </summary>
        void Initialize();
    }
}
