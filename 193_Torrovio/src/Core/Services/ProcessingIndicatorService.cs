/*
 * Forwards show and clear requests to the injected processing indicator. Blank messages are
 * rejected first, so the indicator never receives null, empty or whitespace text.
 */
namespace Torrovio.Core.Services
{
    using System.Security.Policy;
    using Torrovio.Core.Shared.Services;
    using RaltaRix;
    using RaltaRix.Services;

    /// <summary>
    /// Defines the processing indicator service.
    /// </summary>
    [Service(typeof(IProcessingIndicatorService), ServiceType.Global, SupportedContainers.RuntimeContainer)]
    public class ProcessingIndicatorService : IProcessingIndicatorService
    {
        private readonly IProcessingIndicator mProcessingIndicator;

        public ProcessingIndicatorService(IProcessingIndicator processingIndicator)
        {
            mProcessingIndicator = processingIndicator;
        }

        #region IProcessingIndicatorService Members

        public void Show(string message)
        {
            // Check the parameters.
            if (string.IsNullOrWhiteSpace(message))
            {
                // Whitespace-only text counts as missing and is reported as ArgumentNullException,
                // even though the string itself is not null.
                throw new System.ArgumentNullException("message");
            }

            mProcessingIndicator.Show(message);
        }

        public void Show(
            string message,
            bool blocking)
        {
            // Check the parameters.
            if (string.IsNullOrWhiteSpace(message))
            {
                throw new System.ArgumentNullException("message");
            }

            // The blocking flag is passed through unchanged, and the indicator decides what it
            // does.
            mProcessingIndicator.Show(message, blocking);
        }

        public void Clear()
        {
            // Clear takes no argument and is forwarded without any check.
            mProcessingIndicator.Clear();
        }

        #endregion
    }
}
