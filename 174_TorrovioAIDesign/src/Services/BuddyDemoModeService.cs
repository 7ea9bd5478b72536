/*
 * Answers a chat question from recorded question and answer pairs instead of a server. After a
 * fixed pause, it reloads the configuration. It then loads either the history or the configured
 * demo source file, and returns the first entry whose question matches ignoring case. When nothing
 * matches, it returns a new entry holding a stock reply. Loading errors come back through the
 * error out parameter with a null result. The cancellation overload just delegates and ignores its
 * token. Dispose releases the pause event, after which GetResponseData must not be called.
 */
namespace Torrovio.AI.Design.Services
{
    using Torrovio.AI.Design.Models;
    using Torrovio.RaltaRix;
    using Torrovio.Shared;
    using System;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Services that given a command and query returns the json dataset
    /// </summary>
    [Service(typeof(IBuddyDemoModeService), ServiceType.Singleton, SupportedContainers.StudioCommand)]
    public class BuddyDemoModeService : IBuddyDemoModeService, IBuddyResponseGenerationService, IDisposable
    {
        /// <summary>
        /// Returned as the Answer of a synthesized entry, not as an error.
        /// </summary>
        private const string NORESPONSE_MESSAGE = "I don't know the answer based on the available information.";
        /// <summary>
        /// Set as the error when demo mode reads from a source but none is configured.
        /// </summary>
        private const string NOSOURCE_MESSAGE = "Cannot find the source file at the location that you configured.";
        /// <summary>
        /// Milliseconds passed to the pause event's Wait.
        /// </summary>
        private const int WAIT_TIME = 3000;
        private readonly IBuddyConfigService mBuddyConfigService;
        private readonly IBuddyHistoryLoaderService mBuddyHistoryLoaderService;
        /// <summary>
        /// Overwritten on every call and read only later in the same call.
        /// </summary>
        private BuddyHistoryModel mBuddyHistoryModel;
        /// <summary>
        /// Created unset, and this class never sets it, so Wait pauses the caller for up to
        /// WAIT_TIME.
        /// </summary>
        private ISyncEvent mPauseEvent;

        /// <summary>
        /// Initializes a new instance of the <see cref="BuddyDemoModeService" /> class
        /// </summary>
        /// <param name="buddyConfigService">The Buddy Code Generation configuration service</param>
        /// <param name="buddyHistoryLoaderService">The service that loads the Buddy History</param>
        /// <param name="syncEventFactory">The synchronization event factory.</param>
        public BuddyDemoModeService(IBuddyConfigService buddyConfigService, IBuddyHistoryLoaderService buddyHistoryLoaderService, ISyncEventFactory syncEventFactory)
        {
            this.mBuddyConfigService = buddyConfigService;
            this.mBuddyHistoryLoaderService = buddyHistoryLoaderService;
            this.mPauseEvent = syncEventFactory.CreateManualResetEvent(false);
        }

        /// <summary>
        /// Returns a BuddyResponseDataModel for the support human chat question (which the datamodel contains the Answer)
        /// </summary>
        /// <param name="question">The support human chat question</param>
        /// <param name="error">The operation error</param>
        /// <returns>The requested BuddyResponseDataModel</returns>
        public BuddyResponseDataModel GetResponseData(string question, out string error)
        {
            // Whitespace-only questions are also rejected with ArgumentNullException.
            if (string.IsNullOrWhiteSpace(question))
            {
                throw new ArgumentNullException(nameof(question));
            }

            error = null;

            // For demo purpose delay the answer
            this.mPauseEvent.Wait(WAIT_TIME);

            // Retrieve Buddy Demo Mode History model
            var configModel = this.mBuddyConfigService.GetConfigModel();
            // UseHistoryAsSource picks the chat history. Otherwise the configured source path is
            // loaded.
            if (configModel.DemoModeConfigModel.UseHistoryAsSource)
            {
                this.mBuddyHistoryModel = this.mBuddyHistoryLoaderService.GetHistoryModel();
            }
            else
            {
                // An empty source path is reported without calling the loader.
                if (string.IsNullOrWhiteSpace(configModel.DemoModeConfigModel.Source))
                {
                    error = NOSOURCE_MESSAGE;
                    return null;
                }

                this.mBuddyHistoryModel = this.mBuddyHistoryLoaderService.GetDemoModeSourceModel(configModel.DemoModeConfigModel.Source, out error);
            }

            // If Buddy History model loaded with errors
            if (!string.IsNullOrWhiteSpace(error) || this.mBuddyHistoryModel == null)
            {
                return null;
            }

            var response = this.mBuddyHistoryModel.Responses.FirstOrDefault(response => string.Compare(response.Question, question, StringComparison.OrdinalIgnoreCase) == 0);

            if (response == null)
            {
                response = new BuddyResponseDataModel()
                {
                    Question = question,
                    Answer = NORESPONSE_MESSAGE
                };
            }

            return response;
        }

        /// <summary>
        /// Returns a BuddyResponseDataModel for the support human chat question (which the datamodel contains the Answer)
        /// </summary>
        /// <param name="question">The support human chat question</param>
        /// <param name="cancellationToken">TThe token to monitor for cancellation requests.</param>
        /// <param name="error">The operation error</param>
        /// <returns>The requested BuddyResponseDataModel</returns>
        public BuddyResponseDataModel GetResponseData(string question, CancellationToken cancellationToken, out string error)
        {
            // The token is not passed on, so the call blocks for the full wait even after
            // cancellation.
            return this.GetResponseData(question, out error);
        }

        /// <summary>
        /// Disposes IBuddyDemoModeService instance
        /// </summary>
        public void Dispose()
        {
            if (this.mPauseEvent != null)
            {
                this.mPauseEvent.Dispose();
                // Nulling the field makes a second Dispose a no-op.
                this.mPauseEvent = null;
            }
        }
    }
}
