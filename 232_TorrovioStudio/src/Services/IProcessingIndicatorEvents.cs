namespace Torrovio.Studio.Services
{
    /// <summary>
    /// Subscriber events for showing or hiding active processing indicator
    /// </summary>
    public interface IProcessingIndicatorEvents
    {
        /// <summary>
        /// Nofity that the processing indicator is to be in processing status
        /// </summary>
        /// <param name="message">Message to display</param>
        /// <param name="showIndicator">Whether to show the processing indicator</param>
        void NotifyStatusChanged(string message, bool showIndicator);

        /// <summary>
        /// Notify that the status is to be cleared 
        /// </summary>
        void NotifyStatusClear();
    }
}
