using System;
using System.Collections.Generic;
using System.Windows;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Windows;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The studio's message boxes, owned by its top-most window and captioned with the studio's name. An error
    /// shown for an exception is logged under its category first. A confirmation is a Yes/No question; one that
    /// can be cancelled adds Cancel, which counts as no. A confirmation with buttons of its own is the message box dialog
    /// (<see cref="MessageBoxWindow"/>), whose result is the index of the button chosen (-1 when closed without one).
    /// </summary>
    [Service(typeof(IMessageService), ServiceType.Singleton, SupportedContainers.Studio)]
    [Service(typeof(IEnhancedMessageService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class MessageService : IEnhancedMessageService
    {
        private const string TORROVIO_TITLE = "Torrovio Robot Studio";

        private readonly IWindowManagementService mWindowManagementService;
        private readonly ILogger mLogger;
        private readonly IDialogService mDialogService;

        public MessageService(IWindowManagementService windowManagementService, ILogger logger, IDialogService dialogService)
        {
            mWindowManagementService = windowManagementService;
            mLogger = logger;
            mDialogService = dialogService;
        }

        public string Caption => TORROVIO_TITLE;

        public void ShowError(string message)
        {
            Show(message, Caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void ShowError(string category, Exception ex)
        {
            ShowError(category, ex, ex?.Message);
        }

        public void ShowError(string category, Exception ex, string message)
        {
            mLogger.LogError<MessageService>(category, ex, message);
            ShowError(message);
        }

        public void ShowMessage(string message)
        {
            ShowMessage(message, Caption);
        }

        public void ShowMessage(string message, string caption)
        {
            Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public bool ShowMessageConfirmation(string message)
        {
            return ShowMessageConfirmation(message, Caption);
        }

        public bool ShowMessageConfirmation(string message, out bool canceled)
        {
            return ShowMessageConfirmation(message, Caption, out canceled);
        }

        public bool ShowMessageConfirmation(string message, string caption)
        {
            return Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public bool ShowMessageConfirmation(string message, string caption, out bool canceled)
        {
            var result = Show(message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            canceled = result == MessageBoxResult.Cancel;
            return result == MessageBoxResult.Yes;
        }

        public int ShowMessageConfirmation(string message, IEnumerable<MessageButtonInfo> buttonInfos)
        {
            return ShowMessageConfirmation(Caption, message, buttonInfos);
        }

        public int ShowMessageConfirmation(string header, string message, IEnumerable<MessageButtonInfo> buttonInfos)
        {
            var owner = mWindowManagementService.GetTopMostWindow();
            return ShowMessageConfirmation(owner != null && owner.IsVisible ? owner : null, header, message, buttonInfos);
        }

        public int ShowMessageConfirmation(Window owner, string message, IEnumerable<MessageButtonInfo> buttonInfos)
        {
            return ShowMessageConfirmation(owner, Caption, message, buttonInfos);
        }

        public int ShowMessageConfirmation(Window owner, string header, string message, IEnumerable<MessageButtonInfo> buttonInfos)
        {
            var options = new Torrovio.Core.Shared.Models.MessageBoxOptions { Header = header, Message = message, Buttons = buttonInfos, Type = MessageType.Question };
            return mDialogService.ShowDialog<MessageBoxWindow, int>(owner, null, options, null);
        }

        private MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            var owner = mWindowManagementService.GetTopMostWindow();
            return owner != null && owner.IsVisible
                ? MessageBox.Show(owner, message, caption, buttons, image)
                : MessageBox.Show(message, caption, buttons, image);
        }
    }
}
