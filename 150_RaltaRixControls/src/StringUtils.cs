/*
 * Exposes common System.String and Regex operations as instance methods that take the string to
 * work on as their first argument and return a new value, so each one can be wired up as a member
 * of the component. No state is kept apart from the designer container, so calls can come in any
 * order and never affect one another. Most methods pass their arguments straight to System.String
 * or Regex, so exceptions for null or out-of-range input reach the caller unchanged. The methods
 * that add their own handling are Contains, the three-argument Substring, the Split and Join
 * overloads and IsDBNullOrEmpty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Security.Principal;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Summary description for StringUtils.
	/// </summary>
    [ToolboxBitmap(typeof(StringUtils), "StringUtils.bmp")]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [RaltaRix.Design.DefaultConnectableMember("Value", MemberTypes.Property), StartingMember("Value", MemberTypes.Property)]
	public class StringUtils : System.ComponentModel.Component
	{
		/// <summary>
		/// Designer container created by InitializeComponent and released in Dispose; no child
		/// components are added to it here.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Constructor
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}

        /// <summary>
        /// Adding this component to the host container ties its disposal to that container; a null
        /// container throws before InitializeComponent runs.
        /// </summary>
        public StringUtils(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }

        public StringUtils()
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            InitializeComponent();
        }
		#endregion

        #region Length, Concat Functions
        /// <summary>
        /// Counts UTF-16 code units; there is no null check, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Common)]
        public int Length(String stringValue)
        {
            return stringValue.Length;
        }
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public String Concat(String stringValue, String stringAdd)
        {
            // The + operator treats null operands as empty strings, so Concat("a", null) returns
            // "a"; the same holds for the longer fixed overloads.
            return (stringValue + stringAdd);
        }
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public String Concat(String stringValue, String stringAdd1, String stringAdd2)
        {
            return (stringValue + stringAdd1 + stringAdd2);
        }
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public String Concat(String stringValue, String stringAdd1, String stringAdd2, String stringAdd3)
        {
            return (stringValue + stringAdd1 + stringAdd2 + stringAdd3);
        }
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public String Concat(String stringValue, String stringAdd1, String stringAdd2, String stringAdd3, String stringAdd4)
        {
            return (stringValue + stringAdd1 + stringAdd2 + stringAdd3 + stringAdd4);
        }
        /// <summary>
        /// Builds the result with repeated +=, so each argument creates a new string; with no
        /// arguments the result is String.Empty, while a null array makes the foreach throw.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Common)]
        public String Concat(params String[] list)
        {
            String v = String.Empty;
            foreach (String s in list)
            {
                v += s;
            }
            return v;
        }
        [MemberVisibility(MemberVisibilityLevel.Common)]
        public bool Contains(String stringValue, String seekString)
        {
            // A null or empty stringValue returns false without searching; otherwise IndexOf uses
            // a culture-sensitive search, and an empty seekString is found at 0, so
            // Contains("abc", "") is true but Contains("", "") is false.
            if (!String.IsNullOrEmpty(stringValue) && stringValue.IndexOf(seekString) > -1)
            {
                return true;
            }
            return false;
        }
        #endregion
        #region Substring Functions
        [MemberVisibility(MemberVisibilityLevel.Common)]
        public String Substring(String stringValue, int startIndex)
        {
            // startIndex equal to the length returns an empty string; a negative value or one past
            // the end throws ArgumentOutOfRangeException.
            return stringValue.Substring(startIndex);
        }
        [MemberVisibility(MemberVisibilityLevel.Common)]
        public String Substring(String stringValue, int startIndex, int length)
        {
            // Clamps the length: when the requested range would run past the end, the tail from
            // startIndex is returned instead of throwing. For "hello", start 3 and length 5: 3 > 5
            // - 5 = 0, so the result is "lo". For start 1 and length 2: 1 > 3 is false, so the
            // result is "el".
            if (startIndex > (stringValue.Length - length))
            {
                return stringValue.Substring(startIndex);
            }
            else
            {
                return stringValue.Substring(startIndex, length);
            }
        }
        #endregion
        #region Advanced Common Functions
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Replace(String stringValue, String oldValue, String newValue)
        {
            // Replaces every occurrence; a null or empty oldValue makes String.Replace throw.
            return stringValue.Replace(oldValue, newValue);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int IndexOf(String stringValue, String match, int startIndex, int count)
        {
            // Searches only the window from startIndex across count characters, but the returned
            // position counts from the start of the whole string; -1 means not found.
            return stringValue.IndexOf(match, startIndex, count);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int IndexOf(String stringValue, String match, int startIndex)
        {
            return stringValue.IndexOf(match, startIndex);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int IndexOf(String stringValue, String match)
        {
            return stringValue.IndexOf(match);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int LastIndexOf(String stringValue, String match, int startIndex, int count)
        {
            // Searches backward, starting at startIndex and moving toward the start of the string,
            // across count characters.
            return stringValue.LastIndexOf(match, startIndex, count);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int LastIndexOf(String stringValue, String match, int startIndex)
        {
            return stringValue.LastIndexOf(match, startIndex);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public int LastIndexOf(String stringValue, String match)
        {
            return stringValue.LastIndexOf(match);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public bool StartsWith(String stringValue, String match)
        {
            // Uses culture-sensitive comparison, as does EndsWith below.
            return stringValue.StartsWith(match);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public bool EndsWith(String stringValue, String match)
        {
            return stringValue.EndsWith(match);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Insert(String stringValue, int startIndex, String newValue)
        {
            // startIndex may equal the length, which appends newValue.
            return stringValue.Insert(startIndex, newValue);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Remove(String stringValue, int startIndex)
        {
            // The count is everything from startIndex to the end, so only the first startIndex
            // characters are kept: Remove("hello", 2) returns "he".
            return stringValue.Remove(startIndex, stringValue.Length - startIndex);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Remove(String stringValue, int startIndex, int count)
        {
            return stringValue.Remove(startIndex, count);
        }
        [MemberVisibility(MemberVisibilityLevel.Common)]
        public String Trim(String stringValue)
        {
            return stringValue.Trim();
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String ToUpper(String stringValue)
        {
            // Case conversion uses the current culture, as does ToLower below.
            return stringValue.ToUpper();
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String ToLower(String stringValue)
        {
            return stringValue.ToLower();
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String PadRight(String stringValue, int totalWidth)
        {
            // Pads with spaces up to totalWidth; a width at or below the current length returns
            // the string unchanged, and a negative width throws.
            return stringValue.PadRight(totalWidth);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String PadLeft(String stringValue, int totalWidth)
        {
            return stringValue.PadLeft(totalWidth);
        }
        /// <summary>
        /// A new Regex is built from the pattern on every call; an invalid pattern throws
        /// ArgumentException, and an unanchored pattern matches anywhere in the string.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public bool IsRegexMatch(String stringValue, String expression)
        {
            // Create a new Regex object.
            Regex r = new Regex(expression);
            // Check for a match.
            return r.IsMatch(stringValue);
        }
        /// <summary>
        /// newValue may contain substitutions such as $1 that refer to capture groups.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String RegexReplace(String stringValue, String expression, String newValue)
        {
            // Create a new Regex object.
            Regex r = new Regex(expression);
            // Check for a match and, if found, do the replace.
            return r.Replace(stringValue, newValue);
        }
        
		/// <summary>
		/// count limits how many matches are replaced (-1 means all), and startat is where the
		/// search begins; text before startat is always kept.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String RegexReplace(String stringValue, String expression, String newValue, int count, int startat)
        {
            // Create a new Regex object.
            Regex r = new Regex(expression);
            // Check for a match and, if found, do the replace.
            return r.Replace(stringValue, newValue, count, startat);
        }
        /// <summary>
        /// Replaces only the first count matches, scanning from the start of the string.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String RegexReplace(String stringValue, String expression, String newValue, int count)
        {
            // Create a new Regex object.
            Regex r = new Regex(expression);
            // Check for a match and, if found, do the replace.
            return r.Replace(stringValue, newValue, count);
        }
        /// <summary>
        /// The list fills placeholders {0}, {1} and so on; a placeholder index beyond the list
        /// throws FormatException.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Format(String formatString, params String[] list)
        {
            return String.Format(formatString, list);
        }
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public String Format(String formatString, String stringValue0)
        {
            return String.Format(formatString, stringValue0);
        }
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public String Format(String formatString, String stringValue0, String stringValue1)
        {
            return String.Format(formatString, stringValue0, stringValue1);
        }
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public String Format(String formatString, String stringValue0, String stringValue1, String stringValue2)
        {
            return String.Format(formatString, stringValue0, stringValue1, stringValue2);
        }
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public String Format(String formatString, String stringValue0, String stringValue1, String stringValue2, String stringValue3)
        {
            return String.Format(formatString, stringValue0, stringValue1, stringValue2, stringValue3);
        }
        /// <summary>
        /// Format specifiers apply to the number in the current culture, for example "{0:D4}" with
        /// 42 gives "0042"; the double, bool and DateTime overloads below work the same way.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Format(String formatString, int intValue)
        {
            return String.Format(formatString, intValue);
        }

        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Format(String formatString, double doubleValue)
        {
            return String.Format(formatString, doubleValue);
        }

        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Format(String formatString, bool boolValue)
        {
            return String.Format(formatString, boolValue);
        }

        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Format(String formatString, DateTime datetimeValue)
        {
            return String.Format(formatString, datetimeValue);
        }
        /// <summary>
        /// Compares through string.Compare, so null is allowed: two nulls are equal and null never
        /// equals a non-null string; with OrdinalIgnoreCase, "ABC" equals "abc".
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public bool Equals(string string0, string string1, StringComparison stringComparisonType)
        {
            return string.Compare(string0, string1, stringComparisonType) == 0;
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public bool IsDBNullOrEmpty(object input)
        {
            // null and DBNull.Value count as empty, and a string counts as empty only when its
            // length is zero; any other object, including 0 or a string of spaces, returns false.
            if (input == null || input == DBNull.Value)
            {
                return true;
            }
            else if (input is string)
            {
                return String.IsNullOrEmpty(input as String);
            }
            return false;
        }
        #endregion
        #region Split and Join

        /// <summary>
        /// Each character of delim is a separate separator, not a substring, so ", " splits on
        /// commas and on spaces; a null or empty delim falls back to a single space. "a,,b" split
        /// on "," gives "a", "", "b".
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String[] Split(String valueToSplit, String delim)
        {
            if (String.IsNullOrEmpty(delim))
                delim = " ";
            Char[] delimArr = delim.ToCharArray();
            return valueToSplit.Split(delimArr);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String[] Split(String valueToSplit, String delim, int count)
        {
            if (String.IsNullOrEmpty(delim))
                delim = " ";
            Char[] delimArr = delim.ToCharArray();
            // count caps the number of pieces, and the last piece keeps the remainder: "a b c"
            // with count 2 gives "a" and "b c".
            return valueToSplit.Split(delimArr, count);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String[] Split(String valueToSplit, String delim, StringSplitOptions splitOptions)
        {
            // Unlike the two overloads above, an empty delim stays empty, and String.Split treats
            // an empty separator array as any whitespace, including tabs and line breaks.
            if (String.IsNullOrEmpty(delim))
                delim = String.Empty;
            Char[] delimArr = delim.ToCharArray();
            return valueToSplit.Split(delimArr, splitOptions);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String[] Split(String valueToSplit, String delim, Int32 count, StringSplitOptions splitOptions)
        {
            if (String.IsNullOrEmpty(delim))
                delim = String.Empty;
            Char[] delimArr = delim.ToCharArray();
            return valueToSplit.Split(delimArr, count, splitOptions);
        }

        /// <summary>
        /// Every list element must be assignable to String, because the list is copied into a
        /// String[]; null elements come out as empty text between separators.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Join(String sep, IList stringList)
        {
            String[] str = new String[stringList.Count];
            stringList.CopyTo(str, 0);

            return String.Join(sep, str);
        }
        [MemberVisibility(MemberVisibilityLevel.Programmatic)]
        public String Join(String sep, IList stringList, int first, int count)
        {
            // first and count select a range of the copied array: Join("-", [a, b, c, d], 1, 2)
            // returns "b-c".
            String[] str = new String[stringList.Count];
            stringList.CopyTo(str, 0);

            return String.Join(sep, str, first, count);
        }

        #endregion

        /// <summary>
        /// A string of only spaces is not treated as empty.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Common)]
        public bool IsNullOrEmpty(string stringValue)
        {
            return String.IsNullOrEmpty(stringValue);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit Dispose (disposing true), not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
	}
}
