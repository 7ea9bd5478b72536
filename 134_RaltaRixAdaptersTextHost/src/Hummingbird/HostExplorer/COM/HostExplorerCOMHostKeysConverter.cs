/*
 * Converts between strings and key values for property editing. A HostKeys or Keys value becomes
 * either a two-character mnemonic starting with "@" or a single character whose code is the enum's
 * numeric value, and strings convert back to HostKeys. The constructor fills two tables that both
 * conversion methods read. One maps Keys to mnemonics; the other maps HostKeys to a Keys value or
 * directly to a mnemonic string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.COM
{
	public class HostExplorerCOMHostKeysConverter : TypeConverter
	{
		public HostExplorerCOMHostKeysConverter()
		{
			// Both tables are filled only here and are only read afterward.
			mKeyFormDictionary = new System.Collections.Hashtable();
			mHostKeysDictionary = new System.Collections.Hashtable();

			mKeyFormDictionary.Add( Keys.Enter, "@E" );
			mKeyFormDictionary.Add( Keys.Down, "@V" );
			mKeyFormDictionary.Add( Keys.Left, "@L" );
			mKeyFormDictionary.Add( Keys.Right, "@Z" );
			mKeyFormDictionary.Add( Keys.Up, "@U" );
			mKeyFormDictionary.Add( Keys.Delete, "@D" );
			mKeyFormDictionary.Add( Keys.End, "@q" );
			mKeyFormDictionary.Add( Keys.Home, "@0" );

			mHostKeysDictionary.Add( HostKeys.Attn, Keys.Attn );
			mHostKeysDictionary.Add( HostKeys.Backspace, Keys.Back );
			mHostKeysDictionary.Add( HostKeys.Clear, Keys.Clear );
			mHostKeysDictionary.Add( HostKeys.CursorDown, Keys.Down );
			mHostKeysDictionary.Add( HostKeys.CursorLeft, Keys.Left );
			mHostKeysDictionary.Add( HostKeys.CursorRight, Keys.Right );
			mHostKeysDictionary.Add( HostKeys.CursorUp, Keys.Up );
			mHostKeysDictionary.Add( HostKeys.Delete, Keys.Delete );
			mHostKeysDictionary.Add( HostKeys.End, Keys.End );
			// Enter is stored as its mnemonic string rather than as a Keys value, so ConvertTo
			// returns it as is and ConvertFrom can match it.
			mHostKeysDictionary.Add( HostKeys.Enter, "@E" );
			mHostKeysDictionary.Add( HostKeys.Home, Keys.Home );
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if(sourceType == typeof(string))	
				return true;
			else
				return base.CanConvertFrom(context, sourceType);
		}
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if(destinationType == typeof(string))
				return true;
			else
				return base.CanConvertTo(context, destinationType); 
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string keystr = value as string;

			if(keystr != null)
			{
				if(keystr.StartsWith("@"))
				{
					// Each entry's value is compared with string.Equals, so only string-valued
					// entries can match. With the entries above, "@E" gives HostKeys.Enter and any
					// other "@" string returns null.
					foreach(DictionaryEntry entry in mHostKeysDictionary)
					{
						if(keystr.Equals(entry.Value))
							return entry.Key;
					}
					return null;
				}
				else
					return (HostKeys)keystr[0];
			}
			else
				return base.ConvertFrom(context, culture, value);
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if( destinationType == typeof(string))
			{
				if(value is HostKeys)
				{
					HostKeys key = (HostKeys)value;
					if(mHostKeysDictionary.Contains(key))
					{
						if(mHostKeysDictionary[key] is Keys)
						{
							Keys k = (Keys)mHostKeysDictionary[key];
							// A key with a mnemonic, such as Keys.Left, gives it ("@L"); any other Keys
							// value becomes a single character, for example Keys.Back (8) gives "\b".
							if(mKeyFormDictionary.Contains(k))
								return mKeyFormDictionary[k];
							return new string((char)(int)k, 1);
						}
						else if (mHostKeysDictionary[key] is string)
							return mHostKeysDictionary[key];
					}
					else
						return new string((char)(int)key, 1);
				}
				else if(value is Keys)
				{
					Keys k = (Keys)value;
					if(mKeyFormDictionary.Contains(k))
						return mKeyFormDictionary[k];
					else
						return new string((char)(int)k, 1);
				}
			}
			else 
				return base.ConvertTo(context, culture, value, destinationType);

			// This is reached for a string target when value is neither HostKeys nor Keys, or when
			// a HostKeys entry holds neither a Keys value nor a string.
			return null;
		}

		public const int Backspace = 8;
		public const int Enter = 13;
		public const int Tab = 9;
		public const int AtSign = 64;
		public const int ControlR = 18;
	
		/// <summary>
		/// This table is consulted both for Keys values passed in directly and for HostKeys entries
		/// that map to a Keys value.
		/// </summary>
		Hashtable mKeyFormDictionary;
		/// <summary>
		/// Values are of mixed type, Keys or string, so readers test each one with "is" before
		/// casting.
		/// </summary>
		Hashtable mHostKeysDictionary;
	}
}
