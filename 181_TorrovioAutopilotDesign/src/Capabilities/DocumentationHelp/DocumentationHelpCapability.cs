/*
 * Two capabilities work together to answer documentation questions. The history capability
 * registers for two Buddy view-model messages, shows the Buddy control and waits for a question.
 * If one arrives, it runs the documentation help capability with that question as InitialPrompt.
 * That capability queries the response generation service with a cancellable token and reports an
 * error or a missing answer. A real answer is saved through the history manager on the UI thread
 * and then shown with its references. The message handlers are removed in finally, so they never
 * outlive a single execution.
 */
using System.Threading;
using Torrovio.AI.Design.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.DocumentationHelp;

/// <inheritdoc />
[Service(typeof(IDocumentationHelpCapability), ServiceType.Capability, ExecuteFor = SupportedContainers.All)]
public class DocumentationHelpCapability : BaseCapability, IDocumentationHelpCapability
{
   private readonly IBuddyResponseGenerationService mBuddyResponseGenerationService;
   private readonly IBuddyHistoryManagerService mBuddyHistoryManagerService;
   private readonly IUIThreadInvoker mUIThreadInvoker;
   /// <summary>
   /// Exists only while Execute runs and is reset to null afterwards. A later Cancel therefore just
   /// falls through to the base class.
   /// </summary>
   private CancellationTokenSource mCancellationTokenSource;

   /// <inheritdoc />
   public DocumentationHelpCapability(IDIProvider diProvider, IBuddyResponseGenerationService buddyResponseGenerationService, IBuddyHistoryManagerService buddyHistoryManagerService, IUIThreadInvoker uiThreadInvoker)
       : base(diProvider)
   {
      mBuddyResponseGenerationService = buddyResponseGenerationService;
      mBuddyHistoryManagerService = buddyHistoryManagerService;
      mUIThreadInvoker = uiThreadInvoker;
   }

   /// <inheritdoc />
   public override void Execute()
   {
      AutopilotController.ShowIndicator("Looking up Doc help");
      mCancellationTokenSource = new CancellationTokenSource();
      try
      {
         var response = mBuddyResponseGenerationService.GetResponseData(InitialPrompt, mCancellationTokenSource.Token, out string error);

         // Checked before the error text so that a cancelled request ends silently rather than
         // reporting a failure.
         if (IsCanceled)
         {
            return;
         }

         if (!string.IsNullOrEmpty(error))
         {
            AutopilotController.AddResponse("Doc help could not process your request. Check the log for more details.");
            return;
         }

         if (response == null)
         {
            AutopilotController.AddResponse("Doc help cannot answer that right now.");
            return;
         }

         // The answer is saved on the UI thread before it is added to the chat.
         mUIThreadInvoker.Invoke(() =>
         {
            mBuddyHistoryManagerService.SaveResponse(response);
         });
         AutopilotController.AddResponse(response.Answer, response.References);
      }
      finally
      {
         mCancellationTokenSource.Dispose();
         mCancellationTokenSource = null;
      }
   }

   /// <inheritdoc />
   public override void Cancel()
   {
      // Null-conditional because Cancel may arrive before Execute creates the source, or after
      // finally has cleared it.
      mCancellationTokenSource?.Cancel();
      base.Cancel();
   }
}

/// <inheritdoc />
[Service(typeof(IDocumentationHelpHistoryCapability), ServiceType.Capability, ExecuteFor = SupportedContainers.All)]
public class DocumentationHelpHistoryCapability : BaseCapability, IDocumentationHelpHistoryCapability
{
   private readonly IEventAggregator mEventAggregator;
   /// <summary>
   /// Set by Cancel, including when the closed-message handler calls Cancel. Execute uses it to
   /// tell a dismissed input apart from a submitted one.
   /// </summary>
   private bool mUserInputCanceled;

   /// <inheritdoc />
   public DocumentationHelpHistoryCapability(IDIProvider diProvider, IEventAggregator eventAggregator)
       : base(diProvider)
   {
      mEventAggregator = eventAggregator;
   }

   /// <inheritdoc />
   public override void Execute()
   {
      mEventAggregator.RegisterHandler<Torrovio.Design.Messages.BuddyViewModelClosedMessage>(BuddyViewModelClosedHandler);
      mEventAggregator.RegisterHandler<Torrovio.Design.Messages.BuddyViewModelExampleMessage>(BuddyViewModelExampleHandler);
      try
      {
         AutopilotController.ClearSuggestions();

         AutopilotController.AddControl<IBuddyControl>();
         AutopilotController.EnableUserInput("Enter your question");
         string prompt = AutopilotController.GetUserInput(string.Empty);

         // Stops on cancel, on a closed view, or when no text was entered. The handlers are still
         // unregistered by finally.
         if (mUserInputCanceled || IsCanceled || string.IsNullOrEmpty(prompt))
         {
            return;
         }
         AutopilotController.SetUserPrompt(string.Empty);

         // Passes the question on by setting InitialPrompt in the delegate given to
         // ExecuteCapability.
         this.ExecuteCapability<IDocumentationHelpCapability>(capability => capability.InitialPrompt = prompt);

      }
      finally
      {
         mEventAggregator.UnregisterHandler<Torrovio.Design.Messages.BuddyViewModelClosedMessage>(BuddyViewModelClosedHandler);
         mEventAggregator.UnregisterHandler<Torrovio.Design.Messages.BuddyViewModelExampleMessage>(BuddyViewModelExampleHandler);
      }
   }

   /// <inheritdoc />
   public override void Cancel()
   {
      mUserInputCanceled = true;
      AutopilotController.DeleteLastResponse();
      AutopilotController.CancelUserInput();
      base.Cancel();
   }

   private void BuddyViewModelClosedHandler(Torrovio.Design.Messages.BuddyViewModelClosedMessage message)
   {
      // A non-blank closing message is shown as a response and the prompt box is cleared. Either
      // way the capability is then cancelled, which also cancels the pending user input.
      if (!string.IsNullOrWhiteSpace(message.Message))
      {
         AutopilotController.AddResponse(message.Message);
         AutopilotController.SetUserPrompt(string.Empty);
      }

      Cancel();
   }

   private void BuddyViewModelExampleHandler(Torrovio.Design.Messages.BuddyViewModelExampleMessage message)
   {
      // Copies the example's text into the user prompt.
      AutopilotController.SetUserPrompt(message.Message);
   }
}
