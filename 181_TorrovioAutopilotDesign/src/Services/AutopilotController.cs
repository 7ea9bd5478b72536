/*
 * Holds the single chat UI for Autopilot and forwards every UI call to it, while also serving as
 * the hub for opening and cancellation events. Until Initialize receives a UI, every forwarding
 * call does nothing and returns a neutral value. Responses and input come back null, choice
 * indexes 0, confirmations false, and typed choices default(T) or empty lists. Because the
 * controller implements IAutopilotUIService itself, services can call the UI through it without
 * checking whether a window exists. Cancellation is event-only: SendCancellationRequest raises
 * CancellationRequested for listeners such as AutopilotChatService, and
 * NotifyCancellationCompleted reports back whether the user started it.
 */
using System;
using System.Collections.Generic;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAutopilotController), ServiceType = ServiceType.Singleton)]
    public class AutopilotController : IAutopilotController, IAutopilotUIService
    {
        #region Private members

        /// <summary>
        /// Set only by Initialize; while null, all forwarding methods fall back to their defaults.
        /// </summary>
        private IAutopilotUIService mAutopilotUIService;

        #endregion

        #region IAutopilotController implementation

        public event EventHandler Opened;
        public event EventHandler CancellationRequested;
        public event EventHandler<AutopilotCancellationEventArgs> CancellationCompleted;

        public bool IsAutopilotActive
        {
            // True after Initialize was given a non-null UI; calling Initialize with null makes it
            // false again.
            get => mAutopilotUIService != null;
        }

        public void Initialize(IAutopilotUIService autopilotUIService)
        {
            // The UI is stored before Opened fires, so Opened handlers can already call the UI
            // through the controller.
            mAutopilotUIService = autopilotUIService;

            Opened?.Invoke(this, EventArgs.Empty);
        }

        public void SendCancellationRequest()
        {
            // Listeners decide what cancelling means; the controller keeps no cancelled state of
            // its own.
            CancellationRequested?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyCancellationCompleted(bool isUserInitiated)
        {
            // Carries the isUserInitiated flag to listeners inside AutopilotCancellationEventArgs.
            CancellationCompleted?.Invoke(this, new AutopilotCancellationEventArgs(isUserInitiated));
        }
                
        #endregion

        #region IAutopilotUIService implementation

        public string GetUserInput(string question)
        {
            // Returns null when no UI is attached.
            return mAutopilotUIService?.GetUserInput(question);
        }

        public void CancelUserInput()
        {
            mAutopilotUIService?.CancelUserInput();
        }

        public void ExecuteUserChoice(int choiceIndex)
        {
            mAutopilotUIService?.ExecuteUserChoice(choiceIndex);
        }

        public void EnableUserInput()
        {
            mAutopilotUIService?.EnableUserInput();
        }

        public void EnableUserInput(string prompt)
        {
            mAutopilotUIService?.EnableUserInput(prompt);
        }

        public void SetUserPrompt(string prompt)
        {
            mAutopilotUIService?.SetUserPrompt(prompt);
        }

        public T GetUserChoice<T>(string question, IEnumerable<T> choices, Func<T, string> displayFunction)
        {
            // With no UI, value types give their default, for example 0 for int, and reference
            // types give null.
            if (mAutopilotUIService == null)
                return default(T);

            return mAutopilotUIService.GetUserChoice<T>(question, choices, displayFunction);
        }

        public int GetUserChoice(string question, params string[] choices)
        {
            // The null-conditional call yields int?, and ?? 0 turns "no UI" into index 0.
            return mAutopilotUIService?.GetUserChoice(question, choices) ?? 0;
        }

        public int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, string[] choices)
        {
            return mAutopilotUIService?.GetUserChoice(question, steps, choices) ?? 0;
        }

        public int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, UserChoiceType userChoiceType, params string[] choices)
        {
            return mAutopilotUIService?.GetUserChoice(question, steps, userChoiceType, choices) ?? 0;
        }

        public int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, IEnumerable<string> choiceNames, UserChoiceType userChoiceType, params string[] choices)
        {
            return mAutopilotUIService?.GetUserChoice(question, steps, choiceNames, userChoiceType, choices) ?? 0;
        }

        public IReadOnlyList<int> GetUserChoices(string question, IEnumerable<SelectionChoice> choices)
        {
            // Returns an empty list rather than null when no UI is attached, so callers can
            // iterate the result without a null check.
            if (mAutopilotUIService == null)
                return Array.Empty<int>();

            return mAutopilotUIService.GetUserChoices(question, choices);
        }

        public IReadOnlyList<T> GetUserChoices<T>(string question, IEnumerable<SelectionChoice<T>> choices)
        {
            if (mAutopilotUIService == null)
                return Array.Empty<T>();

            return mAutopilotUIService.GetUserChoices(question, choices);
        }

        public IReadOnlyList<SelectionChoice> GetUserChoices(SelectionChoices selectionChoices)
        {
            if (mAutopilotUIService == null)
                return Array.Empty<SelectionChoice>();

            return mAutopilotUIService.GetUserChoices(selectionChoices);
        }

        public void AddSuggestions(IEnumerable<IAutopilotSuggestion> suggestions)
        {
            mAutopilotUIService?.AddSuggestions(suggestions);
        }

        public void ClearSuggestions()
        {
            mAutopilotUIService?.ClearSuggestions();
        }

        public AutopilotResponse AddResponse(string response)
        {
            // Returns null when no UI is attached, so callers that keep the response must allow
            // for null.
            return mAutopilotUIService?.AddResponse(response);
        }

        public AutopilotResponse AddResponse(string sender, string response)
        {
            return mAutopilotUIService?.AddResponse(sender, response);
        }

        public AutopilotResponse AddResponse(string response, IEnumerable<BuddyResponseReferenceModel> references)
        {
            return mAutopilotUIService?.AddResponse(response, references);
        }

        public void AddResponse(AutopilotResponse response, string message)
        {
            mAutopilotUIService?.AddResponse(response, message);
        }

        public AutopilotResponse ShowResponse(string response)
        {
            return mAutopilotUIService?.ShowResponse(response);
        }
        
        public void RemoveResponse(AutopilotResponse response)
        {
            mAutopilotUIService?.RemoveResponse(response);
        }

        public void DeleteLastResponse()
        {
            mAutopilotUIService?.DeleteLastResponse();
        }

        public void UpdateResponse(AutopilotResponse response, string message)
        {
            mAutopilotUIService?.UpdateResponse(response, message);
        }

        public void AddButtons(string sender, string message, UserChoiceType userChoiceType, IEnumerable<string> buttonCaptions, IEnumerable<VerifyAutomationStep> steps)
        {
            mAutopilotUIService?.AddButtons(sender, message, userChoiceType, buttonCaptions, steps);
        }

        public void AddButtons(string sender, string message, UserChoiceType userChoiceType, IEnumerable<string> buttonCaptions, IEnumerable<string> buttonSelectedCaptions, IEnumerable<VerifyAutomationStep> steps)
        {
            mAutopilotUIService?.AddButtons(sender, message, userChoiceType, buttonCaptions, buttonSelectedCaptions, steps);
        }

        public void AddControl<T>(object arguments = default)
        {
            // The type argument and the arguments object are forwarded untouched; the UI decides
            // what control T produces.
            mAutopilotUIService?.AddControl<T>(arguments);
        }

        public bool GetConfirmation(string question)
        {
            // Without a UI the answer is false, so the question counts as not confirmed.
            return mAutopilotUIService?.GetConfirmation(question) ?? false;
        }

        public void ShowIndicator(string message)
        {
            // AutopilotChatService calls ShowIndicator and ClearIndicator to show and clear its
            // thinking indicator around model calls.
            mAutopilotUIService?.ShowIndicator(message);
        }

        public void ClearIndicator()
        {
            mAutopilotUIService?.ClearIndicator();
        }

        #endregion
    }
}
