namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Represents startup events
    /// </summary>
    public interface IStartupEvents
    {
        /// <summary>Notifies the loaded.</summary>
        void NotifyLoaded();
    }
}
