/*
 * Turns a constant value into quoted code text for a comparison: the value is formatted
 * independent of culture, its quotes and backslashes are escaped, and the result is wrapped in
 * double quotes.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Torrovio.Design.Models
{
	public class CompareOperandLiteral : ICompareCodeOperand
	{
		public const string SPECIAL_CHARACTER_REPLACE_PATTERN = @"([\""\\])";

		public CompareOperandLiteral()
		{
		}

		public CompareOperandLiteral(object value)
		{
			Value = value;
			// A null value records typeof(object) as its type; the parameterless constructor
			// leaves Type null.
			Type = value?.GetType() ?? typeof(object);
		}
		
		public object Value { get; set; }
		
		public Type Type { get; set; }

		public string ToStringCode
		{
			get
			{
				if (Value == null)
				{
					return null;
				}

				string text;
				// The order matters here: string and bool both implement IConvertible, so they
				// must be matched before it. For example, true gives "true" and 1.5 gives "1.5" in
				// every culture.
				switch (Value)
				{
					case string stringValue:
						text = stringValue;
						break;
					case bool boolValue:
						text = boolValue.ToString().ToLowerInvariant();
						break;
					case IConvertible convertible:
						text = convertible.ToString(CultureInfo.InvariantCulture);
						break;
					default:
						text = Value.ToString();
						break;
				}

				// Example: He said "hi" becomes "He said \"hi\"", with the outer quotes added
				// here.
				return "\"" + EscapeSpecialCharacters(text) + "\"";
			}
		}

		private string EscapeSpecialCharacters(string input)
		{
			if (string.IsNullOrWhiteSpace(input)) return input;
			return Regex.Replace(input, SPECIAL_CHARACTER_REPLACE_PATTERN, @"\$1");
		}
	}
}
