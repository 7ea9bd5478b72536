using System;
using System.Globalization;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Services
{
	/// <summary>
	/// Represents file naming rules service.
	/// </summary>
	[RegistrationAttribute(RegistrationType.Transient)]
	public class FileNamingRulesService : IFileNamingRulesService
	{
		/// <summary>
		/// Performs the file name validation.
		/// </summary>
		/// <param name="name">A file name.</param>
		/// <returns>True when a file name is valid per the rule; false otherwise.</returns>
		public bool IsValidName(string name)
		{
			// Null, empty and whitespace-only names are rejected before any character is checked.
			if (string.IsNullOrWhiteSpace(name))
			{
				return false;
			}

			for (int i = 0; i < name.Length; i++)
			{
				char ch = name[i];
				// A single disallowed character fails the whole name. "a.txt" is invalid because
				// '.' is not in the default set.
				bool isValidChar = FileNamingRulesService.IsValidChar(ch);
				if (!isValidChar)
				{
					// NOTE: one of the characters is invalid
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Performs the file name validation.
		/// </summary>
		/// <param name="name">A file name.</param>
		/// <param name="validCharacters">A list of valid characters.</param>
		/// <returns>True when a file name is valid per the rule; false otherwise.</returns>
		public bool IsValidName(string name, params char[] validCharacters)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return false;
			}

			// An empty or null list falls back to the default rule.
			if (validCharacters == null || !validCharacters.Any())
			{
				return IsValidName(name);
			}

			// Listed characters are exempt and the rest must still pass IsValidChar. With '.'
			// listed, "a.txt" is valid.
			return name   // NOTE: remove all the valid characters from the name and diagnose the remainder
				.Where(ch => !validCharacters.Contains(ch))
				.All(FileNamingRulesService.IsValidChar);
		}

		protected internal static bool IsValidChar(char ch)
		{
			if (ch == '_' || ch == '-')
			{
				// NOTE: allow underscore and dash
				return true;
			}

			UnicodeCategory category = char.GetUnicodeCategory(ch);
			// Spaces count as valid, so "my file" passes. Punctuation other than '_' and '-'
			// fails.
			if (category == UnicodeCategory.UppercaseLetter ||
				category == UnicodeCategory.LowercaseLetter ||
				category == UnicodeCategory.LetterNumber ||
				category == UnicodeCategory.TitlecaseLetter ||
				category == UnicodeCategory.DecimalDigitNumber ||
				category == UnicodeCategory.SpaceSeparator)
			{
				// NOTE: Letters, Decimal Digits, and Space are Ok
				return true;
			}

			return false;
		}
	}
}
