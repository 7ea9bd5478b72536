/*
 * Editable, change-notifying form of a message box definition, convertible from and to the runtime
 * MessageDetails and the stored MessageDefinition. Every setter raises a property-changed
 * notification so bound views refresh. The conversion methods read through the public properties,
 * so the current edits are what gets converted. The icon is kept as text and is only parsed into a
 * MessageBoxIcon when MessageDetails are built, so an invalid name surfaces there rather than on
 * assignment.
 */
using System;
using System.Windows.Forms;
using Torrovio.Controls.Services;
using Torrovio.Core.Models;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.MessageManifest.Models
{
    public class MessageDefinitionModel : ModelBindableBase
    {
        private string mCode;
        private bool mIncludeCode;
        private string mCaption;
        /// <summary>
        /// Defaults give a new definition no icon and a single OK button. The default button field
        /// starts at the enum's zero value, Button1.
        /// </summary>
        private string mIconName = MessageBoxIcon.None.ToString();
        private MessageBoxButtons mButton = MessageBoxButtons.OK;
        private MessageBoxDefaultButton mDefaultButton;
        private string mMessage;

        public MessageDefinitionModel()
        {
        }

        /// <summary>
        /// MessageDetails carries no include-code flag here, so IncludeCode stays false, and the
        /// icon enum is stored by its name.
        /// </summary>
        public MessageDefinitionModel(MessageDetails messageDetails)
        {
            if(messageDetails == null)
            {
                throw new ArgumentNullException(nameof(messageDetails));
            }

            mCode = messageDetails.Code;
            mCaption = messageDetails.Caption;
            mMessage = messageDetails.Message;
            mButton = messageDetails.Buttons;
            mDefaultButton = messageDetails.DefaultButton;
            mIconName = messageDetails.Icon.ToString();
        }

        /// <summary>
        /// Copies the stored definition field by field and keeps the icon name as the raw text it
        /// was saved with.
        /// </summary>
        public MessageDefinitionModel(MessageDefinition messageDefinition)
        {
            if (messageDefinition == null)
            {
                throw new ArgumentNullException(nameof(messageDefinition));
            }

            mCode = messageDefinition.Code;
            mCaption = messageDefinition.Caption;
            mMessage = messageDefinition.Message;
            mButton = messageDefinition.Button;
            mDefaultButton = messageDefinition.DefaultButton;
            mIconName = messageDefinition.IconName;
            mIncludeCode = messageDefinition.IncludeCode;
        }

        public string Code
        {
            get => mCode;
            set
            {
                mCode = value;
                RaisePropertyChanged(nameof(Code));
            }
        }

        public bool IncludeCode
        {
            get => mIncludeCode;
            set
            {
                mIncludeCode = value;
                RaisePropertyChanged(nameof(IncludeCode));
            }
        }

        public string Caption
        {
            get => mCaption;
            set
            {
                mCaption = value;
                RaisePropertyChanged(nameof(Caption));
            }
        }

        public string IconName
        {
            get => mIconName;
            set
            {
                mIconName = value;
                RaisePropertyChanged(nameof(IconName));
            }
        }

        public MessageBoxButtons Button
        {
            get => mButton;
            set
            {
                mButton = value;
                RaisePropertyChanged(nameof(Button));
            }
        }

        public MessageBoxDefaultButton DefaultButton
        {
            get => mDefaultButton;
            set
            {
                mDefaultButton = value;
                RaisePropertyChanged(nameof(DefaultButton));
            }
        }

        public string Message
        {
            get => mMessage;
            set
            {
                mMessage = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Empty or null icon text becomes MessageBoxIcon.None. Otherwise the name is parsed
        /// case-insensitively, so "warning" and "Warning" both work, and an unrecognised name
        /// throws ApplicationException.
        /// </summary>
        public MessageDetails ToMessageDetails()
        {
            MessageBoxIcon icon;
            if (string.IsNullOrEmpty(IconName))
            {
                icon = MessageBoxIcon.None;
            }
            else if (!Enum.TryParse(IconName, true, out icon))
            {
                throw new ApplicationException("Invalid icon name: '" + IconName + "'");
            }

            // With IncludeCode set, code E01 and message "Disk full" give the text "Code:
            // E01\nDisk full". The stored Message itself is left unchanged.
            var message = IncludeCode ? "Code: " + Code + "\n" + Message : Message;
            return new MessageDetails(Code, Caption, message, Button, DefaultButton, icon);
        }

        public MessageDefinition ToMessageDefinition()
        {
            // Copies the raw property values, so the message has no code prefix and the icon stays
            // as unparsed text.
            return new MessageDefinition { Code = Code, Caption = Caption, Message = Message, Button = Button, DefaultButton = DefaultButton, IconName = IconName, IncludeCode = IncludeCode };
        }
    }
}
