/*
 * Checks a proposed component name: it must not be blank, may contain only ASCII letters, digits,
 * spaces, underscores and dashes, and must not be exactly "Name".
 */
using System.Text.RegularExpressions;

namespace RaltaRix.Adapters.Design
{
	public class RenameHelper
	{
		private const string INVALID_CHARACTER_REGEX = "[^a-zA-Z\\d _-]";
		public static bool IsValidStudioName(string name, out string errorMessage)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				errorMessage = "Please enter a name for the new DocumentType.";
				return false;
			}

			if (Regex.IsMatch(name, INVALID_CHARACTER_REGEX))
			{
				errorMessage = "Only alpha-numeric, underscore, dash and space characters allowed.";
				return false;
			}

			// Case-sensitive, so "name" is accepted.
			if (name == "Name")
			{
				errorMessage = "Name is a reserved word. Please enter a different name.";
				return false;
			}

			errorMessage = string.Empty;
			return true;
		}
	}
}
