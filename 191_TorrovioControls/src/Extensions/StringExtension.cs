using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Torrovio.Controls.Extensions {
    /// <summary>
    /// Class StringExtension.
    /// </summary>
    public static class StringExtension {
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is a helper class.")]
        public static string[] ExtendTypes => new[] { "System.String" };

        /// <summary>
        /// Sets the Clipboard to a specified string.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        [ExcludeFromCodeCoverage]
        public static bool CopyTextToClipboard(this string stringValue) {
            //Since clipboard operations must be performed on a STA thread and TorrovioRULES runs as an MTA thread, we
            //  must spawn a sub thread to set the clipboard then wait for it to complete.
            if (string.IsNullOrEmpty(stringValue)) {
                // Clipboard.SetText rejects null or empty text, so those inputs return false
                // without starting a thread.
                return false;
            }

            try {
                var copied = false;
                var thread = new Thread(() => {
                    try {
                        Clipboard.SetText(stringValue);
                        copied = true;
                    } catch {
                        copied = false;
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                // Join blocks the caller until the clipboard thread ends, so the method returns
                // only after the write has run.
                thread.Join();
                return copied;
            } catch {
                // Failures while creating or starting the thread come back as false instead of an
                // exception.
                return false;
            }
        }

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether this string contains all of the values
        /// specified in the values param (case-sensitive).
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static bool ContainsAll(this string stringValue, params string[] values) => ContainsAll(stringValue, StringComparison.Ordinal, values);

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether this string contains all of the values
        /// specified in the values param using the specified comparison method.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="comparisonType"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static bool ContainsAll(this string stringValue, StringComparison comparisonType, params string[] values) {
            // A null array throws. An empty array is satisfied trivially and returns true, even
            // for a null or empty string.
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            if (values.Length == 0)
                return true;

            // With at least one value to find, a null or empty string contains nothing, even when
            // the value is itself empty.
            if (string.IsNullOrEmpty(stringValue))
                return false;

            foreach (var value in values) {
                // One null entry fails the whole check. An empty entry always matches, because
                // IndexOf finds it at 0.
                if ((value == null) || (stringValue.IndexOf(value, comparisonType) == -1)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether the current instance of this string contains any of the values
        /// specified in the values param (case-sensitive).
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static bool ContainsAny(this string stringValue, params string[] values) => ContainsAny(stringValue, StringComparison.Ordinal, values);

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether the current instance of this string contains any of the values
        /// specified in the values param using the specified comparison method.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="comparisonType"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static bool ContainsAny(this string stringValue, StringComparison comparisonType, params string[] values) {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            // Unlike ContainsAll, an empty array returns false, since no value can match.
            if (string.IsNullOrEmpty(stringValue) || values.Length == 0)
                return false;

            foreach (var value in values) {
                // Null entries are skipped rather than failing the check.
                if ((value != null) && (stringValue.IndexOf(value, comparisonType) != -1)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether this instance of this current string does not end with the value
        /// specified in the pattern param.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static bool DoesNotEndWith(this string stringValue, string pattern) =>
            string.IsNullOrEmpty(pattern) || !stringValue.EndsWith(pattern, StringComparison.Ordinal);

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether this string equals the value in the request, ignoring case.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="compareValue"></param>
        /// <returns></returns>
        public static bool EqualsIgnoreCase(this string stringValue, string compareValue) => string.Equals(stringValue, compareValue, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether this string is equal in the array of
        /// string values provided.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        [Description("Determines if this string is in the array of string values provided, using Ordinal comparison.")]
        public static bool IsIn(this string stringValue, params string[] values) => IsIn(stringValue, StringComparison.Ordinal, values);

        /// <summary>
        /// Returns a <see cref="bool"/> indicating whether this string is equal in the array of
        /// string values provided.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="comparisonType"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        [Description("Determines if this string is in the array of string values provided.")]
        public static bool IsIn(this string stringValue, StringComparison comparisonType, params string[] values) {
            if (values == null)
                throw new ArgumentNullException(nameof(values));

            // A null or empty string is never in the list, even when the list holds an empty
            // string or null.
            if (string.IsNullOrEmpty(stringValue) || values.Length == 0)
                return false;

            foreach (var value in values) {
                // With a culture-based comparison type, strings made of different characters can
                // compare equal. Ordinal compares code units exactly.
                if ((value != null) && (string.Compare(stringValue, value, comparisonType) == 0)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the leftmost characters of this string, up to the requested length.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Left(this string stringValue, int length) {
            // Null or empty is returned before the length check, so a negative length throws only
            // for non-empty strings.
            if (string.IsNullOrEmpty(stringValue)) {
                return stringValue;
            }
            if (length < 0) {
                throw new ArgumentOutOfRangeException("length cannot be less than 0.");
            }
            // Lengths beyond the string are clamped: "abcdef".Left(3) is "abc", and Left(10)
            // returns the whole string.
            return stringValue.Substring(0, Math.Min(length, stringValue.Length));
        }

        /// <summary>
        /// Returns the rightmost characters of this string, up to the requested length.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string Right(this string stringValue, int length) {
            if (string.IsNullOrEmpty(stringValue)) {
                return stringValue;
            }
            if (length < 0) {
                throw new ArgumentOutOfRangeException("length cannot be less than 0.");
            }
            // A length beyond the string returns the whole string. Otherwise "abcdef".Right(2) is
            // "ef" and Right(0) is empty.
            if (stringValue.Length < length) {
                return stringValue;
            }
            return stringValue.Substring(stringValue.Length - length);
        }

        /// <summary>
        /// Returns the MD5 hash of this string as an uppercase hexadecimal string.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        public static string ToMd5Hash(this string stringValue) {
            // Null or empty input is returned unchanged, not hashed.
            if (string.IsNullOrEmpty(stringValue)) {
                return stringValue;
            }
            // Encoding.ASCII turns every non-ASCII character into '?' before hashing, so strings
            // that differ only in such characters give the same hash.
            using (MD5 md5Hash = MD5.Create()) {
                // Convert the input string to a byte array and compute the hash.
                var data = Encoding.ASCII.GetBytes(stringValue);
                var hash = md5Hash.ComputeHash(data);

                // Create a new Stringbuilder to collect the bytes
                // and create a string.
                var sBuilder = new StringBuilder();

                // Loop through each byte of the hashed data 
                // and format each one as a hexadecimal string.
                for (var i = 0; i < hash.Length; i++) {
                    // X2 writes each byte as two uppercase hex digits, so the 16-byte MD5 hash
                    // becomes 32 characters.
                    sBuilder.Append(hash[i].ToString("X2"));
                }

                return sBuilder.ToString();
            }
        }

        /// <summary>
        /// Decodes this string from Base64 format.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        public static string DecodeBase64(this string stringValue) {
            if (string.IsNullOrEmpty(stringValue)) {
                return stringValue;
            }
            // Invalid Base64 throws FormatException. The decoded bytes are read as UTF-8, the same
            // encoding EncodeBase64 writes, so the two round-trip.
            byte[] data = Convert.FromBase64String(stringValue);
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// Encodes this string in Base64 format.
        /// </summary>
        /// <param name="stringValue"></param>
        /// <returns></returns>
        public static string EncodeBase64(this string stringValue) {
            if (string.IsNullOrEmpty(stringValue)) {
                return stringValue;
            }
            // Example: "Hi" encodes to "SGk=". Null or empty input is returned unchanged.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(stringValue));
        }

    }
}
