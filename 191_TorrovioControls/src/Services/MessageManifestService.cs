/*
 * Builds message box details from manifest definitions looked up by code and shows them through
 * the message box service. GetMessageDetails and ShowMessage(code) both fetch the definition from
 * the provider and fail if none exists. The private overload then formats the text with any
 * inputs, optionally prefixes the code and parses the icon name. GetMessage only unpacks that
 * result into out parameters, and ShowMessage(details) always asks for a top-most box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Torrovio.Core.Models;
using Torrovio.RaltaRix;
using Torrovio.Core.Services;

namespace Torrovio.Controls.Services
{
    /// <summary>
    /// Default implementation of the IMessageManifestService
    /// </summary>
    [AutomationDisplayName("MessageManifestService")]
    [Service(typeof(IMessageManifestService), ServiceType.IntellisenseStatistics, SupportedContainers.All)]
    [ToolboxBitmap(typeof(IMessageManifestService), "MessageManifest.ico")]
    public class MessageManifestService : IMessageManifestService
    {
        private readonly IMessageManifestProvider mMessageManifestProvider;
        private readonly IMessageBoxService mMessageBoxService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageManifestService"/> class.
        /// </summary>
        /// <param name="messageManifestProvider">The message/error message manifest provider.</param>
        /// <param name="messageBoxService">The <see cref="IMessageBoxService" />.</param>
        public MessageManifestService(IMessageManifestProvider messageManifestProvider, IMessageBoxService messageBoxService)
        {
            this.mMessageManifestProvider = messageManifestProvider;
            this.mMessageBoxService = messageBoxService;
        }

        /// <summary>
        /// Gets the details of the message instead of rendering it as a message box.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="message">The message.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="messageBoxButtons">The message box buttons.</param>
        /// <param name="messageBoxDefaultButton">The message box default button.</param>
        /// <param name="messageBoxIcon">The message box icon.</param>
        /// <param name="messageInput">The message input.</param>
        public void GetMessage(string code, out string message, out string caption, out MessageBoxButtons messageBoxButtons, out MessageBoxDefaultButton messageBoxDefaultButton, out MessageBoxIcon messageBoxIcon, params string[] messageInput)
        {
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException(nameof(code));

            var messageDetails = GetMessageDetails(code, messageInput);
            caption = messageDetails.Caption;
            message = messageDetails.Message;
            messageBoxButtons = messageDetails.Buttons;
            messageBoxDefaultButton = messageDetails.DefaultButton;
            messageBoxIcon = messageDetails.Icon;
        }

        /// <summary>
        /// Gets the details of the message.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="messageInput">The message input.</param>
        /// <returns>
        /// <see cref="MessageDetails"/>
        /// </returns>
        public MessageDetails GetMessageDetails(string code, params string[] messageInput)
        {
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException(nameof(code));

            // A null definition becomes an ApplicationException that names the code, so callers
            // never receive a details object for an unknown code.
            var messageDefinition = mMessageManifestProvider.GetMessageDefinition(code);
            if (messageDefinition == null)
                throw new ApplicationException($"Unable to get message definition for code: '{code}'");

            return GetMessageDetails(messageDefinition, messageInput);
        }

        /// <summary>
        /// Shows the message to the user.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="messageInput">The message input.</param>
        /// <returns></returns>
        public DialogResult ShowMessage(string code, params string[] messageInput)
        {
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException(nameof(code));

            // The code check repeats inside GetMessageDetails, so the same exception is thrown
            // whichever entry point is used.
            var messageDetails = GetMessageDetails(code, messageInput);
            return ShowMessage(messageDetails);
        }

        /// <summary>
        /// Shows the message to the user.
        /// </summary>
        /// <param name="messageDetails">The message details.</param>
        /// <returns></returns>
        public DialogResult ShowMessage(MessageDetails messageDetails)
        {
            if (messageDetails == null)
                throw new ArgumentNullException(nameof(messageDetails));

            // Always top-most; the box service takes the icon before the default button, the
            // reverse of the order in MessageDetails' constructor.
            return mMessageBoxService.MessageBox(true, messageDetails.Message, messageDetails.Caption, messageDetails.Buttons, messageDetails.Icon, messageDetails.DefaultButton);
        }


        private MessageDetails GetMessageDetails(MessageDefinition messageDefinition, params string[] messageInput)
        {
            // The definition's code seeds the details through the constructor, which requires it
            // to be non-empty.
            var messageDetails = new MessageDetails(messageDefinition.Code);

            // With no inputs, the definition text is used verbatim, so literal braces in it are
            // safe; a null params array is treated the same as an empty one.
            if (messageInput == null || messageInput.Length == 0)
                messageDetails.Message = messageDefinition.IncludeCode ? $"Code: {messageDefinition.Code}\n" + messageDefinition.Message : messageDefinition.Message;
            else
            {
                if (messageDefinition.IncludeCode)
                    messageDetails.Message = $"Code: {messageDefinition.Code}\n" + string.Format(messageDefinition.Message, messageInput);
                else
                    messageDetails.Message = string.Format(messageDefinition.Message, messageInput);
            }

            // Parsed case-insensitively, so "warning" and "Warning" both give
            // MessageBoxIcon.Warning; an unrecognized name fails before any details are returned.
            if (!Enum.TryParse<MessageBoxIcon>(messageDefinition.IconName, true, out var messageBoxIcon))
                throw new ApplicationException($"Invalid icon name: '{messageDefinition.IconName}'");

            messageDetails.Caption = messageDefinition.Caption;
            messageDetails.Buttons = messageDefinition.Button;
            messageDetails.DefaultButton = messageDefinition.DefaultButton;
            messageDetails.Icon = messageBoxIcon;
            return messageDetails;
        }
    }
}
