using System;
using System.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The studio's message boxes, owned by its top-most window and captioned with the studio's name. An error
    /// shown for an exception is logged under its category first. A confirmation is a Yes/No question; one that
    /// can be cancelled adds Cancel, which counts as no.
    /// </summary>
    [Service(typeof(IMessageService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class MessageService : IMessageService
    {
        private const string TORROVIO_TITLE = "Torrovio Robot Studio";

        private readonly IWindowManagementService mWindowManagementService;
        private readonly ILogger mLogger;

        public MessageService(IWindowManagementService windowManagementService, ILogger logger)
        {
            mWindowManagementService = windowManagementService;
            mLogger = logger;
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

        private MessageBoxResult Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            var owner = mWindowManagementService.GetTopMostWindow();
            return owner != null && owner.IsVisible
                ? MessageBox.Show(owner, message, caption, buttons, image)
                : MessageBox.Show(message, caption, buttons, image);
        }
    }
}
