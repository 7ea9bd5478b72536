using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for strings.
    /// </summary>
    public static class StringExtension
    {
        private const string QUOTE = "\"";

        public static bool EqualsIgnoreCase(this string value, string compareValue)
        {
            return string.Equals(value, compareValue, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIgnoreCase(this string value, string searchValue)
        {
            return value != null && searchValue != null && value.IndexOf(searchValue, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool StartsWithIgnoreCase(this string value, string prefix)
        {
            return value != null && prefix != null && value.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EndsWithIgnoreCase(this string value, string suffix)
        {
            return value != null && suffix != null && value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether the value contains the search value under the given comparison.
        /// </summary>
        public static bool Contains(this string value, string searchValue, StringComparison comparisonType)
        {
            if (searchValue == null)
                throw new ArgumentNullException(nameof(searchValue));
            return value.IndexOf(searchValue, comparisonType) >= 0;
        }

        /// <summary>
        /// Replaces every occurrence of oldValue under the given comparison.
        /// </summary>
        public static string Replace(this string value, string oldValue, string newValue, StringComparison comparisonType)
        {
            if (oldValue == null)
                throw new ArgumentNullException(nameof(oldValue));
            if (oldValue.Length == 0)
                throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));

            var result = new StringBuilder(value.Length);
            int start = 0;
            int index;
            while ((index = value.IndexOf(oldValue, start, comparisonType)) >= 0)
            {
                result.Append(value, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return result.Append(value, start, value.Length - start).ToString();
        }

        /// <summary>
        /// Replaces the given range of the value with the new text.
        /// </summary>
        public static string Replace(this string value, int startIndex, int length, string newValue)
        {
            return value.Remove(startIndex, length).Insert(startIndex, newValue ?? string.Empty);
        }

        /// <summary>
        /// Puts the value in double quotes unless it already stands in them.
        /// </summary>
        public static string AddQuotes(this string value)
        {
            if (value == null)
                return null;
            if (value.Length >= 2 && value.StartsWith(QUOTE, StringComparison.Ordinal) && value.EndsWith(QUOTE, StringComparison.Ordinal))
                return value;
            return QUOTE + value + QUOTE;
        }

        /// <summary>
        /// Removes all double quotes from the value.
        /// </summary>
        public static string RemoveQuotes(this string value)
        {
            return value?.Replace(QUOTE, string.Empty);
        }

        public static string TrimAndRemoveQuotes(this string value)
        {
            return value?.Trim().RemoveQuotes().Trim();
        }

        /// <summary>
        /// Converts a string to a SecureString; null or empty gives null.
        /// </summary>
        public static SecureString ToSecureString(this string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            return value.ToSecureStringAllowEmpty();
        }

        /// <summary>
        /// Converts a string to a SecureString; an empty string gives an empty SecureString, null gives null.
        /// </summary>
        public static SecureString ToSecureStringAllowEmpty(this string value)
        {
            if (value == null)
                return null;
            var secure = new SecureString();
            foreach (char c in value)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// The UTF-8 bytes of the value in base 64.
        /// </summary>
        public static string ToBase64(this string value)
        {
            return value == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// A stable 64 bit hash of the value (the first 8 bytes of its SHA-256).
        /// </summary>
        public static ulong To64BitHash(this string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToUInt64(sha.ComputeHash(Encoding.UTF8.GetBytes(value)), 0);
            }
        }

        /// <summary>
        /// Whether the value parses as an XML document; if not, error holds the reason.
        /// </summary>
        public static bool IsValidXml(this string value, out string error)
        {
            error = null;
            if (string.IsNullOrWhiteSpace(value))
            {
                error = "The content is empty.";
                return false;
            }
            try
            {
                new XmlDocument().LoadXml(value);
                return true;
            }
            catch (XmlException ex)
            {
                error = ex.Message;
                return false;
            }
        }
    }
}
