/*
 * Backs the message manifest editor dialog. InitializeDialog loads definitions from the loader
 * service into an ObservableCollection and wraps it in a CollectionViewSource, whose filter
 * matches SearchText. Add and Edit open MessageDefinitionWindow through the dialog service;
 * Delete, Clear, Import and Export work directly on that same collection, and the view follows its
 * change notifications. Done turns the collection into a MessageManifestModel keyed by code and
 * stores it in Result, while Cancel sets Result to null. Both then set CloseWindow for the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.MessageManifest.Services;
using Torrovio.MessageManifest.Models;
using Torrovio.RaltaRix;
using Torrovio.MessageManifest.UI.Windows;
using Torrovio.Design.Models;
using Torrovio.Shared;
using Data = System.Windows.Data;

namespace Torrovio.MessageManifest.ViewModels
{
    [Service(typeof(MessageManifestViewModel), ServiceType.Designer, SupportedContainers.Studio)]
    public class MessageManifestViewModel : BindableBase, IDialogResultProvider<MessageManifestModel>, IDialogInitializer
    {
        #region [ Fields ]

        private readonly IDialogService mDialogService;
        private readonly ILogger mLogger;
        private readonly IMessageManifestLoaderService mMessageManifestLoaderService;
        private readonly IMessageManifestDataService mMessageManifestDataService;
        private readonly IMessageService mMessageService;
        private readonly Torrovio.Controls.Services.IMessageManifestService mMessageManifestService;
        private bool mCloseWindow;
        private string mSearchText;
        /// <summary>
        /// Source behind the MessageManifest view; InitializeDialog replaces it, so the view
        /// property must be re-announced afterwards.
        /// </summary>
        protected internal Data.CollectionViewSource mMessageManifest;

        #endregion

        #region [ Constructor ]

        /// <summary>
        /// Design-time data: two sample definitions with no filter attached and no services, so
        /// every command property stays null.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public MessageManifestViewModel()
        {
            IEnumerable<MessageDefinitionModel> messageManifest = new[]
            {
                new MessageDefinitionModel
                {
                    Code = "123",
                    Caption = "Caption 1",
                    Button = MessageBoxButtons.OKCancel,
                    DefaultButton = MessageBoxDefaultButton.Button1,
                    IconName = MessageBoxIcon.Asterisk.ToString(),
                    Message = "Message 1"
                },
                new MessageDefinitionModel
                {
                    Code = "456",
                    Caption = "Caption 2",
                    Button = MessageBoxButtons.YesNo,
                    DefaultButton = MessageBoxDefaultButton.Button2,
                    IconName = MessageBoxIcon.Error.ToString(),
                    Message = "Message 2"
                }
            };

            mMessageManifest = new Data.CollectionViewSource
            {
                Source = new ObservableCollection<MessageDefinitionModel>(messageManifest)
            };
        }

        public MessageManifestViewModel(ICommandFactory commandFactory, IDialogService dialogService, ILogger logger, IMessageManifestLoaderService messageManifestLoaderService, IMessageManifestDataService msgManifestDataService, IMessageService msgService, Torrovio.Controls.Services.IMessageManifestService msgManifestService)
        {
            this.mDialogService = dialogService;
            this.mLogger = logger;
            this.mMessageManifestLoaderService = messageManifestLoaderService;
            this.mMessageManifestDataService = msgManifestDataService;
            this.mMessageService = msgService;
            this.mMessageManifestService = msgManifestService;

            // buttons
            AddCommand = commandFactory.CreateCommand(AddExecute);

            DoneCommand = commandFactory.CreateCommand(DoneExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);

            // grid actions
            TestDefinitionCommand = commandFactory.CreateCommand(TestDefinitionExecute, TestDefinitionCanExecute);
            EditDefinitionCommand = commandFactory.CreateCommand(EditDefinitionExecute);
            DeleteDefinitionCommand = commandFactory.CreateCommand(DeleteDefinitionExecute);

            // top grid actions
            ImportCommand = commandFactory.CreateCommand(ImportExecute);
            ExportCommand = commandFactory.CreateCommand(ExportExecute);
            DownloadCommand = commandFactory.CreateCommand(DownloadExecute);
            // Clear is enabled only while the collection has items.
            ClearMessagesCommand = commandFactory.CreateCommand(ClearMessagesExecute, ClearMessagesCanExecute);
        }

        #endregion

        #region [ IDialogResutlProvider ]

        public MessageManifestModel Result { get; set; }

        #endregion

        #region [ IDialogInitializer ]

        /// <summary>
        /// Initializes properties of a model inside a dialog window.
        /// </summary>
        /// <param name="arguments">The dialog arguments.</param>
        public void InitializeDialog(object arguments = null)
        {
            // SearchText is set to empty before the filter is attached because OnManifestFilter
            // passes it to string.IndexOf, which throws on null. At this point the view is still
            // null or the old one, so the Refresh inside the setter has nothing new to filter.
            SearchText = string.Empty;
            MessageManifestModel = GetMessageManifest();
            // A new source replaces any earlier one. The filter is hooked on the new source, and
            // raising MessageManifest makes the grid rebind to the new view.
            mMessageManifest = new Data.CollectionViewSource { Source = MessageManifestModel };
            mMessageManifest.Filter += OnManifestFilter;
            RaisePropertyChanged(nameof(MessageManifest));
        }

        #endregion

        #region [ Commands ]

        public ICommand AddCommand { get; }

        public ICommand DoneCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand TestDefinitionCommand { get; }

        public ICommand EditDefinitionCommand { get; }

        public ICommand DeleteDefinitionCommand { get; }

        public ICommand ImportCommand { get; }

        public ICommand ExportCommand { get; }

        public ICommand DownloadCommand { get; }

        public ICommand ClearMessagesCommand { get; }

        #endregion

        #region [ Properties ]

        /// <summary>
        /// The one list that every command reads or changes; being the view's source, its changes
        /// show in the grid.
        /// </summary>
        protected internal ObservableCollection<MessageDefinitionModel> MessageManifestModel { get; set; }
        /// <summary>
        /// Null until InitializeDialog runs, unless the design-time constructor was used.
        /// </summary>
        public ICollectionView MessageManifest => mMessageManifest?.View;

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public string SearchText
        {
            get => mSearchText;
            set
            {
                mSearchText = value;
                RaisePropertyChanged(nameof(SearchText));
                // Every assignment re-runs the filter over all items, then re-announces the view.
                MessageManifest?.Refresh();
                RaisePropertyChanged(nameof(MessageManifest));
            }
        }

        #endregion

        #region [ Methods ]

        protected internal ObservableCollection<MessageDefinitionModel> GetMessageManifest()
        {
            // Only the values of the loaded MessageDefinitions dictionary are kept, in the
            // dictionary's enumeration order.
            IEnumerable<Core.Models.MessageDefinition> messages = mMessageManifestLoaderService.GetModel().MessageDefinitions.Select(d => d.Value);
            ObservableCollection<MessageDefinitionModel> collection =
                new ObservableCollection<MessageDefinitionModel>(messages.Select(d => new MessageDefinitionModel(d)));

            return collection;
        }

        /// <summary>
        /// Accepts an item when SearchText is a case-insensitive substring of any of six fields; an
        /// empty SearchText accepts everything because IndexOf("") returns 0. For example, "yes"
        /// matches a definition whose Button is YesNo. Only Caption is null-checked before
        /// matching.
        /// </summary>
        protected internal void OnManifestFilter(object sender, Data.FilterEventArgs e)
        {
            MessageDefinitionModel definition = e.Item as MessageDefinitionModel;
            if (definition == null)
            {
                // An item of another type raises an exception instead of being hidden.
                throw new ApplicationException($"Item of {typeof(MessageDefinitionModel)} type is expected.");
            }

            e.Accepted = definition.Code.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                         (definition.Caption != null && definition.Caption.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0) ||
                         definition.IconName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                         definition.Button.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                         definition.DefaultButton.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0 ||
                         definition.Message.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        protected internal void DoneExecute(object parameter)
        {
            // ToDictionary uses Code as the key and throws ArgumentException if two items share a
            // code.
            Result = new MessageManifestModel
            {
                MessageDefinitions = MessageManifestModel.ToDictionary(i => i.Code, i => i.ToMessageDefinition())
            };

            CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            // A null Result tells the caller the dialog was cancelled, just as this class reads a
            // null from the definition dialog.
            Result = null;
            CloseWindow = true;
        }

        protected internal void AddExecute(object parameter)
        {
            // The Select is deferred, so the dialog sees the live codes when it validates; the
            // null second argument asks the dialog for a new definition.
            IEnumerable<string> existingCodes = MessageManifestModel.Select(i => i.Code);
            MessageDefinitionModel newModel = mDialogService.ShowDialog<MessageDefinitionWindow, MessageDefinitionModel>(new object[] { existingCodes, null });
            if (newModel == null)
            {
                return;
            }

            // A null result means the dialog closed without a valid submit, so nothing is added.
            MessageManifestModel.Add(newModel);
        }

        protected internal void ImportExecute(object parameter)
        {
            // Import and Export receive the live collection itself; anything Import does to it
            // shows in the grid.
            mMessageManifestDataService.Import(MessageManifestModel);
        }

        protected internal void ExportExecute(object parameter)
        {
            mMessageManifestDataService.Export(MessageManifestModel);
        }

        protected internal void DownloadExecute(object parameter)
        {
            // Differs from ExportExecute only by passing exportData: false.
            mMessageManifestDataService.Export(MessageManifestModel, exportData: false);
        }

        protected internal bool TestDefinitionCanExecute(object parameter)
        {
            if (parameter is not MessageDefinitionModel model)
            {
                // A parameter of the wrong type disables Test and logs a warning each time the
                // command re-queries.
                mLogger.LogWarning<MessageManifestViewModel>(StudioLoggerConsts.MESSAGE_MANIFEST,
                    "EditDefinitionExecute: Error - CommandParameter was not a MessageDefinitionModel");
                return false;
            }

            return true;
        }

        protected internal void TestDefinitionExecute(object parameter)
        {
            MessageDefinitionModel definition = parameter as MessageDefinitionModel;
            // Relies on TestDefinitionCanExecute having confirmed that the parameter is a
            // definition.
            mMessageManifestService.ShowMessage(definition.ToMessageDetails());
        }

        protected internal void EditDefinitionExecute(object parameter)
        {
            if (parameter is not MessageDefinitionModel definition)
            {
                mLogger.LogWarning<MessageManifestViewModel>(StudioLoggerConsts.MESSAGE_MANIFEST, "EditDefinitionExecute: Error - CommandParameter was not a MessageDefinitionModel");
                return;
            }

            // The dialog edits a copy, so the listed item stays unchanged if the dialog is
            // cancelled.
            MessageDefinitionModel model = new MessageDefinitionModel
            {
                Code = definition.Code,
                IncludeCode = definition.IncludeCode,
                Caption = definition.Caption,
                IconName = definition.IconName,
                Button = definition.Button,
                DefaultButton = definition.DefaultButton,
                Message = definition.Message
            };

            IEnumerable<string> existingCodes = MessageManifestModel.Select(i => i.Code);
            // existingCodes still includes this item's own code; the dialog accepts keeping it
            // because it compares against the original code.
            MessageDefinitionModel editModel = mDialogService.ShowDialog<MessageDefinitionWindow, MessageDefinitionModel>(new object[] { existingCodes, model });
            if (editModel == null)
            {
                return;
            }

            // The edited copy replaces the original at the same index, so the row keeps its
            // position.
            MessageManifestModel[MessageManifestModel.IndexOf(definition)] = editModel;
        }

        protected internal void DeleteDefinitionExecute(object parameter)
        {
            if (parameter is not MessageDefinitionModel definition)
            {
                mLogger.LogWarning<MessageManifestViewModel>(StudioLoggerConsts.MESSAGE_MANIFEST, "EditDefinitionExecute: Error - CommandParameter was not a MessageDefinitionModel");
                return;
            }

            // Removing an item that is not in the collection does nothing.
            MessageManifestModel.Remove(definition);
        }

        protected internal void ClearMessagesExecute(object parameter)
        {
            // The user must confirm; if they decline, the collection is left as it is.
            bool clearMessage = mMessageService.ShowMessageConfirmation("Clear all message definitions?", "Confirmation");
            if (!clearMessage)
            {
                return;
            }

            MessageManifestModel.Clear();
        }

        protected internal bool ClearMessagesCanExecute(object parameter)
        {
            return MessageManifestModel.Count > 0;
        }

        #endregion
    }
}
