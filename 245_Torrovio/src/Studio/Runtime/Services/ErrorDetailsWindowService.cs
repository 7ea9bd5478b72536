/*
 * Shows exception details in a DetailsWindow owned by a given window. The model's timestamp,
 * message and stack trace are formatted into one text block. That text goes to the dialog service
 * along with the DI provider, a fixed title and window settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Torrovio.Design.UI.Windows;
using Torrovio.Studio.Runtime.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Runtime.Services
{
    [Service(typeof(IErrorDetailsWindowService), ServiceType.Transient, SupportedContainers.DesignRunActiveLink)]
    public class ErrorDetailsWindowService : IErrorDetailsWindowService
    {
        /// <summary>
        /// Year-first, 24-hour format with millisecond precision.
        /// </summary>
        private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";
        private const string WINDOW_TITLE = "Error details";

        private readonly IDIProvider mDiProvider;
        private readonly IDialogService mDialogService;

        public ErrorDetailsWindowService(IDIProvider iDiProvider, IDialogService dialogService)
        {
            mDiProvider = iDiProvider;
            mDialogService = dialogService;
        }

        public void ShowErrorDetailsWindow(ExceptionDetailsModel exceptionDetailsModel, Window ownerWindow)
        {
            if (exceptionDetailsModel == null)
            {
                throw new ArgumentNullException(nameof(exceptionDetailsModel));
            }

            if (ownerWindow == null)
            {
                throw new ArgumentNullException(nameof(ownerWindow));
            }

            string timestamp = exceptionDetailsModel.TimeStamp.ToString(DATE_FORMAT);

            // The text is laid out in this order: a Timestamp heading and its value, a blank line,
            // a Stacktrace heading followed by the message, another blank line, then the stack
            // trace. Environment.NewLine supplies the platform line break.
            string errorDetails =
                $"Timestamp:{Environment.NewLine}{timestamp}{Environment.NewLine}{Environment.NewLine}Stacktrace:{Environment.NewLine}{exceptionDetailsModel.Message}{Environment.NewLine}{Environment.NewLine}{exceptionDetailsModel.Stacktrace}";

            // Window properties keyed by name: the window is centred on its owner and kept off the
            // taskbar.
            Dictionary<string, object> uiDict = new Dictionary<string, object>
            {
                {nameof(Window.WindowStartupLocation), WindowStartupLocation.CenterOwner},
                {nameof(Window.ShowInTaskbar), false}
            };

            // The window arguments are passed in the order title, then text. The bool result is
            // not read.
            mDialogService.ShowDialog<DetailsWindow, bool>(ownerWindow, mDiProvider, new object[] { WINDOW_TITLE, errorDetails }, uiDict);
        }
    }
}
