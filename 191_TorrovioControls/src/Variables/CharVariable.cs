/*
 * A char variable exposing character classification as queries on the stored value, plus case
 * conversions that overwrite it. The classification methods read mValue without taking mValueLock,
 * while the comparison and hex parsing methods do take it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using RaltaRix.Design;

namespace Torrovio.Controls.Variables
{
	[ToolboxBitmap(typeof(CharVariable), "ConnectableVariable.ico")]
	[ToolboxItem(false)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [DesignName("Char")]
	[DefaultConnectableMember("Value", System.Reflection.MemberTypes.Property)]
	[StartingMember("Value", System.Reflection.MemberTypes.Property)]
	[Scope(ConnectableScope.Local)]
	[Browsable(false)]
	public class CharVariable : BaseVariable<char>
	{
		public double GetNumericValue()
		{
			// Returns -1 for a character with no numeric value. For example, '7' gives 7 and 'a'
			// gives -1.
			return char.GetNumericValue(this.mValue);
		}

		public bool IsControl()
		{
			return char.IsControl(this.mValue);
		}

		public bool IsDigit()
		{
			return char.IsDigit(this.mValue);
		}

		public bool IsLetter()
		{
			return char.IsLetter(this.mValue);
		}

		public bool IsLetterOrDigit()
		{
			return char.IsLetterOrDigit(this.mValue);
		}

		public bool IsLower()
		{
			return char.IsLower(this.mValue);
		}

		public bool IsNumber()
		{
			return char.IsNumber(this.mValue);
		}

		public bool IsPunctuation()
		{
			return char.IsPunctuation(this.mValue);
		}

		public bool IsSeparator()
		{
			return char.IsSeparator(this.mValue);
		}

		public bool IsSymbol()
		{
			return char.IsSymbol(this.mValue);
		}

		public bool IsUpper()
		{
			return char.IsUpper(this.mValue);
		}

		public bool IsWhitespace()
		{
			return char.IsWhiteSpace(this.mValue);
		}

		/// <summary>
		/// The converted char is stored through Value and then mValue is returned. ToLower and
		/// ToUpper use the current culture, while the Invariant versions do not.
		/// </summary>
		public char ToLower()
		{
			base.Value = char.ToLower(this.mValue);
			return this.mValue;
		}

		public char ToLowerInvariant()
		{
			base.Value = char.ToLowerInvariant(this.mValue);
			return this.mValue;
		}

		public char ToUpper()
		{
			base.Value = char.ToUpper(this.mValue);
			return this.mValue;
		}

		public char ToUpperInvariant()
		{
			base.Value = char.ToUpperInvariant(this.mValue);
			return this.mValue;
		}

		public override string ToString()
		{
			lock (this.mValueLock)
			{
				return this.mValue.ToString();
			}
		}

		public CompareResult Compare(char value)
		{
			lock (this.mValueLock)
			{
				// Chars compare by UTF-16 code unit, so 'a' (0x61) against 'A' (0x41) gives
				// Greater.
				if (this.mValue > value)
				{
					return CompareResult.Greater;
				}
				if (this.mValue >= value)
				{
					return CompareResult.Equals;
				}
				return CompareResult.Less;
			}
		}

		public bool Equals(char value)
		{
			lock (this.mValueLock)
			{
				return this.mValue.Equals(value);
			}
		}

		public bool SetFromHexEncoding(string hexString, out char output)
		{
			// An empty string also throws ArgumentNullException, not just null.
			if (string.IsNullOrEmpty(hexString))
			{
				throw new ArgumentNullException("hexString");
			}
			output = '\0';
			int value;
			// Accepts exactly four hex digits, or six characters with a "U+" or "0x" prefix in any
			// case, which is then stripped. For example, "U+0041" becomes "0041", parses to 0x41
			// and is stored as 'A'. Any other length returns false with output '\0'.
			switch (hexString.Length)
			{
				case 4:
					break;
				case 6:
					if ((!hexString.StartsWith("U+", StringComparison.InvariantCultureIgnoreCase)) &&
						(!hexString.StartsWith("0X", StringComparison.InvariantCultureIgnoreCase)))
					{
						return false;
					}
					hexString = hexString.Substring(2);
					break;

				default:
					return false;
			}
			// AllowHexSpecifier rejects any sign, whitespace or remaining prefix. Four hex digits
			// are at most 0xFFFF, so the cast to char always fits.
			if (!int.TryParse(hexString, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
			{
				return false;
			}
			lock (this.mValueLock)
			{
				base.Value = (char)value;
				output = this.mValue;
				return true;
			}
		}
	}
}
