/*
 * Wraps one profile filter string as a TextMatchData. Profile is another name for Text, and
 * IgnoreCase is fixed at true. AcceptedProfileConverter turns a string into an instance only under
 * a serialization context and formats an instance as ToString there or as the bare Text elsewhere.
 * AcceptedProfileJsonConverter stores the rule as a single JSON string using the same ToString
 * form and rebuilds it from the token's value, so a rule written in one format can be read back
 * through the other.
 */
using RaltaRix.Serialization;
using System;
using System.ComponentModel;
using RaltaRix.TypeManagement;
using System.Globalization;
using Newtonsoft.Json;
namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Represents a string to filter profiles with to determine which web pages a universal web adapter should interact with. The string supports 
    /// wildcards and regular expression.
    /// </summary>
    [TypeConverter(typeof(AcceptedProfileConverter)), JsonConverter(typeof(AcceptedProfileJsonConverter))]
    [Description("Contains properties needed for filtering profiles for universal web adapters.")]
    public class AcceptedProfile : TextMatchData
    {
        /// <summary>
        /// Creates a new instance of <see cref="AcceptedProfile"/> set to the specified profile.
        /// </summary>
        /// <param name="text">The string which represents the profile.</param>
        public AcceptedProfile(string text) : base(text) { }

        /// <summary>
        /// Creates a new instance of <see cref="AcceptedProfile"/>.
        /// </summary>
        public AcceptedProfile() : base() { }

        /// <summary>
        /// Gets or sets the Profile for this instance.
        /// </summary>
        [Description("The Profile to be added to the Accepted list")]
        public string Profile
        {
            // Profile reads and writes the inherited Text, so both names always hold the same
            // value and either one changes what IsMatch compares against.
            get { return Text;}
            set { Text = value;}
        }

        /// <summary>
        /// Overridden from <see cref="TextMatchData"/> to restrict access to this property.
        /// </summary>
        [Browsable(false)]
        public override string Text 
        {
            // Only adds the Browsable(false) attribute over the base behaviour, so property grids
            // show Profile rather than offering two editors for one value.
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Overridden from <see cref="TextMatchData"/> to restrict access to this property.
        /// </summary>
        [Browsable(false)]
        public override bool IgnoreCase {
            get
            {
                // No setter exists, so the flag cannot be switched off for a profile rule;
                // matching code that reads it treats Admin and ADMIN as the same profile.
                return true;
            }
        }
    }

    /// <summary>
    /// Converts an object from one type to another type for the <see cref="AcceptedProfile"/>
    /// </summary>
    public class AcceptedProfileConverter : TextMatchDataConverter
    {
        /// <summary>
        /// Converts the given value to the type of this converter.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> that specifies the translation operation.</param>
        /// <param name="value">The <see cref="Object"/> you want to convert.</param>
        /// <returns>An <see cref="Object"/> instance containing the converted item.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // A string is wrapped in a new AcceptedProfile only under a serialization context;
            // other contexts, and non-string values, go to TextMatchDataConverter unchanged.
            if (value is string && context is ISerializationTypeDescriptorContext)
            {
                return new AcceptedProfile((string)value);
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Converts the given value object from this <see cref="TypeConverter"/> to the specified type.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that provides a format context.</param>
        /// <param name="culture">The <see cref="CultureInfo"/> that specifies the translation operation.</param>
        /// <param name="value">The <see cref="Object"/> you want to convert.</param>
        /// <param name="destinationType">The <see cref="Type"/> to convert the value to.</param>
        /// <returns>An <see cref="Object"/> instance containing the converted item.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is AcceptedProfile)
            {
                // Serialization gets ToString(), matching what WriteJson stores; display and other
                // contexts get the raw Text. Values that are not AcceptedProfile, or a target type
                // other than string, are passed to the base converter.
                if (context is ISerializationTypeDescriptorContext)
                {
                    return ((AcceptedProfile)value).ToString();
                }
                else
                {
                    return ((AcceptedProfile)value).Text;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

    }

    /// <summary>
    /// Converts objects to Accepted profile for the purposes of deserilization
    /// </summary>
    public class AcceptedProfileJsonConverter : JsonConverter
    {
        /// <summary>
        /// Returns whether or not a given object type can be converted.
        /// </summary>
        /// <param name="objectType">The <see cref="Type"/> of the object</param>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(AcceptedProfile);
        }

        /// <summary>
        /// Reads a JSON object
        /// </summary>
        /// <param name="reader">The <see cref="JsonReader"/> containing the JSON object</param>
        /// <param name="objectType">The Type of object to convert the JSON to</param>
        /// <param name="existingValue">The existing JSON object, if any</param>
        /// <param name="serializer">The <see cref="JsonSerializer"/> that is serializing the object</param>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The scalar token is converted with ToString and wrapped in a new rule; existingValue
            // is never reused, and a JSON object in this position is not read into properties.
            return new AcceptedProfile(reader.Value.ToString());
        }

        /// <summary>
        /// Writes the AcceptedProfile for the purposes of serializing.
        /// </summary>
        /// <param name="writer">The <see cref="JsonWriter"/> to write the object to</param>
        /// <param name="value">The object to write</param>
        /// <param name="serializer">The <see cref="JsonSerializer"/> that is serializing the object</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The as cast yields null both for a null value and for any other type, and either
            // case raises ArgumentException rather than writing a placeholder.
            AcceptedProfile profile = value as AcceptedProfile;
            if(profile == null)
            {
                throw new ArgumentException("Object is not an AcceptedProfile.");
            }
            // The rule is emitted as one string token, the same shape ReadJson expects when
            // reading it back.
            writer.WriteValue(profile.ToString());
        }
    }
}
