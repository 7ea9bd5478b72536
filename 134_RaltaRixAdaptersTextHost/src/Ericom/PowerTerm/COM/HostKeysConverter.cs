/*
 * Turns HostKeys values into one-character strings and back through the standard TypeConverter
 * entry points. ConvertFrom reads either an "@"-prefixed member name or the code of the first
 * character. ConvertTo first looks the key up in a HostKeys-to-Keys table built by the constructor
 * and emits the matched key's code, or else the enum's own value, as one character.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.COM
{
    /// <summary>
    /// Converts HostKeys to and from one-character strings for the designer. Strings starting with
    /// "@" name a HostKeys member ("@HKEY_TAB"); any other string uses its first character's code.
    /// </summary>
    public class HostKeysConverter : TypeConverter
    {
        public const int Backspace = 8;		//( == VK_BACK).
        public const int Enter = 13;		//( == VK_RETURN).
        public const int Tab = 9;			//( == VK_TAB).
        public const int AtSign = '@';		//( the same as its ASCII code).
        public const int ControlR = 18;

        Hashtable mKeyFormDictionary;
        /// <summary>
        /// Maps selected HostKeys to the Windows Forms Keys whose numeric code ConvertTo emits;
        /// filled once in the constructor and only read afterwards.
        /// </summary>
        Hashtable mHostKeysDictionary;

        public HostKeysConverter()
        {
            mKeyFormDictionary = new Hashtable();
            mHostKeysDictionary = new Hashtable();

            // Hashtable.Add throws on a duplicate key, so each HostKeys member may be added only
            // once here.
            mHostKeysDictionary.Add(HostKeys.HKEY_DELDEL, Keys.Attn);
            mHostKeysDictionary.Add(HostKeys.HKEY_BKSP, Keys.Back);
            mHostKeysDictionary.Add(HostKeys.HKEY_BREAK, Keys.Clear);
            mHostKeysDictionary.Add(HostKeys.HKEY_DOWN, Keys.Down);
            mHostKeysDictionary.Add(HostKeys.HKEY_LEFT, Keys.Left);
            mHostKeysDictionary.Add(HostKeys.HKEY_RIGHT, Keys.Right);
            mHostKeysDictionary.Add(HostKeys.HKEY_UP, Keys.Up);
            mHostKeysDictionary.Add(HostKeys.HKEY_INSERT, Keys.Insert);
            mHostKeysDictionary.Add(HostKeys.HKEY_HOME, Keys.Home);
            mHostKeysDictionary.Add(HostKeys.HKEY_ENTER, Keys.Enter);
            mHostKeysDictionary.Add(HostKeys.HKEY_TAB, Keys.Tab);
        }

        /// <summary>
        /// Adds string sources to whatever the base TypeConverter already accepts; CanConvertTo
        /// does the same for string targets.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
        {
            if (destinationType == typeof(string))
                return true;
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string s = value as string;
            if (s != null)
            {
                // The length check sends a lone "@" to the character branch, giving (HostKeys)64;
                // "@HKEY_TAB" parses to HostKeys.HKEY_TAB, and an unknown name makes Enum.Parse
                // throw ArgumentException. Otherwise "A" becomes (HostKeys)65 and an empty string
                // throws at s[0].
                if (s.StartsWith("@") && s.Length > 1)
                    return (HostKeys)Enum.Parse(typeof(HostKeys), s.Substring(1));
                else
                    return (HostKeys)s[0];
            }
            // Non-string values fall to the base converter, which throws NotSupportedException for
            // types it cannot handle.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value is HostKeys)
                {
                    HostKeys key = (HostKeys)value;
                    // For example, HKEY_TAB maps to Keys.Tab (9) and yields "\t".
                    if (mHostKeysDictionary.Contains(key))
                    {
                        Keys netKey = (Keys)mHostKeysDictionary[key];
                        return new string((char)(int)netKey, 1);
                    }
                    else
                        return new string((char)(int)key, 1);
                }
            }
            else
                return base.ConvertTo(context, culture, value, destinationType);

            // Reached only when the target is string but the value is not a HostKeys.
            return null;
        }
    }
}
