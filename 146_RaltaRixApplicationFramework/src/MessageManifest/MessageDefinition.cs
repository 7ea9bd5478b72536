/*
 * Holds one dialog message definition: caption, lookup code, message text, buttons, default button
 * and icon. Every property setter raises PropertyChanged so that bound editors see changes. It
 * round-trips through XmlSerializer: ToXmlString serializes the public properties, and the string
 * constructor deserializes a temporary instance and copies its six properties across. Both XML
 * paths trace and publish errors instead of throwing. Clone, ToString and the deserializing
 * constructor each handle the same six values, so a new property has to be added to all three.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using RaltaRix.ApplicationFramework.Annotations;
using RaltaRix.Diagnostics;
using Category = System.ComponentModel.CategoryAttribute;

namespace RaltaRix.ApplicationFramework.MessageManifest
{
    [TypeConverter(typeof (MessageDefinitionConverter))]
    public class MessageDefinition : INotifyPropertyChanged
    {
        private string mCaption;
        private string mCode;
        private string mMessage;
        private MessageBoxButtons mMessageBoxButton;
        private MessageBoxDefaultButton mMessageBoxDefaultButton;
        private RaltaRixMessageBoxIcon mMessageBoxIcon;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MessageDefinition()
        {
            // Starts with empty strings rather than null, the OK button, the first default button
            // and no icon. XmlSerializer also needs this public parameterless constructor to
            // create instances when it deserializes.
            mCaption = "";
            mCode = "";
            mMessage = "";
            mMessageBoxButton = MessageBoxButtons.OK;
            mMessageBoxDefaultButton = MessageBoxDefaultButton.Button1;
            mMessageBoxIcon = RaltaRixMessageBoxIcon.None;
        }

        /// <summary>
        /// Creates a message definition from its xml representation.
        /// </summary>
        /// <param name="messageDefinitionString">Xml representation of the message definition.</param>
        public MessageDefinition(string messageDefinitionString)
        {
            // The XML is parsed into a temporary instance, whose values are then copied through
            // the setters. Those setters raise PropertyChanged, but no handler can be attached yet
            // while the constructor is still running.
            var xmlSerializer = new XmlSerializer(typeof (MessageDefinition));
            using (var stringReader = new StringReader(messageDefinitionString))
            {
                try
                {
                    var mg = (MessageDefinition) xmlSerializer.Deserialize(stringReader);
                    Caption = mg.Caption;
                    Code = mg.Code;
                    Message = mg.Message;
                    MessageBoxButton = mg.MessageBoxButton;
                    MessageBoxDefaultButton = mg.MessageBoxDefaultButton;
                    MessageBoxIcon = mg.MessageBoxIcon;
                }
                catch (Exception e)
                {
                    // A bad string is logged and swallowed, so the caller gets an object rather
                    // than an exception. This constructor does not chain to the default one, so
                    // after a failure Caption, Code and Message are null rather than empty.
                    Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK, "MessageDefinition.MessageDefinition() - Failed to Deserrializ messageDefinitionString.");
                    Diagnostic.PublishException(e);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Caption to be displayed in a dialog box.
        /// </summary>
        [@Category("Appearance")]
        public string Caption
        {
            get { return mCaption; }
            set
            {
                // Every setter stores the value and then notifies, even when the new value equals
                // the old one.
                mCaption = value;
                NotifyPropertyChanged("Caption");
            }
        }

        /// <summary>
        /// Gets or sets the Code to be used to retreive a message definition.
        /// </summary>
        [@Category("Appearance")]
        public string Code
        {
            get { return mCode; }
            set
            {
                mCode = value;
                NotifyPropertyChanged("Code");
            }
        }

        /// <summary>
        /// Gets or sets the Message to be displayed in a dialog box.
        /// </summary>
        [@Category("Appearance")]
        public string Message
        {
            get { return mMessage; }
            set
            {
                mMessage = value;
                NotifyPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MessageBoxButtons"/> for a dialog.
        /// </summary>
        [@Category("Appearance")]
        public MessageBoxButtons MessageBoxButton
        {
            get { return mMessageBoxButton; }
            set
            {
                mMessageBoxButton = value;
                NotifyPropertyChanged("MessageBoxButton");
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MessageBoxDefaultButton"/> for a dialog.
        /// </summary>
        [@Category("Behavior")]
        public MessageBoxDefaultButton MessageBoxDefaultButton
        {
            get { return mMessageBoxDefaultButton; }
            set
            {
                mMessageBoxDefaultButton = value;
                NotifyPropertyChanged("MessageBoxDefaultButton");
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MessageBoxIcon"/> for a dialog.
        /// </summary>
        [@Category("Appearance")]
        public RaltaRixMessageBoxIcon MessageBoxIcon
        {
            get { return mMessageBoxIcon; }
            set
            {
                mMessageBoxIcon = value;
                NotifyPropertyChanged("MessageBoxIcon");
            }
        }

        /// <summary>
        /// Returns a formatted list of properties and their values for this message definition.
        /// </summary>
        public override string ToString()
        {
            // Produces text such as
            // "[Caption:Title,Code:E1,Message:Hi,MessageBoxButton:OK,MessageBoxDefaultButton:Button1,MessageBoxIcon:None]",
            // with enum values appended by name.
            var sb = new StringBuilder();
            sb.Append("[Caption:");
            sb.Append(Caption);
            sb.Append(",");
            sb.Append("Code:");
            sb.Append(Code);
            sb.Append(",");
            sb.Append("Message:");
            sb.Append(Message);
            sb.Append(",");
            sb.Append("MessageBoxButton:");
            sb.Append(MessageBoxButton);
            sb.Append(",");
            sb.Append("MessageBoxDefaultButton:");
            sb.Append(MessageBoxDefaultButton);
            sb.Append(",");
            sb.Append("MessageBoxIcon:");
            sb.Append(MessageBoxIcon);
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// Creates a copy of this message definition.
        /// </summary>
        public object Clone()
        {
            // The first four values go through the setters and the last two are written straight
            // to the new object's fields. Nothing is notified outside either way, because the copy
            // has no subscribers yet. Strings are immutable, so sharing them keeps the copy
            // independent.
            var mc = new MessageDefinition
            {
                Code = mCode,
                Caption = mCaption,
                Message = mMessage,
                MessageBoxButton = mMessageBoxButton,
                mMessageBoxDefaultButton = mMessageBoxDefaultButton,
                mMessageBoxIcon = mMessageBoxIcon
            };
            return mc;
        }

        /// <summary>
        /// Gets the Xml representation of this message definition.
        /// </summary>
        public string ToXmlString()
        {
            // Stays empty if serialization fails, so callers receive "" instead of an exception.
            var xmlData = "";
            try
            {
                var xs = new XmlSerializer(GetType());
                var sb = new StringBuilder();
                // The writer is disposed before the builder is read, which flushes any buffered
                // output into the builder.
                using (var writer = System.Xml.XmlWriter.Create(sb))
                {
                    xs.Serialize(writer, this);
                }
                xmlData = sb.ToString();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.APPLICATION_FRAMEWORK, "MessageDefinition.ToXmlString() - Error serializing xml.");
                Diagnostic.PublishException(ex);
            }
            return xmlData;
        }

        /// <summary>
        /// Raised by each property setter with that property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
