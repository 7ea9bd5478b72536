/*
 * Reads typed attribute values from an XPathNavigator positioned on a configuration section.
 * Whenever a value is missing or cannot be parsed, it falls back to a caller-supplied default and
 * traces an error under the caller's category. Every reader first fetches the raw text through
 * SerializationHelper and treats null or empty text as missing. For bool and int, the text then
 * goes to ConvertToBool or ConvertToInt, which do the parsing and trace their own parse failures.
 * Bad or absent data is reported by a trace and the default, not by an exception raised in this
 * class.
 */
using System;
using System.Xml.XPath;

using RaltaRix.Diagnostics;
using RaltaRix.Serialization;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Provides methods to read different config settings of different types from the config XpathNavigator.
    /// </summary>
    public static class ConfigSettingsHelper
    {
        /// <summary>
        /// Reads a boolean attribute from the navigator.
        /// </summary>
        /// <param name="navigator">Navigator object containing the attribute.</param>
        /// <param name="attributeName">Name of the attribute to read.</param>
        /// <param name="defaultValue">Default value if the attribute is not found or can not be parsed.</param>
        /// <param name="traceCategory">Category to use when logging any errors.</param>
        /// <returns>The value of the attribute or the default value.</returns>
        public static bool ReadBoolAttribute(XPathNavigator navigator, string attributeName, bool defaultValue, string traceCategory)
        {
            // Attribute name matching is case-sensitive here, because ignoreCase is passed as
            // false.
            return ReadBoolAttribute(navigator, attributeName, defaultValue, traceCategory, false);
        }

        /// <summary>
        /// Reads a boolean attribute from the navigator.
        /// </summary>
        /// <param name="navigator">Navigator object containing the attribute.</param>
        /// <param name="attributeName">Name of the attribute to read.</param>
        /// <param name="defaultValue">Default value if the attribute is not found or can not be parsed.</param>
        /// <param name="traceCategory">Category to use when logging any errors.</param>
        /// <param name="ignoreCase">Set to true to ignore case while reading.</param>
        /// <returns>The value of the attribute or the default value.</returns>
        public static bool ReadBoolAttribute(XPathNavigator navigator, string attributeName, bool defaultValue, string traceCategory, bool ignoreCase)
        {
            // The ignoreCase flag is forwarded to SerializationHelper's lookup; apart from the
            // StringComparison overload of ReadStringAttribute, this is the only reader here that
            // offers case control.
            string value = value = SerializationHelper.GetAttributeValue(navigator, attributeName, ignoreCase);
            // An attribute that is present but empty is handled like a missing one: it is traced
            // as absent and the default is returned without ever reaching ConvertToBool.
            if (string.IsNullOrEmpty(value))
            {
                Diagnostic.TraceError(traceCategory, string.Format("Error parsing RuntimeConfig. '{0}' section does not have '{1}' attribute.", navigator.Name, attributeName));
                return defaultValue;
            }
            else
            {
                // For example, "True" or " false " parse because bool.TryParse ignores case and
                // surrounding whitespace. "1" or "yes" fail, returning defaultValue after a second
                // trace from ConvertToBool.
                return ConvertToBool(value, attributeName, defaultValue, traceCategory);
            }
        }

        /// <summary>
        /// Reads an integer attribute from the navigator.
        /// </summary>
        /// <param name="navigator">Navigator object containing the attribute.</param>
        /// <param name="attributeName">Name of the attribute to read.</param>
        /// <param name="defaultValue">Default value if the attribute is not found or can not be parsed.</param>
        /// <param name="traceCategory">Category to use when logging any errors.</param>
        /// <returns>The value of the attribute or the default value.</returns>
        public static int ReadIntAttribute(XPathNavigator navigator, string attributeName, int defaultValue, string traceCategory)
        {
            // Unlike the bool reader, this uses the two-argument GetAttributeValue, so no case
            // option is passed through.
            string value = SerializationHelper.GetAttributeValue(navigator, attributeName);
            if (string.IsNullOrEmpty(value))
            {
                Diagnostic.TraceError(traceCategory, string.Format("Error parsing RuntimeConfig. '{0}' section does not have '{1}' attribute.", navigator.Name, attributeName));
                return defaultValue;
            }
            else
            {
                // For example, "42" yields 42, while "4.2" or "3000000000" (beyond Int32.MaxValue)
                // fail TryParse and yield defaultValue with a trace.
                return ConvertToInt(value, attributeName, defaultValue, traceCategory);
            }
        }

        /// <summary>
        /// Reads a string attribute from the navigator.
        /// </summary>
        /// <param name="navigator">Navigator object containing the attribute.</param>
        /// <param name="attributeName">Name of the attribute to read.</param>
        /// <param name="defaultValue">Default value if the attribute is not found or can not be parsed.</param>
        /// <param name="traceCategory">Category to use when logging any errors.</param>
        /// <returns>The value of the attribute or the default value.</returns>
        public static string ReadStringAttribute(XPathNavigator navigator, string attributeName, string defaultValue, string traceCategory)
        {
            string value = SerializationHelper.GetAttributeValue(navigator, attributeName);
            // Because empty text counts as missing, this reader returns an empty string only when
            // defaultValue itself is empty.
            if (string.IsNullOrEmpty(value))
            {
                Diagnostic.TraceError(traceCategory, string.Format("Error parsing RuntimeConfig. '{0}' section does not have '{1}' attribute.", navigator.Name, attributeName));
                return defaultValue;
            }
            else
            {
                // The text is returned as read, with no trimming or validation here.
                return value;
            }
        }

        /// <summary>
        /// Reads a string attribute from the navigator.
        /// </summary>
        /// <param name="navigator">Navigator object containing the attribute.</param>
        /// <param name="attributeName">Name of the attribute to read.</param>
        /// <param name="defaultValue">Default value if the attribute is not found or can not be parsed.</param>
        /// <param name="traceCategory">Category to use when logging any errors.</param>
        /// <param name="attributeNameStringComparison">The StringComparison used for the attributeName</param>
        /// <returns>The value of the attribute or the default value.</returns>
        public static string ReadStringAttribute(XPathNavigator navigator, string attributeName, string defaultValue, string traceCategory, StringComparison attributeNameStringComparison)
        {
            //Use Dictionary
            var d = SerializationHelper.GetAttributes(navigator);

            // Every attribute name is compared with the caller's StringComparison, so
            // OrdinalIgnoreCase lets "Timeout" match "timeout". If several names differ only by
            // case, the first in the collection's enumeration order wins.
            foreach(var key in d.Keys)
            {
                if(key.Equals(attributeName, attributeNameStringComparison))
                {
                    // Unlike the other readers, a matching attribute is returned as is, even when
                    // its value is empty, instead of being replaced by defaultValue.
                    return d[key];
                }
            }

            // This is reached only when no name matched. The message includes the comparison used,
            // so a case mismatch can be told apart from an attribute that is truly absent.
            Diagnostic.TraceError(traceCategory, string.Format("Error parsing Configuration file. '{0}' section does not have '{1}' attribute, using StringComparison '{2}'.", navigator.Name, attributeName, attributeNameStringComparison.ToString()));
            return defaultValue;
        }

        #region Helpers
        /// <summary>
        /// Converts a string to a bool.
        /// </summary>
        /// <param name="value">String value to convert.</param>
        /// <param name="settingName">Name of the settings that is being converted. Logged with errors.</param>
        /// <param name="defaultValue">Value returned if the string value could not be converted.</param>
        /// <param name="traceCategory">Category to use when logging any errors.</param>
        /// <returns>Converted bool value or the default value.</returns>
        public static bool ConvertToBool(string value, string settingName, bool defaultValue, string traceCategory)
        {
            bool result;
            // A null value fails TryParse rather than throwing, so direct callers passing null
            // also get defaultValue.
            if (bool.TryParse(value, out result))
            {
                return result;
            }
            else
            {
                // The raw text is included in the trace so the offending value can be seen in the
                // log.
                Diagnostic.TraceError(traceCategory, "Error reading configuration.  Could not convert setting to bool.  Name: " + settingName + " Value: " + value);
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts a string to a int.
        /// </summary>
        /// <param name="value">String value to convert.</param>
        /// <param name="settingName">Name of the settings that is being converted. Logged with errors.</param>
        /// <param name="defaultValue">Value returned if the string value could not be converted.</param>
        /// <param name="traceCategory">Category to use when logging any errors.</param>
        /// <returns>Converted int value or the default value.</returns>
        public static int ConvertToInt(string value, string settingName, int defaultValue, string traceCategory)
        {
            int result;
            // int.TryParse uses the current culture's integer rules; a null value fails rather
            // than throwing.
            if (int.TryParse(value, out result))
            {
                return result;
            }
            else
            {
                // As with bool, the setting name and raw value are traced and the default is
                // returned.
                Diagnostic.TraceError(traceCategory, "Error reading configuration.  Could not convert setting to int.  Name: " + settingName + " Value: " + value);
                return defaultValue;
            }
        }
        #endregion

    }
}
