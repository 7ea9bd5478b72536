/*
 * Turns a message code into a ready-to-show dialog. GetMessageDetails fetches the
 * MessageDefinition from an IMessageManifestSerivce, fills its placeholders from the caller's
 * inputs and packs the result into MessageDetails. The ShowMessage overloads display that result
 * through MessageDialog, and GetMessage splits it into out parameters. The service is looked up
 * from the component's Site in OnDeserializationComplete, and only at runtime, so that call must
 * happen before any lookup. MessageManifestEditor is the modal design-time editor that hands a
 * MessageDefinitionCollection to MessageManifestForm.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using MemberVisibilityAttribute = RaltaRix.TypeManagement.MemberVisibilityAttribute;
using MemberVisibilityLevel = RaltaRix.TypeManagement.MemberVisibilityLevel;
using RaltaRix.Controls;
using RaltaRix.Design;
using RaltaRix.Serialization;

namespace RaltaRix.ApplicationFramework.MessageManifest
{
    [Singleton(true)]
    [Scope(ConnectableScope.Global)]
    [ToolboxBitmap(typeof (MessageManifest),"MessageManifest.ico")]
    public class MessageManifest : Component, IMessageManifest, IPostDeserialization
    {
        /// <summary>
        /// Set only by OnDeserializationComplete at runtime and null until then, so lookups made
        /// before that point fail when they call into it.
        /// </summary>
        private IMessageManifestSerivce mMessageManifestSerivce;
        private IContainer components;

        public MessageManifest()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds itself to the given container so that it is disposed along with the container.
        /// </summary>
        public MessageManifest(IContainer container)
        {
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Display a dialog to show MessageDefinition.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Display a dialog to show MessageDefinition.")]
        public DialogResult ShowMessage(string code, params string[] messageInput)
        {
            // Lookup and formatting happen in GetMessageDetails, which throws when the service
            // returns no definition for the code.
            MessageDetails messageDetails = GetMessageDetails(code, messageInput);

            if (messageDetails == null)
            {
                throw new ApplicationException("messageDefinition returned by GetMessageDefinition is null");
            }
            return ShowMessage(messageDetails);
        }

        /// <summary>
        /// Display a dialog to show MessageDefinition.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Display a dialog to show MessageDefinition.")]
        public DialogResult ShowMessage(MessageDetails messageDetails)
        {
            // Maps the framework's own icon enum to the WinForms MessageBoxIcon before showing the
            // dialog.
            MessageBoxIcon messageBoxIcon = MessageDefinitionHelper.ConvertRaltaRixMessageBoxIcon(messageDetails.Icon);

            return MessageDialog.Show(messageDetails.Message, messageDetails.Caption, messageDetails.Buttons, messageBoxIcon, messageDetails.DefaultButton);
        }

        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Description("Retrieve message details by it's code.")]
        public void GetMessage(String code, out String message, out String caption, out MessageBoxButtons messageBoxButtons, out MessageBoxDefaultButton messageBoxDefaultButton, out MessageBoxIcon messageBoxIcon, params string[] messageInput)
        {
            MessageDetails messageDetails = GetMessageDetails(code, messageInput);
            if (messageDetails == null)
            {
                throw new ApplicationException("messageDefinition returned by GetMessageDefinition is null");
            }

            caption = messageDetails.Caption;
            message = messageDetails.Message;
            messageBoxButtons = messageDetails.Buttons;
            messageBoxDefaultButton = messageDetails.DefaultButton;
            messageBoxIcon = MessageDefinitionHelper.ConvertRaltaRixMessageBoxIcon(messageDetails.Icon);
        }

        /// <summary>
        /// Retrieve MessageDetails by it's code.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        [Description("Retrieve MessageDetails by it's code.")]
        public MessageDetails GetMessageDetails(string code, params string[] messageInput)
        {
            // Requires mMessageManifestSerivce to have been set by OnDeserializationComplete
            // first.
            MessageDefinition messageDefinition = mMessageManifestSerivce.GetMessageDefinition(code);

            if (messageDefinition == null)
            {
                throw new ApplicationException("messageDefinition returned by GetMessageDefinition is null");
            }

            MessageDetails messageDetails = new MessageDetails(code);

            // Without inputs the text is used as is, so braces in it are not read as placeholders.
            // With inputs it is a String.Format template: "File {0} not found" with "a.txt" gives
            // "File a.txt not found", and a placeholder index beyond the inputs throws
            // FormatException. A call with no params passes an empty array, not null.
            if (messageInput == null || messageInput.Length == 0)
            {
                messageDetails.Message = messageDefinition.Message;
            }
            else
            {
                messageDetails.Message = String.Format(messageDefinition.Message, messageInput);
            }

            messageDetails.Caption = messageDefinition.Caption;
            messageDetails.Buttons = messageDefinition.MessageBoxButton;
            messageDetails.DefaultButton = messageDefinition.MessageBoxDefaultButton;
            messageDetails.Icon = messageDefinition.MessageBoxIcon;

            return messageDetails;
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public void OnDeserializationComplete(object sender)
        {
            // At design time this returns without touching the Site, so the designer works without
            // the service being registered. At runtime a missing service throws.
            if (!ComponentSite.InRuntimeMode(this))
                return;

            mMessageManifestSerivce = Site.GetService(typeof (IMessageManifestSerivce)) as IMessageManifestSerivce;
            if (mMessageManifestSerivce == null)
                throw new ServiceNotAvailableException(typeof (IMessageManifestSerivce));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }

    public class MessageManifestEditor : UITypeEditor
    {
        /// <summary>
        /// Modal makes the property grid show an ellipsis button that calls EditValue.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The value must be a MessageDefinitionCollection. The form hands back either that
            // same collection, when nothing was saved, or a saved copy, and the returned object
            // becomes the property's new value.
            var collection = value as MessageDefinitionCollection;
            if (collection == null)
            {
                throw new ApplicationException("MessageDefinition collection is null");
            }

            return MessageManifestForm.Show(collection);
        }
    }
}
