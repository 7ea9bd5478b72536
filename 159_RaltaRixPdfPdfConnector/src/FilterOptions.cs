/*
 * Holds a set of text filter switches and a list of characters to strip, and applies them to an
 * extracted string in a fixed order. The listed characters are removed first. Digits, ASCII
 * letters, control/format characters and spaces are then removed through one regex character
 * class. Finally the value is split into lines for blank-line removal and trimming.
 * IsFilteredValue reports whether any setting is active, and the copy constructor and ClearOptions
 * cover the same seven settings.
 */
#region --- Using directives ---

using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Text;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using System.Text.RegularExpressions;

#endregion //--- Using directives ---

namespace RaltaRix.Pdf.PdfConnector
{
	/// <summary>
	/// Specifies the filter options that are applied to the extracted value.
	/// </summary>
	[Serializable]
	public class FilterOptions
	{
		/// <summary>
		/// Constructs an empty FilterOptions instance.
		/// </summary>
		public FilterOptions()
		{
		}

		/// <summary>
		/// Constructs a FilterOptions instance copying filter options from the specified 
		/// instance.
		/// </summary>
		/// <param name="options">The filter options to copy.</param>
		public FilterOptions(FilterOptions options)
		{
			// The options argument must not be null; all seven settings are copied one by one.
			TrimLines = options.TrimLines;
			RemoveLetters = options.RemoveLetters;
			RemoveNumbers = options.RemoveNumbers;
			RemoveNonPrintable = options.RemoveNonPrintable;
			RemoveBlankLines = options.RemoveBlankLines;
			RemoveSpaces = options.RemoveSpaces;
			RemoveChars = options.RemoveChars;
		}

		/// <summary>
		/// Clears the filter settings.
		/// </summary>
		public void ClearOptions()
		{
			TrimLines = false;
			RemoveNonPrintable = false;
			RemoveNumbers = false;
			RemoveLetters = false;
			RemoveBlankLines = false;
			RemoveSpaces = false;
			// Empty rather than null; GetFilteredValue and IsFilteredValue treat both as no
			// character removal.
			RemoveChars = String.Empty;
		}

		/// <summary>
		/// Applies the filter option settings to the passed in value.  This method is provided for 
		/// backwards capability with DocumentTypeValues, and will not be used for Annotation Fields.
		/// </summary>
		/// <param name="value">The value to apply the settings to.</param>
		/// <returns>The filtered value.</returns>
		public string GetFilteredValue(string value)
		{
			if (String.IsNullOrEmpty(value))
			{
				// Null and empty input are returned unchanged, so a null value never reaches the
				// line splitting below.
				return value;	// Nothing to do
			}

			if (!String.IsNullOrEmpty(RemoveChars))
			{
				// First do the RemoveChars value...
				HashSet<char> removeChars = new HashSet<char>(RemoveChars);
				// The HashSet drops duplicate characters, so for RemoveChars "-/-" only two
				// Replace passes run, removing every '-' and every '/'.
				StringBuilder sb = new StringBuilder(value);
				foreach(char c in removeChars)
					sb = sb.Replace(c.ToString(), String.Empty);
				value = sb.ToString();
			}
			// Now build the regexp for char removal
			StringBuilder exp = new StringBuilder();
			if (RemoveNumbers)
			{
				exp.Append(@"\d");
			}
			if (RemoveLetters)
			{
				exp.Append("A-Za-z");
			}
			if (RemoveNonPrintable)
			{
				// \p{C} also matches control characters such as '\r' and '\n', so with this flag
				// set the line step below sees the value as a single line.
				exp.Append(@"\p{C}");
			}
			if (RemoveSpaces)
			{
				exp.Append(" ");
			}
			// The pieces form one bracket class: with RemoveNumbers and RemoveSpaces set the
			// pattern is [\d ], so "12 ab" becomes "ab". With no flag set the class would be
			// empty, which is why the regex runs only on a non-empty string.
			string matchAnyOf = exp.ToString();
			if (!String.IsNullOrEmpty(matchAnyOf))
			{
				value = Regex.Replace(value, "[" + matchAnyOf + "]", String.Empty);

			}
			if (RemoveBlankLines || TrimLines)
			{
				List<string> lines = new List<string>();
				// Lines are split on '\n' only, so a '\r' from CRLF text stays at the end of each
				// line; IsNullOrWhiteSpace and Trim both treat it as whitespace.
				foreach (string line in value.Split('\n'))
				{
					if (RemoveBlankLines && String.IsNullOrWhiteSpace(line))
						continue;
					if (TrimLines)
					{
						lines.Add(line.Trim());
					}
					else
					{
						lines.Add(line);
					}
				}
				// Rejoined with '\n' only, so trimmed CRLF lines come out LF-separated, while
				// untrimmed lines keep their '\r'.
				value = String.Join("\n", lines);
			}
			return value;
		}

		/// <summary>
		/// Returns whether any value filtering option is set.
		/// </summary>
		public bool IsFilteredValue
		{
			get
			{
				return TrimLines
					|| RemoveLetters
					|| RemoveNumbers
					|| RemoveNonPrintable
					|| RemoveBlankLines
					|| RemoveSpaces
					|| !string.IsNullOrEmpty(RemoveChars);
			}
		}

		/// <summary>
		/// When true, trim lines within the value property on the way out.
		/// </summary>
		public bool TrimLines { get; set; }

		/// <summary>
		/// When true, the selected value fields return the value with letters removed (backwards capability for DocumentTypeValues only).
		/// </summary>
		public bool RemoveLetters { get; set; }

		/// <summary>
		/// When true, the selected value fields return the value with numbers removed (backwards capability for DocumentTypeValues only).
		/// </summary>
		public bool RemoveNumbers { get; set; }

		/// <summary>
		/// When true, the selected value fields return the value with non-printable characters removed (backwards capability for DocumentTypeValues only).
		/// </summary>
		public bool RemoveNonPrintable { get; set; }

		/// <summary>
		/// When true, the selected value fields return the value with any lines with only whitespace removed (backwards capability for DocumentTypeValues only).
		/// </summary>
		public bool RemoveBlankLines { get; set; }

		/// <summary>
		/// When true, the selected value fields return the value with spaces removed (backwards capability for DocumentTypeValues only).
		/// </summary>
		public bool RemoveSpaces { get; set; }

		/// <summary>
		/// The characters to remove from the value (backwards capability for DocumentTypeValues only).
		/// </summary>
		public string RemoveChars { get; set; }
	}
}
