/*
 * Backs a message box dialog. InitializeDialog copies the header, message, type and buttons from a
 * MessageBoxOptions argument, and ClickCommand records which button was pressed. Result is the
 * clicked button's position in ButtonInfos. Setting CloseWindow afterwards signals through
 * PropertyChanged that the dialog has finished. Every settable property raises PropertyChanged on
 * each set, even when the value is unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Torrovio.Core.Shared.Extensions;
using Torrovio.Core.Shared.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Core.UI.ViewModels
{
    /// <summary>
    /// Defines a Message Box ViewModel.
    /// </summary>
    public class MessageBoxViewModel : BindableBase, IDialogResultProvider<int>, IDialogInitializer
    {
        private string mMessage;
        private IEnumerable<MessageButtonInfo> mButtonInfos;
        private string mHeader;
        private MessageType mMessageType;
        private bool mCloseWindow;
        /// <summary>
        /// -1 means no button has been clicked, or the clicked button was not found in ButtonInfos.
        /// </summary>
        private int mResult = -1;

        /// <summary>
        /// Fills the view model with fixed sample content and creates no ClickCommand, so an
        /// instance built this way cannot record a click.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public MessageBoxViewModel()
        {
            Header = "Torrovio Robot Studio";
            Message = "This is a sample message.";
            MessageType = MessageType.Warning;
            ButtonInfos = new[]
            {
                new MessageButtonInfo()
                {
                    Content = "Yes", Style = ButtonStyle.Accent
                },
                new MessageButtonInfo()
                {
                    Content = "No"
                },
                new MessageButtonInfo()
                {
                    Content = "Cancel"
                }
            };
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxViewModel" /> class.
        /// </summary>
        /// <param name="commandFactory">Command Factory service implementation.</param>
        public MessageBoxViewModel(ICommandFactory commandFactory)
        {
            // Only this constructor creates ClickCommand; the dialog content stays empty until
            // InitializeDialog supplies it.
            ClickCommand = commandFactory.CreateCommand<MessageButtonInfo>(ClickExecute);
        }

        /// <summary>
        /// Gets or sets the message window header.
        /// </summary>
        public string Header
        {
            get => mHeader;
            set
            {
                mHeader = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the message box message.
        /// </summary>
        public string Message
        {
            get => mMessage;
            set
            {
                mMessage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the collection of messaage box button info.
        /// </summary>
        public IEnumerable<MessageButtonInfo> ButtonInfos
        {
            get => mButtonInfos;
            set
            {
                mButtonInfos = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the close window.
        /// </summary>
        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the message box type.
        /// </summary>
        public MessageType MessageType
        {
            get => mMessageType;
            set
            {
                mMessageType = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets ClickCommand.
        /// </summary>
        public ICommand ClickCommand { get; private set; }
        /// <summary>
        /// Performs Dialog pre-opening operation.
        /// </summary>
        /// <param name="arguments">An object that contain additional arguments, if any.</param>
        public void InitializeDialog(object arguments = null)
        {
            // Any argument that is not a MessageBoxOptions, including null, throws before any
            // property is changed.
            if (!(arguments is MessageBoxOptions options))
            {
                throw new ArgumentException($"{nameof(arguments)} must contain {typeof(MessageBoxOptions)} value.");
            }
            Header = options.Header;
            Message = options.Message;
            // The order of the buttons here fixes the Result values: the first button gives 0, the
            // second gives 1, and so on.
            ButtonInfos = options.Buttons;
            MessageType = options.Type;
        }

        /// <summary>
        /// Gets the result of message box.
        /// </summary>
        public int Result => mResult;

        /// <summary>
        /// Handles Message box button click event.
        /// </summary>
        /// <param name="buttonInfo">Button info of the clicked button</param>
        protected internal void ClickExecute(MessageButtonInfo buttonInfo)
        {
            // Null ButtonInfos throws ArgumentNullException; an empty list simply gives -1.
            if (ButtonInfos == null)
            {
                throw new ArgumentNullException("buttonInfo is null.");
            }
            var buttons = ButtonInfos.ToList();
            // IndexOf compares with Equals. With buttons Yes, No, Cancel, clicking No gives 1, and
            // a button that is not in the list gives -1.
            var index = buttons.IndexOf(buttonInfo);

            mResult = index;
            // Result is stored before CloseWindow raises its change notification, so a listener
            // reacting to CloseWindow already sees the final value.
            CloseWindow = true;
        }
    }
}
