using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Autopilot.Design.ViewModels
{
    /// <summary>
    /// The view model of the autopilot's chat (<see cref="Views.AutopilotChatControl"/>): once the control service
    /// initializes it, it is the UI the autopilot controller forwards to. A typed request goes to the chat service,
    /// which runs the capability it names; the capabilities' questions (asked on the task runner's thread) wait
    /// here for the user's text or button, and are released by <see cref="CancelUserInput"/>.
    /// </summary>
    public class AutopilotChatViewModel : BindableBase, IControlInitializer, IAutopilotUIService
    {
        private const string AUTOPILOT = "Autopilot";
        private const string USER = "You";

        private readonly ICommandFactory mCommandFactory;
        private readonly IAutopilotController mAutopilotController;
        private readonly IAutopilotChatService mAutopilotChatService;
        private readonly IControlService mControlService;
        private readonly IUIThreadInvoker mUIThreadInvoker;
        // the waiting question's answer: the typed text, the index of a button, or null once canceled
        private TaskCompletionSource<object> mAnswer;
        private AIChatMessageModel mControlMessage;
        private string mUserPrompt;
        private string mWatermark;
        private string mIndicator;
        private bool mIsInputEnabled = true;

        public AutopilotChatViewModel(ICommandFactory commandFactory, IAutopilotController autopilotController,
            IAutopilotChatService autopilotChatService, IControlService controlService, IUIThreadInvoker uiThreadInvoker)
        {
            mCommandFactory = commandFactory;
            mAutopilotController = autopilotController;
            mAutopilotChatService = autopilotChatService;
            mControlService = controlService;
            mUIThreadInvoker = uiThreadInvoker;
            SendCommand = commandFactory.CreateCommand(SendExecute);
        }

        public ObservableCollection<AIChatMessageModel> Messages { get; } = new ObservableCollection<AIChatMessageModel>();

        public ObservableCollection<AIChatHistoryButtonModel> Suggestions { get; } = new ObservableCollection<AIChatHistoryButtonModel>();

        public ICommand SendCommand { get; }

        public string UserPrompt
        {
            get => mUserPrompt;
            set => SetProperty(ref mUserPrompt, value);
        }

        public string Watermark
        {
            get => mWatermark;
            set => SetProperty(ref mWatermark, value);
        }

        /// <summary>What the autopilot is doing ("Thinking", "Processing"), or null.</summary>
        public string Indicator
        {
            get => mIndicator;
            set => SetProperty(ref mIndicator, value);
        }

        public bool IsInputEnabled
        {
            get => mIsInputEnabled;
            set => SetProperty(ref mIsInputEnabled, value);
        }

        public void InitializeControl(object arguments = null)
        {
            // an operation the executor reports canceled or refused (an open project required...) gives the input back
            mAutopilotController.CancellationCompleted += (sender, e) => EnableUserInput();
            mAutopilotController.Initialize(this);
        }

        // The typed text answers a waiting GetUserInput, else it is a new request.
        private void SendExecute(object parameter)
        {
            string prompt = UserPrompt;
            if (string.IsNullOrWhiteSpace(prompt))
            {
                return;
            }

            UserPrompt = string.Empty;
            IsInputEnabled = false;
            AddResponse(USER, prompt);
            if (!Answer(prompt))
            {
                mAutopilotChatService.ProcessPrompt(prompt);
            }
        }

        private bool Answer(object answer)
        {
            var waiting = Interlocked.Exchange(ref mAnswer, null);
            waiting?.SetResult(answer);
            return waiting != null;
        }

        // Asks (on the caller's thread, the task runner's) and waits for the answer.
        private object Wait(Action ask)
        {
            var answer = new TaskCompletionSource<object>();
            mAnswer = answer;
            ask();
            return answer.Task.Result;
        }

        private void OnUIThread(Action action) => mUIThreadInvoker.Invoke(action);

        private AutopilotResponse Add(AIChatMessageModel message)
        {
            OnUIThread(() => Messages.Add(message));
            return new AutopilotResponse { ResponseId = message.Id };
        }

        private AIChatMessageModel Find(AutopilotResponse response) => Messages.FirstOrDefault(m => m.Id == response?.ResponseId);

        private AIChatMessageModel AddChoices(string sender, string message, UserChoiceType userChoiceType, IEnumerable<string> buttonCaptions,
            IEnumerable<VerifyAutomationStep> steps)
        {
            var chat = new AIChatMessageModel { Sender = sender, Message = message, UserChoiceType = userChoiceType, Steps = steps };
            foreach (var (caption, index) in buttonCaptions.Select((c, i) => (c, i)))
            {
                chat.Buttons.Add(new AIChatHistoryButtonModel
                {
                    Content = caption,
                    Command = mCommandFactory.CreateCommand(_ =>
                    {
                        if (Answer(index))
                        {
                            AddResponse(USER, caption);
                        }
                    })
                });
            }
            Add(chat);
            return chat;
        }

        #region IAutopilotUIService

        public string GetUserInput(string question)
        {
            return Wait(() =>
            {
                if (!string.IsNullOrEmpty(question))
                {
                    AddResponse(question);
                }
                IsInputEnabled = true;
            }) as string;
        }

        public void CancelUserInput()
        {
            Answer(null);
        }

        public void EnableUserInput()
        {
            EnableUserInput(null);
        }

        /// <summary>The prompt is the input's watermark (none: the default one).</summary>
        public void EnableUserInput(string prompt)
        {
            Watermark = prompt;
            IsInputEnabled = true;
        }

        public void SetUserPrompt(string prompt)
        {
            UserPrompt = prompt;
        }

        public T GetUserChoice<T>(string question, IEnumerable<T> choices, Func<T, string> displayFunction)
        {
            var list = choices.ToList();
            int index = GetUserChoice(question, list.Select(displayFunction).ToArray());
            return index >= 0 ? list[index] : default(T);
        }

        public int GetUserChoice(string question, params string[] choices)
        {
            return GetUserChoice(question, null, UserChoiceType.Message, choices);
        }

        public int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, string[] choices)
        {
            return GetUserChoice(question, steps, UserChoiceType.Message, choices);
        }

        public int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, UserChoiceType userChoiceType, params string[] choices)
        {
            return GetUserChoice(question, steps, null, userChoiceType, choices);
        }

        /// <summary>The index of the button chosen (or run by <see cref="ExecuteUserChoice"/>), -1 once canceled.</summary>
        public int GetUserChoice(string question, IEnumerable<VerifyAutomationStep> steps, IEnumerable<string> choiceNames, UserChoiceType userChoiceType, params string[] choices)
        {
            AIChatMessageModel message = null;
            object answer = Wait(() => message = AddChoices(AUTOPILOT, question, userChoiceType, choices, steps));
            OnUIThread(message.Buttons.Clear);
            return answer as int? ?? -1;
        }

        public void AddSuggestions(IEnumerable<IAutopilotSuggestion> suggestions)
        {
            // the suggestion manager gives every suggestion of the present state: they replace those shown
            OnUIThread(() =>
            {
                Suggestions.Clear();
                foreach (var suggestion in suggestions)
                {
                    Suggestions.Add(new AIChatHistoryButtonModel { Content = suggestion.SuggestionText, Command = mCommandFactory.CreateCommand(_ => suggestion.Action()) });
                }
            });
        }

        public void ClearSuggestions()
        {
            OnUIThread(Suggestions.Clear);
        }

        public AutopilotResponse AddResponse(string response)
        {
            return AddResponse(AUTOPILOT, response);
        }

        public AutopilotResponse AddResponse(string sender, string response)
        {
            return Add(new AIChatMessageModel { Sender = sender, Message = response });
        }

        public AutopilotResponse AddResponse(string response, IEnumerable<BuddyResponseReferenceModel> references)
        {
            return Add(new AIChatMessageModel { Sender = AUTOPILOT, Message = response, References = references });
        }

        /// <summary>Adds the message as a line of the response, or as a response of its own where there is none.</summary>
        public void AddResponse(AutopilotResponse response, string message)
        {
            OnUIThread(() =>
            {
                var chat = Find(response);
                if (chat == null)
                {
                    AddResponse(message);
                    return;
                }
                chat.Message += "\n" + message;
            });
        }

        public AutopilotResponse ShowResponse(string response)
        {
            return AddResponse(response);
        }

        public void RemoveResponse(AutopilotResponse response)
        {
            OnUIThread(() => Messages.Remove(Find(response)));
        }

        public void DeleteLastResponse()
        {
            OnUIThread(() =>
            {
                if (Messages.Count > 0)
                {
                    Messages.RemoveAt(Messages.Count - 1);
                }
            });
        }

        public void UpdateResponse(AutopilotResponse response, string message)
        {
            OnUIThread(() =>
            {
                var chat = Find(response);
                if (chat != null)
                {
                    chat.Message = message;
                }
            });
        }

        public void AddButtons(string sender, string message, UserChoiceType userChoiceType, IEnumerable<string> buttonCaptions, IEnumerable<VerifyAutomationStep> steps)
        {
            AddChoices(sender, message, userChoiceType, buttonCaptions, steps);
        }

        public void AddButtons(string sender, string message, UserChoiceType userChoiceType, IEnumerable<string> buttonCaptions, IEnumerable<string> buttonSelectedCaptions, IEnumerable<VerifyAutomationStep> steps)
        {
            AddChoices(sender, message, userChoiceType, buttonCaptions, steps);
        }

        /// <summary>The control (made on the UI thread) takes the place of the one shown before.</summary>
        public void AddControl<T>(object arguments = null)
        {
            OnUIThread(() =>
            {
                Messages.Remove(mControlMessage);
                mControlMessage = new AIChatMessageModel { Sender = AUTOPILOT, Control = mControlService.GetControl<T>(arguments) };
                Messages.Add(mControlMessage);
            });
        }

        public bool GetConfirmation(string question)
        {
            return GetUserChoice(question, "Yes", "No") == 0;
        }

        public void ShowIndicator(string message)
        {
            Indicator = message;
        }

        public void ClearIndicator()
        {
            Indicator = null;
        }

        public IReadOnlyList<int> GetUserChoices(string question, IEnumerable<SelectionChoice> choices)
        {
            var list = choices.ToList();
            return GetUserChoices(new SelectionChoices { Question = question, Choices = list }).Select(c => list.IndexOf(c)).ToList();
        }

        public IReadOnlyList<T> GetUserChoices<T>(string question, IEnumerable<SelectionChoice<T>> choices)
        {
            return GetUserChoices(new SelectionChoices { Question = question, Choices = choices }).Cast<SelectionChoice<T>>().Select(c => c.Value).ToList();
        }

        /// <summary>
        /// The choices are ticked in the chat (as given, selected or not) and given by the operation's button; none once canceled.
        /// </summary>
        public IReadOnlyList<SelectionChoice> GetUserChoices(SelectionChoices selectionChoices)
        {
            var choices = selectionChoices.Choices.ToList();
            var message = new AIChatMessageModel
            {
                Sender = AUTOPILOT,
                Message = selectionChoices.Question,
                UserChoiceType = UserChoiceType.MultiSelect,
                MultiSelectOperation = selectionChoices.Operation,
                ColumnHeaderText = selectionChoices.ColumnHeaderText ?? selectionChoices.HeaderText
            };
            foreach (var choice in choices)
            {
                message.Buttons.Add(new AIChatHistoryButtonModel
                {
                    Content = choice.Text,
                    IsSelected = choice.IsSelected,
                    HighlightColor = choice.HighlightColor,
                    HighlightTextColor = choice.HighlightTextColor,
                    Type = AIChatHistoryButtonType.Tile
                });
            }
            message.Buttons.Add(new AIChatHistoryButtonModel { Content = selectionChoices.Operation.GetEnumDescription(), Command = mCommandFactory.CreateCommand(_ => Answer(true)) });

            object answer = Wait(() => Add(message));
            var chosen = answer == null ? new List<SelectionChoice>() : choices.Where((c, i) => message.Buttons[i].IsSelected).ToList();
            OnUIThread(message.Buttons.Clear);
            return chosen;
        }

        public void ExecuteUserChoice(int choiceIndex)
        {
            Answer(choiceIndex);
        }

        #endregion
    }
}
