/*
 * Converts key values for a terminal session control in three ways: host keys to and from strings,
 * Windows Forms keys to session function identifiers, and host keys to session function
 * identifiers. The constructor fills two hashtables once, and ConvertTo only reads them. A host
 * key is written as a string in one of two ways: keys in the host table become "@" followed by the
 * enum name, and all other keys become a single character. ConvertFrom reverses both forms. A key
 * that has no table entry converts to function identifier 0.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.COM
{
    public class DriftCOMHostKeysConverter : TypeConverter
	{
		/// <summary>
		/// Both tables must exist before the Add methods run. Hashtable.Add throws on a duplicate
		/// key, so each key may appear only once in each table.
		/// </summary>
		public DriftCOMHostKeysConverter() 
			:base()
		{
			mKeyFormDictionary = new Hashtable();
			mHostKeysDictionary = new Hashtable();
			AddHostKeys();
            AddKeyFormKeys();
		}

		/// <summary>
		/// The function keys do not map in order: F1 goes to ESC30, F2 to ESC41 and F10 to ESC31.
		/// Edit the entries one by one, not as a range. A key combined with a modifier, such as
		/// Keys.F1 | Keys.Shift, is a different value, so it is not found and converts to 0.
		/// </summary>
		private void AddKeyFormKeys()
		{
            //Add the key form keys to the dictionary
            mKeyFormDictionary.Add(Keys.F1, SessionLib.enumKeyFID.DRIFT_ESC30);
            mKeyFormDictionary.Add(Keys.F2, SessionLib.enumKeyFID.DRIFT_ESC41);
            mKeyFormDictionary.Add(Keys.F3, SessionLib.enumKeyFID.DRIFT_ESC47);
            mKeyFormDictionary.Add(Keys.F4, SessionLib.enumKeyFID.DRIFT_ESC48);
            mKeyFormDictionary.Add(Keys.F5, SessionLib.enumKeyFID.DRIFT_ESC49);
            mKeyFormDictionary.Add(Keys.F6, SessionLib.enumKeyFID.DRIFT_ESC50);
            mKeyFormDictionary.Add(Keys.F7, SessionLib.enumKeyFID.DRIFT_ESC51);
            mKeyFormDictionary.Add(Keys.F8, SessionLib.enumKeyFID.DRIFT_ESC52);
            mKeyFormDictionary.Add(Keys.F9, SessionLib.enumKeyFID.DRIFT_ESC53);
            mKeyFormDictionary.Add(Keys.F10, SessionLib.enumKeyFID.DRIFT_ESC31);
            mKeyFormDictionary.Add(Keys.F11, SessionLib.enumKeyFID.DRIFT_ESC32);
            mKeyFormDictionary.Add(Keys.F12, SessionLib.enumKeyFID.DRIFT_ESC33);
            mKeyFormDictionary.Add(Keys.F13, SessionLib.enumKeyFID.DRIFT_ESC34);
            mKeyFormDictionary.Add(Keys.F14, SessionLib.enumKeyFID.DRIFT_ESC35);
            mKeyFormDictionary.Add(Keys.F15, SessionLib.enumKeyFID.DRIFT_ESC36);
            mKeyFormDictionary.Add(Keys.F16, SessionLib.enumKeyFID.DRIFT_ESC37);
            mKeyFormDictionary.Add(Keys.F17, SessionLib.enumKeyFID.DRIFT_ESC38);
            mKeyFormDictionary.Add(Keys.F18, SessionLib.enumKeyFID.DRIFT_ESC39);
            mKeyFormDictionary.Add(Keys.F19, SessionLib.enumKeyFID.DRIFT_ESC40);
            mKeyFormDictionary.Add(Keys.F20, SessionLib.enumKeyFID.DRIFT_ESC42);
            mKeyFormDictionary.Add(Keys.F21, SessionLib.enumKeyFID.DRIFT_ESC43);
            mKeyFormDictionary.Add(Keys.F22, SessionLib.enumKeyFID.DRIFT_ESC44);
            mKeyFormDictionary.Add(Keys.F23, SessionLib.enumKeyFID.DRIFT_ESC45);
            mKeyFormDictionary.Add(Keys.F24, SessionLib.enumKeyFID.DRIFT_ESC46);
            mKeyFormDictionary.Add(Keys.Attn, SessionLib.enumKeyFID.DRIFT_ATTN);
            mKeyFormDictionary.Add(Keys.Back, SessionLib.enumKeyFID.DRIFT_DELL);
            mKeyFormDictionary.Add(Keys.Clear, SessionLib.enumKeyFID.DRIFT_CLEAR);
            mKeyFormDictionary.Add(Keys.Down, SessionLib.enumKeyFID.DRIFT_DOWN);
            mKeyFormDictionary.Add(Keys.Left, SessionLib.enumKeyFID.DRIFT_LEFT);
            mKeyFormDictionary.Add(Keys.Right, SessionLib.enumKeyFID.DRIFT_RIGHT);
            mKeyFormDictionary.Add(Keys.Up, SessionLib.enumKeyFID.DRIFT_UP);
            mKeyFormDictionary.Add(Keys.Delete, SessionLib.enumKeyFID.DRIFT_DELET);
            mKeyFormDictionary.Add(Keys.Tab, SessionLib.enumKeyFID.DRIFT_TAB);
            mKeyFormDictionary.Add(Keys.Enter, SessionLib.enumKeyFID.DRIFT_NEWLINE);
		}

        	private void AddHostKeys()
		{
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.Attn, SessionLib.enumKeyFID.DRIFT_ATTN);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.Backspace, SessionLib.enumKeyFID.DRIFT_DELL);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.Clear, SessionLib.enumKeyFID.DRIFT_CLEAR);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.DownArrow, SessionLib.enumKeyFID.DRIFT_DOWN);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.LeftArrow, SessionLib.enumKeyFID.DRIFT_LEFT);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.RightArrow, SessionLib.enumKeyFID.DRIFT_RIGHT);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.UpArrow, SessionLib.enumKeyFID.DRIFT_UP);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.Del, SessionLib.enumKeyFID.DRIFT_DELET);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.EraseEOF, SessionLib.enumKeyFID.DRIFT_ERASE_EOF);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.Enter, SessionLib.enumKeyFID.DRIFT_NEWLINE);
            mHostKeysDictionary.Add(Text.Utilities.HostKeys.AtSign, SessionLib.enumKeyFID.DRIFT_ESC64);
		}

		/// <summary>
		/// These are the character codes for backspace (8), carriage return (13), tab (9), '@' (64)
		/// and Ctrl+R (18).
		/// </summary>
		public const int Backspace = 8;
        public const int Enter = 13;
        public const int Tab = 9;
        public const int AtSign = 64;
        public const int ControlR = 18;
        #region TypeConvertor abstract method overrides

        private Hashtable mKeyFormDictionary;
        private Hashtable mHostKeysDictionary;

        /// <summary>
        /// The converter adds only string as a source type. Every other source type is left to the
        /// base converter.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// The converter adds only string as a destination here. ConvertTo also handles enumKeyFID,
        /// even though this method does not report it.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                // "@Name" is parsed case-sensitively as a HostKeys name. Enum.TryParse also
                // accepts a number, so "@5" gives the key with value 5. A bare "@" or an unknown
                // name gives AtSign. Any other string gives the key whose value is its first
                // character, so "A" gives 65 and "Ab" also gives 65. An empty string throws
                // IndexOutOfRangeException.
                if(((string)value).StartsWith("@"))
                    return Enum.TryParse(((string)value).Substring(1), out Text.Utilities.HostKeys named) ? named : Text.Utilities.HostKeys.AtSign;
                else
                    return (Text.Utilities.HostKeys)((string)value)[0];
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// For string output, the value must be a HostKeys. For enumKeyFID output, it may be a Keys
        /// or a HostKeys, and the matching table is used.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
               if (value is Text.Utilities.HostKeys)
                {
                    Text.Utilities.HostKeys keyValue = (Text.Utilities.HostKeys)value;
                    // A mapped host key lies above the character range, so it is written as "@" and its
                    // name, which ConvertFrom reads back.
                    if (mHostKeysDictionary.Contains(keyValue))
                    {
                        return "@" + keyValue;
                    }
                    else
                        return new string((Char)keyValue, 1);

                }
                // When the destination is string but the value is not a HostKeys, the result is
                // null and not the base conversion.
                return null;
            }
            else if (destinationType == typeof(SessionLib.enumKeyFID))
            {
                // Only Keys values are looked up in the key form table. HostKeys values go to the
                // host table in the branch below.
                if (value is Keys)
                {
                    Keys keyValue = (Keys)value;
                    SessionLib.enumKeyFID mappedValue = (SessionLib.enumKeyFID)0; //If key not found return value 0
                    if (mKeyFormDictionary.Contains(keyValue))
                    {
                        mappedValue = (SessionLib.enumKeyFID)mKeyFormDictionary[keyValue];
                    }
                    return mappedValue;
                }
                else if (value is Text.Utilities.HostKeys)
                {
                    Text.Utilities.HostKeys keyValue = (Text.Utilities.HostKeys)value;
                    SessionLib.enumKeyFID mappedValue = (SessionLib.enumKeyFID)0; //If key not found return value 0
                    if (mHostKeysDictionary.Contains(keyValue))
                    {
                        mappedValue = (SessionLib.enumKeyFID)mHostKeysDictionary[keyValue];
                    }
                    return mappedValue;
                }
            }
            // This line handles any other destination, and an enumKeyFID request with a value of
            // another type. The base TypeConverter raises NotSupportedException for destinations
            // it cannot convert to.
            return base.ConvertTo(context, culture, value, destinationType);
        }
       
        #endregion
	}
}
