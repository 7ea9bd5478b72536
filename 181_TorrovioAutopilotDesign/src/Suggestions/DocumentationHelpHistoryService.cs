using Torrovio.RaltaRix;
using Torrovio.Autopilot.Design.Capabilities.DocumentationHelp;
using Torrovio.AI.Design.Services;
using Torrovio.Design.Messages;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions
{
    /// <summary>
    /// This service is used to show the conversation history of documentation help.
    /// This is also a blocking type of service until the user selects an option to close the chat.
    /// </summary>	
    [Service(typeof(IDocumentationHelpHistoryService), ServiceType.TransientPerContainer)]
    public class DocumentationHelpHistoryService : IDocumentationHelpHistoryService
    {
        private readonly IDIProvider mDIProvider;
        private readonly IAutopilotController mAutopilotController;
        private readonly IEventAggregator mEventAggregator;

        private bool mUserInputCanceled;
        private const string WATERMARK_PROMPT = "Enter your question";

        /// <summary>
        /// Constructor method of <see cref="DocumentationHelpHistoryService"/>
        /// </summary>
        /// <param name="diProvider">instance of <see cref="IDIProvider"/> to create dependent instances.</param>
        /// <param name="autopilotController">instance of <see cref="IAutopilotController"/> to enable user input.</param>
        /// <param name="eventAggregator">instance of <see cref="IEventAggregator"/> to register and unregister handlers.</param>
        public DocumentationHelpHistoryService(IDIProvider diProvider, IAutopilotController autopilotController, IEventAggregator eventAggregator)
        {
            mDIProvider = diProvider;
            mAutopilotController = autopilotController;
            mEventAggregator = eventAggregator;
        }

        /// <summary>
        /// Method that triggers the service.
        /// </summary>
        public void ShowDocumentationHelpHistory()
        {
            // Register stream closing because no streaming
            mEventAggregator.RegisterHandler<BuddyViewModelClosedMessage>(BuddyViewModelClosedHandler);
            // Both handlers must be registered before the blocking GetUserInput call, since
            // closing or picking an example happens while that call waits.
            mEventAggregator.RegisterHandler<BuddyViewModelExampleMessage>(BuddyViewModelExampleHandler);

            try
            {
                // We only want to submit the prompt once.  
                mAutopilotController.ClearSuggestions();
                mAutopilotController.AddControl<IBuddyControl>(null);
                mAutopilotController.EnableUserInput(WATERMARK_PROMPT);
                var initialPrompt = mAutopilotController.GetUserInput(string.Empty);

                // mUserInputCanceled is set by CloseDocumentationHelpHistory, so a close during
                // the wait ends the service even if some text came back.
                if (mUserInputCanceled || string.IsNullOrEmpty(initialPrompt))
                {
                    return;
                }

                // Clear user prompt to prepare for confirmation requests.
                mAutopilotController.SetUserPrompt(string.Empty);

                // The capability is resolved per call, so each history session gets its own
                // instance carrying its own InitialPrompt.
                var docCap = mDIProvider.GetInstance<IDocumentationHelpCapability>();
                docCap.InitialPrompt = initialPrompt;
                docCap.Execute();
            }
            finally
            {
                // Unregister the handlers after execution.
                mEventAggregator.UnregisterHandler<BuddyViewModelClosedMessage>(BuddyViewModelClosedHandler);
                // Unregistering in finally keeps a transient instance from handling messages after
                // it returns, including on the early return or an exception.
                mEventAggregator.UnregisterHandler<BuddyViewModelExampleMessage>(BuddyViewModelExampleHandler);
            }
        }

        /// <summary>
        /// Closes the documentation help history chat.
        /// </summary>
        public void CloseDocumentationHelpHistory()
        {
            // The flag is set before CancelUserInput so the waiting ShowDocumentationHelpHistory
            // sees the cancel once GetUserInput returns.
            mUserInputCanceled = true;
            mAutopilotController.DeleteLastResponse();
            mAutopilotController.CancelUserInput();
        }


        /// <summary>
        /// Handler for when the buddy view model is closed.
        /// </summary>
        /// <param name="message">instance of<see cref="BuddyViewModelClosedMessage"/></param>
        protected virtual void BuddyViewModelClosedHandler(BuddyViewModelClosedMessage message)
        {
            // A whitespace-only closing message adds no response; the chat is closed either way.
            if (!string.IsNullOrWhiteSpace(message.Message))
            {
                mAutopilotController.AddResponse(message.Message);
                mAutopilotController.SetUserPrompt(string.Empty);
            }

            CloseDocumentationHelpHistory();
        }

        /// <summary>
        /// Handler for when an example message is selected in the buddy view model.
        /// </summary>
        /// <param name="message">instance of<see cref="BuddyViewModelExampleMessage"/></param>
        protected virtual void BuddyViewModelExampleHandler(BuddyViewModelExampleMessage message)
        {
            // Selecting an example only fills the prompt; the user still submits it through
            // GetUserInput.
            mAutopilotController.SetUserPrompt(message.Message);
        }
    }
}
