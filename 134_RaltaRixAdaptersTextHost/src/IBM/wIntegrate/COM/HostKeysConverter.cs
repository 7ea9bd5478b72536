using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using System.Collections;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.IBM.wIntegrate.COM
{
	/// <summary>
	///    Converter class to convert between HostKeys values and their string form.
	///    Converting COM types to their .NET counterparts using Type Converters
	///    is a common technique in cases where the runtime callable wrapper (RCW) cannot
	///    provide complete marshaling functionality.
	/// </summary>
	public class HostKeysConverter : TypeConverter
	{
		#region Fields

        public const Int32 Backspace = 8;
        public const Int32 Enter = 13;
        public const Int32 Tab = 9;
        public const Int32 AtSign = 64;
        public const Int32 ControlR = 18;

        private Hashtable mKeyFormDictionary;
        private Hashtable mHostKeysDictionary;

		#endregion // Fields

		public HostKeysConverter()
		{
            mKeyFormDictionary = new Hashtable();
            
            // Maps special host keys to standard keyboard keys. Hashtable.Add throws on a repeated
            // key, so each HostKeys value may appear only once.
            mHostKeysDictionary = new Hashtable();
            mHostKeysDictionary.Add(HostKeys.F11, Keys.Attn);
            mHostKeysDictionary.Add(HostKeys.BackSpace, Keys.Back);
            mHostKeysDictionary.Add(HostKeys.ErasePage, Keys.Clear);
            mHostKeysDictionary.Add(HostKeys.NextField, Keys.Down);
            mHostKeysDictionary.Add(HostKeys.LeftKey, Keys.Left);
            mHostKeysDictionary.Add(HostKeys.RightKey, Keys.Right);
            mHostKeysDictionary.Add(HostKeys.UpArrow, Keys.Up);
            mHostKeysDictionary.Add(HostKeys.DeleteChar, Keys.Delete);
            mHostKeysDictionary.Add(HostKeys.EndKey, Keys.End);
            mHostKeysDictionary.Add(HostKeys.Enter, Keys.Return);
            mHostKeysDictionary.Add(HostKeys.HomeKey, Keys.Home);

		}
				
		#region Overrides

		// Overrides the CanConvertFrom method to allow the caller to determine whether this converter
		// supports converting from values of a given type
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Strings are the only source type handled here; others defer to the base converter.
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		// Overrides the CanConvertTo method to allow the caller to determine whether this converter
		// supports converting to values of a given type.
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
            if (destinationType == typeof(string))
				return true;

			return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Overrides the ConvertFrom method to allow the caller to convert a value of a given type to a HostKeys Enum.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			// A null or non-string value falls through to the base converter, which throws
			// NotSupportedException.
			string k = value as string;
			if (k != null)
			{
                // key string 
                if (k.StartsWith("@") && k.Length > 1)
                {
                    return (HostKeys)Enum.Parse(typeof(HostKeys), k.Substring(1));
                }
                else
                {
                    // Any other char directly
                    return (HostKeys)k[0];
                }
			}
			return base.ConvertFrom(context, culture, value); // Anything else use default converter
		}

		/// <summary>
		/// Overrides the ConvertTo method to allow the caller to convert a HostKeys Enum into 
		/// a value of a given type.
		/// </summary>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
            if (destinationType == typeof(string))
			{
                // key to string
                if (value is HostKeys)
                {
                    HostKeys thisKey = (HostKeys)value;

                    // Keys not in the table skip this branch and use their own numeric value as
                    // the character code.
                    if (mHostKeysDictionary.Contains(thisKey))  
                    {
                        Keys thisFormKey = (Keys)mHostKeysDictionary[thisKey];
                        // The character is the Windows Forms key code, e.g. HostKeys.BackSpace
                        // maps to Keys.Back (8), giving a one-character string holding char 8.
                        return new string((char)thisFormKey, 1);
                    }
                    else
                    {
                        // just cast these as the char codes are the same
                        return new string((char)thisKey, 1);
                    }
                }   
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            // Reached only for a string destination when the value is not a HostKeys, so such
            // values give null rather than going to the base converter.
            return null;

		}

		#endregion // Overrides
	}
}
