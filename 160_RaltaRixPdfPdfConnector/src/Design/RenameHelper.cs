/*
 * Holds static helpers for checking and generating component names. All three share one character
 * rule: letters, digits, space, underscore and hyphen.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    /// <summary>
    /// Helper class used for Renaming
    /// </summary>
    public class RenameHelper
    {
        /// <summary>
        /// Matches any single character outside that set; it is used both to reject names and to
        /// replace characters.
        /// </summary>
        const string INVALID_CHARACTER_REGEX = @"[^a-zA-Z\d _-]";

        /// <summary>
        /// Studio Name validity.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool IsValidStudioName(string name, out string errorMessage)
        {
            // Null, empty or all-whitespace names fail first, with a message that refers to a new
            // DocumentType.
            if (String.IsNullOrWhiteSpace(name))
            {
                errorMessage = "Please enter a name for the new DocumentType.";
                return false;
            }

            // validate other file name chars
            if (Regex.IsMatch(name, INVALID_CHARACTER_REGEX))
            {
                errorMessage = "Only alpha-numeric, underscore, dash and space characters allowed.";
                return false;
            }

            // validate rsrv word
            if (name == "Name")
            {
                // The check is exact and case-sensitive: "Name" is rejected, while "name" or
                // "Name1" pass.
                errorMessage = "Name is a reserved word. Please enter a different name.";
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Accepts a name as input which may already contain a number as suffix. 
        /// It may be a 
        ///     1) pure name "PdfConnector" (no numeric suffix)
        /// or 
        ///     2) name with numeric suffix "PdfConnector1" 
        /// The returned value will
        ///     1) For pure name - Name followed by 1 ie. PdfConnector1
        ///     2) If there's a numeric suffix, the numeric suffix will be incremented by 1 and returned as output
        /// eg. 
        /// Input -> Output
        ///     "PdfConnector"  -> PdfConnector1
        ///     "PdfConnector1" -> PdfConnector2
        /// </summary>
        public static string IncrementName(string name)
        {
            // Matches only the trailing run of digits, so "Doc2a" has no suffix and gives
            // "Doc2a1".
            var match = Regex.Match(name, @"\d+$");

            int suffix;
            string nPrefix;

            // For example "Doc09" parses to 9 with prefix "Doc" and gives "Doc10", so leading
            // zeros are not kept; a run of digits too large for an int makes int.Parse throw.
            if (match.Success)
            {
                // name contains numeric suffix
                suffix = int.Parse(match.Value);
                // The prefix is everything before the digits, so "Doc9" splits into "Doc" and 9.
                nPrefix = name.Substring(0, match.Index);
            }
            else
            {
                suffix = 0;
                nPrefix = name;
            }

            // A name with no suffix counts as 0, so "Doc" becomes "Doc1".
            return nPrefix + (suffix + 1).ToString();
        }

        /// <summary>
        /// Converts illegal characters to -. Used in ObjNav auto naming.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string FilterInvalidCharacters(string name)
        {
            // Each disallowed character is replaced by one hyphen, so "a.b@c" becomes "a-b-c" and
            // the length does not change.
            return Regex.Replace(name, INVALID_CHARACTER_REGEX, "-");
        }
    }
}
