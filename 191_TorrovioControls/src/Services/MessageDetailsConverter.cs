/*
 * Converts MessageDetails to and from a compact JSON string for TypeDescriptor-based conversion.
 * ConvertTo writes Code, Caption and Message as strings and writes each enum as its serialized
 * number in string form; ConvertFrom parses the same shape back. A details object at all-default
 * values is written as an empty string, and an empty or whitespace string reads back as such an
 * object. Both directions hand off to the base TypeConverter when the context's type is named
 * ConnectableTypeDescriptorContext.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Controls.Services
{
    public class MessageDetailsConverter : TypeConverter
    {
        private const string CONNECTABLE_CONTEXT = "ConnectableTypeDescriptorContext";

        private const string CODE_PROPERTY = "Code";
        private const string CAPTION_PROPERTY = "Caption";
        private const string MESSAGE_PROPERTY = "Message";
        private const string BUTTONS_PROPERTY = "Buttons";
        private const string DEFAULT_BUTTON_PROPERTY = "DefaultButton";
        private const string ICON_PROPERTY = "Icon";

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == null)
                throw new ArgumentNullException(nameof(sourceType));

            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == null)
                throw new ArgumentNullException(nameof(destinationType));

            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string propertyValue) || IsConnectableContext(context))
                return base.ConvertFrom(context, culture, value);

            // Whitespace maps to empty strings with the enums at their zero values (OK, Button1,
            // None), which ConvertTo writes back out as an empty string, so the pair round-trips.
            if (string.IsNullOrWhiteSpace(propertyValue))
                return new MessageDetails
                {
                    Code = string.Empty,
                    Caption = string.Empty,
                    Message = string.Empty
                };

            var jsonObject = JObject.Parse(propertyValue);
            var code = jsonObject[CODE_PROPERTY]?.ToString() ?? string.Empty;
            // An empty code uses the initializer to bypass the constructor's non-empty check; a
            // real code goes through the one-argument constructor, and the lines below overwrite
            // its defaults.
            var messageDetails = string.IsNullOrWhiteSpace(code)
                ? new MessageDetails { Code = code }
                : new MessageDetails(code);
            messageDetails.Caption = jsonObject[CAPTION_PROPERTY].ToString();
            messageDetails.Message = jsonObject[MESSAGE_PROPERTY].ToString();
            // The stored value is itself a JSON string such as "4", so it is deserialized a second
            // time to get the enum; for example, "4" yields MessageBoxButtons.YesNo.
            messageDetails.Buttons = JsonConvert.DeserializeObject<MessageBoxButtons>(jsonObject[BUTTONS_PROPERTY].ToString());
            messageDetails.DefaultButton = JsonConvert.DeserializeObject<MessageBoxDefaultButton>(jsonObject[DEFAULT_BUTTON_PROPERTY].ToString());
            messageDetails.Icon = JsonConvert.DeserializeObject<MessageBoxIcon>(jsonObject[ICON_PROPERTY].ToString());
            return messageDetails;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (IsConnectableContext(context) || destinationType != typeof(string))
                return base.ConvertTo(context, culture, value, destinationType);

            if (value == null)
                return string.Empty;

            if (!(value is MessageDetails messageDetails))
                throw new ApplicationException("'Value' is not of type MessageDetails");

            // Only the exact all-default shape collapses to an empty string; Icon must be None
            // here, so details built by the code constructor, which sets the Information icon,
            // always serialize in full.
            if (string.IsNullOrEmpty(messageDetails.Code) &&
                string.IsNullOrEmpty(messageDetails.Caption) &&
                string.IsNullOrEmpty(messageDetails.Message) &&
                messageDetails.Buttons == MessageBoxButtons.OK &&
                messageDetails.DefaultButton == MessageBoxDefaultButton.Button1 &&
                messageDetails.Icon == MessageBoxIcon.None)
                return string.Empty;

            var jsonObject = new JObject
            {
                {CODE_PROPERTY, messageDetails.Code},
                {CAPTION_PROPERTY, messageDetails.Caption},
                {MESSAGE_PROPERTY, messageDetails.Message},
                {BUTTONS_PROPERTY, JsonConvert.SerializeObject(messageDetails.Buttons)},
                {DEFAULT_BUTTON_PROPERTY, JsonConvert.SerializeObject(messageDetails.DefaultButton)},
                {ICON_PROPERTY, JsonConvert.SerializeObject(messageDetails.Icon)}
            };
            return jsonObject.ToString(Formatting.None);
        }

        private bool IsConnectableContext(ITypeDescriptorContext context)
        {
            if (context == null)
                return false;

            // Matches on the simple type name only, so any class with that name in any namespace
            // triggers the base behavior.
            return context.GetType().Name.Equals(CONNECTABLE_CONTEXT);
        }
    }
}
