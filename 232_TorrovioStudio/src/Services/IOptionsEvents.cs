namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Options events
    /// </summary>
    public interface IOptionsEvents
    {
        /// <summary>
        /// Nofities option changed
        /// </summary>
        void NotifyChanged();
    }
}
