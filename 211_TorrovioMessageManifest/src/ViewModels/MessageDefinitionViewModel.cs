/*
 * Backs the dialog that creates or edits a single message definition. InitializeDialog must run
 * first: it receives the codes already in use and either an existing definition or null for a new
 * one. SubmitCommand runs Validate, which requires a code that is not blank and not taken, and a
 * message that is not blank. Only when that passes does it publish the edited model as Result and
 * set CloseWindow. TestCommand previews the definition through the manifest service, while
 * CancelCommand closes and leaves Result untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Controls.Services;
using Torrovio.MessageManifest.Models;
using Torrovio.RaltaRix;

namespace Torrovio.MessageManifest.ViewModels
{
    [Service(typeof(MessageDefinitionViewModel), ServiceType.Designer, SupportedContainers.Studio)]
    public class MessageDefinitionViewModel : ModelBindableBase, IDialogResultProvider<MessageDefinitionModel>, IDialogInitializer
    {
        #region [ Fields ]

        private readonly IMessageManifestService mMessageManifestService;
        private MessageDefinitionModel mMessageDefinition;
        private bool mCloseWindow;

        /// <summary>
        /// Code the definition had when editing began, so Validate can let an edited definition
        /// keep its own code without counting it as a duplicate.
        /// </summary>
        protected internal string mOriginalCode;
        /// <summary>
        /// True only when InitializeDialog got no definition as its second argument; Validate then
        /// treats any match in mExistingCodes as a duplicate.
        /// </summary>
        protected internal bool mNewDefinition;

        /// <summary>
        /// Codes already in the manifest, set by InitializeDialog; Validate enumerates it, so it
        /// must be set before a submit.
        /// </summary>
        protected internal IEnumerable<string> mExistingCodes;
        private const string CODE_EXIST = "Code already exists.";
        private const string EMPTY_CODE = "Code is empty";
        private const string EMPTY_MESSAGE = "Message is empty";

        #endregion

        #region [ Constructor ]

        /// <summary>
        /// Sample instance for binding only; no commands or service are created, so every command
        /// property stays null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public MessageDefinitionViewModel()
        {
            MessageDefinition = new MessageDefinitionModel
            {
                Code = "123",
                Caption = "Test Caption",
                IncludeCode = true,
                Message = "Test Message",
            };
        }

        public MessageDefinitionViewModel(ICommandFactory commandFactory, IMessageManifestService messageManifestService)
        {
            mMessageManifestService = messageManifestService;

            // commands
            TextChangedCommand = commandFactory.CreateCommand(TextChangedExecute);
            SubmitCommand = commandFactory.CreateCommand(SubmitExecute);
            // TestCommand is enabled only while TestCanExecute sees a definition with a non-empty
            // code.
            TestCommand = commandFactory.CreateCommand(TestExecute, TestCanExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        #endregion

        #region [ Initializer ]

        /// <summary>
        /// Expects an object[] of exactly two items: [0] the existing codes as
        /// IEnumerable&lt;string&gt;, [1] the definition to edit or null. For example, new object[]
        /// { codes, null } opens a blank new definition.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (arguments is not object[] parameters || parameters.Length != 2)
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type with a length of 2");
            }

            mExistingCodes = parameters[0] as IEnumerable<string>;
            if (mExistingCodes == null)
            {
                throw new ArgumentException($"First argument of {typeof(object[])} expected to be of type {typeof(IEnumerable<string>)}.");
            }

            // Anything that is not a MessageDefinitionModel in the second slot, null included,
            // starts a new definition.
            MessageDefinitionModel model = parameters[1] as MessageDefinitionModel;
            if (model == null)
            {
                mNewDefinition = true;
                MessageDefinition = new MessageDefinitionModel();
                return;
            }

            // The passed model is bound by reference, so dialog edits change that very instance.
            mOriginalCode = model.Code;
            MessageDefinition = model;
        }

        #endregion

        #region [ IDialogResultProvider ]

        public MessageDefinitionModel Result { get; set; }

        #endregion

        #region [ Commands ]

        public ICommand TextChangedCommand { get; }

        public ICommand SubmitCommand { get; }

        public ICommand TestCommand { get; }

        public ICommand CancelCommand { get; }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// Each of these getters builds a fresh collection from the enum on every read; icons are
        /// offered as name strings, while buttons are offered as enum values.
        /// </summary>
        public ObservableCollection<string> Icons => new ObservableCollection<string>(Enum.GetNames(typeof(MessageBoxIcon)));

        public ObservableCollection<MessageBoxButtons> Buttons =>
            new ObservableCollection<MessageBoxButtons>(Enum.GetValues(typeof(MessageBoxButtons)).Cast<MessageBoxButtons>());

        public ObservableCollection<MessageBoxDefaultButton> DefaultButtons =>
            new ObservableCollection<MessageBoxDefaultButton>(Enum.GetValues(typeof(MessageBoxDefaultButton)).Cast<MessageBoxDefaultButton>());

        /// <summary>
        /// Manifest message definition model
        /// </summary>
        public MessageDefinitionModel MessageDefinition
        {
            get => mMessageDefinition;
            set
            {
                mMessageDefinition = value;
                RaisePropertyChanged(nameof(MessageDefinition));
            }
        }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        #endregion

        #region [ Methods ]

        protected internal void TextChangedExecute(object parameter)
        {
            // Only re-announces SubmitCommand so bindings re-read it; no validation happens while
            // typing.
            RaisePropertyChanged(nameof(SubmitCommand));
        }

        protected internal void SubmitExecute(object parameter)
        {
            if (!Validate())
            {
                return;
            }

            // Result is the same instance as MessageDefinition and is set only after validation
            // passes.
            Result = MessageDefinition;
            CloseWindow = true;
        }

        protected internal void TestExecute(object parameter)
        {
            mMessageManifestService.ShowMessage(MessageDefinition.ToMessageDetails());
        }

        protected internal bool TestCanExecute(object parameter)
        {
            // Uses IsNullOrEmpty, so a whitespace-only code still enables Test even though
            // Validate rejects it.
            return MessageDefinition != null && !string.IsNullOrEmpty(MessageDefinition.Code);
        }

        protected internal void CancelExecute(object parameter)
        {
            CloseWindow = true;
        }

        /// <summary>
        /// Clears earlier errors, then stops at the first failed check, so at most one error is
        /// shown; with both code and message empty, only "Code is empty" is raised.
        /// </summary>
        public override bool Validate()
        {
            ClearErrors();
            if (string.IsNullOrWhiteSpace(MessageDefinition.Code))
            {
                RaiseError("Code", EMPTY_CODE);
                return false;
            }

            // For a new definition any exact, case-sensitive match counts as a duplicate, so "abc"
            // and "ABC" can both exist.
            if (mNewDefinition && mExistingCodes.Contains(MessageDefinition.Code))
            {
                RaiseError("Code", CODE_EXIST);
                return false;
            }

            // When editing "123" with existing codes {"123","456"}, keeping "123" passes because
            // it equals mOriginalCode, while changing it to "456" fails.
            if (!mNewDefinition && MessageDefinition.Code != mOriginalCode && mExistingCodes.Contains(MessageDefinition.Code))
            {
                RaiseError("Code", CODE_EXIST);
                return false;
            }

            // The message is checked only after the code passes every check.
            if (string.IsNullOrWhiteSpace(MessageDefinition.Message))
            {
                RaiseError("Message", EMPTY_MESSAGE);
                return false;
            }

            return true;
        }

        #endregion
    }
}
