/*
 * Holds one string value behind a lock and exposes most of the .NET string API against it. Methods
 * that transform text build the new string from mValue while holding mValueLock, then assign it
 * through the Value setter and return the stored result. The setter raises OnValueChanged only
 * when the content actually differs. Query methods read mValue under the same lock and never
 * assign. The later helpers (DoesNotEndWith through EncodeBase64) ignore the stored value and the
 * lock entirely: they check their stringValue argument and forward it to extension methods from
 * Torrovio.Controls.Extensions. Because Monitor locks are reentrant, a method already holding
 * mValueLock can assign Value, whose setter locks again, without deadlocking.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Torrovio.Controls.Extensions;

namespace Torrovio.Controls.Variables
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Reflection;
    using global::RaltaRix.Design;

    /// <summary>
    /// Connectable Automation String Class.
    /// </summary>
    [ToolboxBitmap(typeof (StringVariable), "ConnectableVariable.ico")]
    [ToolboxItem(false)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [DesignName("String")]
    [DefaultConnectableMember("Value", MemberTypes.Property)]
    [StartingMember("Value", MemberTypes.Property)]
    [Scope(ConnectableScope.Global)]
    [Browsable(false)]
    public class StringVariable
        : BaseVariable<string>
    {
        /// <summary>
        /// Default Constructor. Initialize member variable to string.Empty
        /// </summary>
        public StringVariable()
        {
            // Starting from the empty string instead of null lets members that call straight into
            // mValue, such as Contains, Substring or Split, work on a freshly constructed instance
            // without a null check.
            mValue = string.Empty;
        }

        /// <summary>
        /// Gets or sets the string value.
        /// </summary>
        public override string Value
        {
            // Reads go through the base implementation; only the setter is specialised here so
            // that it can compare old and new text before notifying.
            get { return base.Value; }

            set
            {
                // Both strings are copied into locals inside the lock, so the comparison and the
                // notification below work on a consistent pair even if another thread assigns
                // right after the lock is released.
                string oldValue, newValue;
                // The same mValueLock guards every read and write of mValue in this class, so a
                // writer here cannot interleave with a method that is halfway through reading the
                // old value.
                lock (mValueLock)
                {
                    oldValue = mValue;
                    mValue = value;
                    // newValue is read back from mValue rather than taken from the argument, so
                    // the notified value is exactly what was stored.
                    newValue = mValue;
                }
                
                // The string != operator compares content, not references. Assigning "abc" over an
                // equal "abc" therefore raises nothing, which keeps no-op trims, pads and replaces
                // silent.
                if (newValue != oldValue)
                {
                    // The setter's own lock is released before notifying. When the assignment
                    // comes from another method of this class, that caller still holds mValueLock
                    // through reentrancy, so OnValueChanged runs with the lock held.
                    OnValueChanged(oldValue, newValue);
                }
            }
        }
        
        /// <summary>
        /// String value length.
        /// </summary>
        [Browsable(false)]
        [Category("Behavior")]
        [Description("String value length.")]
        public int Length
        {
            get
            {
                lock (mValueLock)
                {
                    // A null stored value reports a length of 0 rather than throwing, which makes
                    // Length usable as a bounds check before the character-class methods below.
                    return mValue != null ? mValue.Length : 0;
                }
            }
        }

        /// <summary>
        /// Concatenate one or more string values.
        /// </summary>
        /// <param name="list">An array of <see cref="string"/> to be combined.</param>
        /// <returns>
        /// Combined value.
        /// </returns>
        public string Append(params string[] list)
        {
            // Validation happens before taking the lock so a bad call never blocks other threads.
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            lock (mValueLock)
            {
                // Reading mValue and assigning Value inside one lock makes the append atomic: no
                // other writer can slip in between. String.Concat treats null elements as empty,
                // so "ab" with ["c", null, "d"] becomes "abcd".
                Value = mValue + String.Concat(list);
                // After the setter runs, mValue holds the concatenated text, so the caller
                // receives exactly what was stored.
                return mValue;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the specified string occurs within this string.
        /// </summary>
        /// <param name="value">The string to seek.</param>
        /// <returns>
        /// true if the <paramref name="value" /> parameter occurs within this string,
        /// or if value is the empty string (""); otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// value is null
        /// </exception>
        public bool Contains(string value)
        {
            // A null search string is rejected up front; an empty one is passed through and always
            // matches.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            lock (mValueLock)
            {
                // string.Contains(string) uses an ordinal, case-sensitive comparison, so "Abc"
                // does not contain "a". Nothing is assigned, and no change event is raised.
                return mValue.Contains(value);
            }
        }

        /// <summary>
        /// Equalses the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public bool Equals(string value)
        {
            // Null is rejected rather than treated as unequal, so callers must test for null
            // themselves.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            lock (mValueLock)
            {
                // Uses the default ordinal, case-sensitive equality of string.Equals; the stored
                // value is only read.
                return mValue.Equals(value);
            }
        }

        /// <summary>
        /// Equalses the specified <see cref="string"/> using <paramref name="stringComparisonType"/>.
        /// </summary>
        /// <param name="value">The <see cref="string"/> value.</param>
        /// <param name="stringComparisonType">Type of the string comparison.</param>
        /// <returns>true if the input argument <paramref name="value"/> has the same value as mValue; otherwise, false.</returns>
        /// <exception cref="System.ArgumentNullException">value is null</exception>
        /// <exception cref="System.ArgumentException">stringComparisonType is not a StringComparison value.</exception>
        public bool Equals(string value, StringComparison stringComparisonType)
        {
            // The null check comes before the lock; an undefined stringComparisonType value is
            // left for string.Equals to reject with ArgumentException.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            lock (mValueLock)
            {
                // The comparison type picks ordinal or culture rules and case sensitivity, e.g.
                // "abc" equals "ABC" under StringComparison.OrdinalIgnoreCase.
                return mValue.Equals(value, stringComparisonType);
            }
        }

        /// <summary>
        /// Replaces one or more format items in a string with the string representation
        /// ofa specified array.
        /// </summary>
        /// <param name="format">format A composite format string.</param>
        /// <param name="list">The array of string to convert into a comma seperated string.</param>
        /// <returns>
        /// est copy of fomat in which the format items have been replaced by the string
        /// representation of the corresponding self.
        /// </returns>
        /// <exception cref="ArgumentNullException">format is null-or- args is null.</exception>
        /// <exception cref="FormatException">
        /// The number indicating an argument to format is less than zero, or greater than
        /// or equal to the length of the args array.
        /// </exception>
        public string Format(string format, params string[] list)
        {
            // Both the format and the argument array must be present; individual null entries
            // inside list are allowed and format as empty text.
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }
            // The previous content of the variable is not used: the result replaces it entirely
            // unless the caller passes the old text in as an argument.
            lock (mValueLock)
            {
                // The string[] is passed as the object[] argument list, so {0} picks list[0], {1}
                // picks list[1] and so on. For example, "{0}-{1}" with ["a","b"] gives "a-b",
                // while "{2}" with two items throws FormatException.
                Value = String.Format(format,list);
                return mValue;
            }
        }
        
        /// <summary>
        /// Replaces one or more format items in a string with the string representation
        /// ofa specified Boolean value.
        /// </summary>
        /// <param name="format">format A composite format string.</param>
        /// <param name="boolValue">A Boolean value.</param>
        /// <returns>est copy of fomat in which the format item has been replaced by the string
        /// representation of the corresponding self.</returns>
        /// <exception cref="ArgumentNullException">format is null-or- args is null.</exception>
        public string Format(string format, bool boolValue)
        {
            // Only format can be null for the value-type overloads; the value itself is always
            // present.
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            lock (mValueLock)
            {
                // The bool is boxed into a single argument, so "{0}" yields "True" or "False" as
                // produced by Boolean.ToString.
                Value = String.Format(format, boolValue);
                return mValue;
            }
        }

        /// <summary>
        /// Replaces one or more format items in a string with the string representation
        /// ofa specified Integer value.
        /// </summary>
        /// <param name="format">format A composite format string.</param>
        /// <param name="intValue">A signed value.</param>
        /// <returns>est copy of fomat in which the format item has been replaced by the string
        /// representation of the corresponding self.</returns>
        /// <exception cref="ArgumentNullException">format is null-or- args is null.</exception>
        public string Format(string format, int intValue)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            lock (mValueLock)
            {
                // Format specifiers after a colon apply to the integer: "{0:D4}" with 42 yields
                // "0042", and "{0:X}" with 255 yields "FF".
                Value = String.Format(format, intValue);
                return mValue;
            }
        }

        /// <summary>
        /// Replaces one or more format items in a string with the string representation
        /// ofa specified Double value.
        /// </summary>
        /// <param name="format">format A composite format string.</param>
        /// <param name="doubleValue">A Double value.</param>
        /// <returns>est copy of fomat in which the format item has been replaced by the string
        /// representation of the corresponding self.</returns>
        /// <exception cref="ArgumentNullException">format is null-or- args is null.</exception>
        public string Format(string format, double doubleValue)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            lock (mValueLock)
            {
                // No format provider is passed, so the current culture decides the decimal
                // separator. For example, "{0:F2}" with 3.14159 gives "3.14", or "3,14" under a
                // culture that uses a comma.
                Value = String.Format(format, doubleValue);
                return mValue;
            }
        }

        /// <summary>
        /// Replaces one or more format items in a string with the string representation
        /// ofa specified Decimal value.
        /// </summary>
        /// <param name="format">format A composite format string.</param>
        /// <param name="decimalValue">A Decimal value.</param>
        /// <returns>est copy of fomat in which the format item has been replaced by the string
        /// representation of the corresponding self.</returns>
        /// <exception cref="ArgumentNullException">format is null-or- args is null.</exception>
        public string Format(string format, decimal decimalValue)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            lock (mValueLock)
            {
                // As with double, the current culture controls separators; decimal keeps trailing
                // zeros from its scale unless a specifier such as "{0:F1}" overrides them.
                Value = String.Format(format, decimalValue);
                return mValue;
            }
        }

        /// <summary>
        /// Replaces one or more format items in a string with the string representation
        /// ofa specified DateTime value.
        /// </summary>
        /// <param name="format">format A composite format string.</param>
        /// <param name="datetimeValue">A DateTime value.</param>
        /// <returns>est copy of fomat in which the format item has been replaced by the string
        /// representation of the corresponding self.</returns>
        /// <exception cref="ArgumentNullException">format is null-or- args is null.</exception>
        public string Format(string format, DateTime datetimeValue)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            lock (mValueLock)
            {
                // Custom date specifiers in the format item select parts of the value, e.g.
                // "{0:HH:mm}" keeps only hour and minute, again using current-culture names and
                // separators.
                Value = String.Format(format, datetimeValue);
                return mValue;
            }
        }

        /// <summary>
        /// Indicates whether the specified string is null or an empty string ("").
        /// </summary>
        /// <returns>true if the value parameter is null or an empty string (""); otherwise, false.</returns>
        public bool IsNullOrEmpty()
        {
            lock (mValueLock)
            {
                // Only reads the stored value; this is the instance counterpart of
                // string.IsNullOrEmpty.
                return string.IsNullOrEmpty(mValue);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a control character.
        /// </summary>
        /// <returns>true if the character at position index is a control character; otherwise, false.</returns>
        public bool IsControl(int position)
        {
            lock (mValueLock)
            {
                // No bounds check is done here: char.IsControl(string, int) throws
                // ArgumentOutOfRangeException unless 0 <= position < Length, so callers should
                // consult Length first. The same applies to every character test below.
                return char.IsControl(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a decimal digit.
        /// </summary>
        /// <returns>true if the character at position index is a digit; otherwise, false.</returns>
        public bool IsDigit(int position)
        {
            lock (mValueLock)
            {
                // char.IsDigit accepts any Unicode decimal digit (category Nd), not only ASCII '0'
                // to '9'.
                return char.IsDigit(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a Unicode letter.
        /// </summary>
        /// <returns>true if the character at position index is a letter; otherwise, false.</returns>
        public bool IsLetter(int position)
        {
            lock (mValueLock)
            {
                // char.IsLetter accepts any Unicode letter category, so accented and non-Latin
                // letters count as letters.
                return char.IsLetter(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a Unicode letter or a decimal digit.
        /// </summary>
        /// <returns>true if the character at position index is a letter or a decimal digit; otherwise, false.</returns>
        public bool IsLetterOrDigit(int position)
        {
            lock (mValueLock)
            {
                // True when the character at position would pass either IsLetter or IsDigit.
                return char.IsLetterOrDigit(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a lowercase letter.
        /// </summary>
        /// <returns>true if the character at position index is a lowercase letter; otherwise, false.</returns>
        public bool IsLower(int position)
        {
            lock (mValueLock)
            {
                // Only lowercase letters return true; digits and punctuation return false rather
                // than counting as "not upper".
                return char.IsLower(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a number.
        /// </summary>
        /// <returns>true if the character at position index is a number; otherwise, false.</returns>
        public bool IsNumber(int position)
        {
            lock (mValueLock)
            {
                // char.IsNumber is wider than IsDigit: it also accepts letter-like and other
                // numeric characters such as superscripts and vulgar fractions.
                return char.IsNumber(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a punctuation mark.
        /// </summary>
        /// <returns>true if the character at position index is a punctuation mark; otherwise, false.</returns>
        public bool IsPunctuation(int position)
        {
            lock (mValueLock)
            {
                // Tests for Unicode punctuation categories such as commas, dashes, brackets and
                // quotes.
                return char.IsPunctuation(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a space separator.
        /// </summary>
        /// <returns>true if the character at position index is a separator character; otherwise, false.</returns>
        public bool IsSeparator(int position)
        {
            lock (mValueLock)
            {
                // char.IsSeparator covers the space, line and paragraph separator categories; tab
                // and newline are control characters and return false here.
                return char.IsSeparator(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as a symbol character.
        /// </summary>
        /// <returns>true if the character at position index is a symbol character; otherwise, false.</returns>
        public bool IsSymbol(int position)
        {
            lock (mValueLock)
            {
                // Tests for Unicode symbol categories such as math, currency and modifier symbols,
                // e.g. '+' or '$'.
                return char.IsSymbol(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as an uppercase letter.
        /// </summary>
        /// <returns>true if the character at position index is an uppercase letter; otherwise, false.</returns>
        public bool IsUpper(int position)
        {
            lock (mValueLock)
            {
                // Only uppercase letters return true; a digit at the position returns false.
                return char.IsUpper(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the character at the specified position in a specified string
        /// is categorized as white space.
        /// </summary>
        /// <returns>true if the character at position index is white space; otherwise, false.</returns>
        public bool IsWhiteSpace(int position)
        {
            lock (mValueLock) 
            {
                // Unlike IsSeparator, this accepts tab, carriage return and line feed as well as
                // space characters.
                return char.IsWhiteSpace(mValue, position);
            }
        }

        /// <summary>
        /// Indicates whether the specified string is null, a System.DBNull object, or an
        /// empty string ("").
        /// </summary>
        /// <returns>true if mValue is DBNull, null or String.Empty; otherwise, false.</returns>
        public bool IsDbNullOrEmpty()
        {
            lock (mValueLock)
            {
                // Runs both checks under one lock on the stored string; a null or empty stored
                // value returns true.
                return Convert.IsDBNull(mValue) || string.IsNullOrEmpty(mValue);
            }
        }

        /// <summary>
        /// Retrieves a substring from this instance.
        /// The substring starts at a specified character position and continues to the end of the string.
        /// </summary>
        /// <param name="startIndex">The zero-based starting character position of a substring in this instance.</param>
        /// <returns>
        /// A string that is equivalent to the substring that begins at startIndex in this instance, or Empty if startIndex is
        /// not less than the length of this instance.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero.</exception>
        public string Substring(int startIndex)
        {
            // Only negative indexes are rejected; an index past the end is handled below instead
            // of throwing.
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            lock (mValueLock)
            {
                // An index at or beyond the end returns the empty string without assigning. For
                // "abc" with startIndex 5, the call returns "" but Value stays "abc".
                if (startIndex >= mValue.Length)
                {
                    return string.Empty;
                }
                // For "abcdef" with startIndex 2, the stored value becomes "cdef" and that is
                // returned.
                Value = mValue.Substring(startIndex);
                return mValue;
            }
        }

        /// <summary>
        /// Retrieves a substring from this instance.
        /// The substring starts at a specified character position and has a specified length.
        /// </summary>
        /// <param name="startIndex">The zero-based starting character position of a substring in this instance.</param>
        /// <param name="length">The number of characters in the substring.</param>
        /// <returns>
        /// A string that is equivalent to the substring of length length that begins at startIndex in this instance, or Empty if startIndex is
        /// not less than the length of this instance.
        /// </returns>
        /// <exception cref="System.ArgumentOutOfRangeException">startIndex is less than zero.- or -length is less than zero.</exception>
        public string Substring(int startIndex, int length)
        {
            // Both arguments are checked for sign here; oversize combinations are clamped below
            // rather than rejected.
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length");
            }
            lock (mValueLock)
            {
                // As in the one-argument overload, starting at or past the end returns empty and
                // leaves the stored value untouched.
                if (startIndex >= mValue.Length)
                {
                    return String.Empty;
                }
                // When the requested range runs past the end, the tail from startIndex is taken
                // instead. For "abcdef", start 4, length 5: 4 > 6-5=1, so Substring(4) gives "ef".
                // Comparing against Length - length avoids overflowing startIndex + length.
                Value = startIndex > mValue.Length - length ? mValue.Substring(startIndex) : mValue.Substring(startIndex, length);
                return mValue;
            }
        }

        /// <summary>
        /// Returns a new string in which all occurrences of a specified string value for a field are replaced by another specified string value.
        /// </summary>
        /// <param name="oldValue">A string to be replaced.</param>
        /// <param name="newValue">A string to replaces all occurrences of oldValue.</param>
        /// <returns>
        /// String that is equivalent to this instance except that all instances 
        /// of oldValue are replaced with newValue.
        /// If oldValue is not found in the current instance, the method returns the current instance unchanged.
        /// </returns>
        public string Replace(string oldValue, string newValue)
        {
            // string.Replace would reject a null oldValue itself; a null newValue is rejected here
            // rather than being treated as removal.
            if (oldValue == null)
            {
                throw new ArgumentNullException("oldValue");
            }
            if (newValue == null)
            {
                throw new ArgumentNullException("newValue");
            }
            lock (mValueLock)
            {
                // Replacement is ordinal and replaces every occurrence, e.g. "a-b-c" with "-" to
                // "+" becomes "a+b+c". An empty oldValue makes string.Replace throw
                // ArgumentException. When nothing matches, the setter sees identical text and
                // raises no event.
                Value = mValue.Replace(oldValue, newValue);
                return mValue;
            }
        }

        /// <summary>
        /// Reports the zero-based index of the first occurrence of the specified string in this instance.
        /// The search starts at a specified character count, examines a specified number
        /// of character count, and uses an ordinal comparison.
        /// </summary>
        /// <param name="match">A string to seek.</param>
        /// <param name="startIndex">The search starting position.</param>
        /// <param name="count">The number of character count to examine.</param>
        /// <returns>
        /// The zero-based index position of the match parameter's occurance in this instance, 
        /// or -1 if the char is not found or if the current instance equals Empty and match is not empty.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">match is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// startIndex is less than zero. -or- count is less than zero.
        /// </exception>
        public int IndexOf(string match, int startIndex, int count)
        {
            // Validation mirrors string.IndexOf, but out-of-range windows inside the string yield
            // -1 below instead of an exception.
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            lock (mValueLock)
            {
                // The window [startIndex, startIndex+count) must fit inside the string, otherwise
                // -1 is returned. For "hello" (length 5), start 2 and count 4 gives 2 > 5-4=1, so
                // -1. The subtraction form avoids int overflow on large counts.
                if (startIndex > mValue.Length || startIndex > (mValue.Length - count))
                {
                    return -1;
                }
                // Ordinal search limited to the window; the returned index counts from the start
                // of the whole string, not from startIndex.
                return mValue.IndexOf(match, startIndex, count, StringComparison.Ordinal);
            }
        }
        
        /// <summary>
        /// Reports the zero-based index of the first occurrence of the specified string in this instance.
        /// The search starts at a specified character count.
        /// </summary>
        /// <param name="match">A string to seek.</param>
        /// <param name="startIndex">The search starting position.</param>
        /// <returns>
        /// The zero-based index position of the match parameter's occurance in this instance, 
        /// or -1 if the char is not found or if the current instance equals Empty and match is not empty.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">match is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// startIndex is less than zero.
        /// </exception>
        public int IndexOf(string match, int startIndex)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            lock (mValueLock)
            {
                // startIndex equal to Length is allowed and reaches string.IndexOf, where only an
                // empty match can be found; anything larger returns -1 directly.
                if (startIndex > mValue.Length)
                {
                    return -1;
                }
                // Ordinal comparison from startIndex to the end; for "abcabc" with match "bc" and
                // start 2 the result is 4.
                return mValue.IndexOf(match, startIndex, StringComparison.Ordinal);
            }
        }
        
        /// <summary>
        /// Reports the zero-based index of the first occurrence of the specified string in this instance.
        /// </summary>
        /// <param name="match">A string to seek.</param>
        /// <returns>
        /// The zero-based index position of the match parameter's occurance in this instance, 
        /// or -1 if the char is not found or if the current instance equals Empty and match is not empty.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">match is null.</exception>
        public int IndexOf(string match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }
            lock (mValueLock)
            {
                // Ordinal, case-sensitive search of the whole value; an empty match returns 0.
                return mValue.IndexOf(match, StringComparison.Ordinal);
            }
        }
        
        /// <summary>
        /// Reports the zero-based index position of the last occurrence of a specified string
        /// within this instance. The search starts at a specified character count,
        /// examines a specified number of character count, and uses an ordinal
        /// comparison.
        /// </summary>
        /// <param name="match">A string to seek.</param>
        /// <param name="startIndex">The search starting position.</param>
        /// <param name="count">The number of character count to examine.</param>
        /// <returns>
        /// The zero-based starting index position of value if that string is found,
        /// or -1 if it is not.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">match is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// startIndex is less than zero. -or- count is less than zero.
        /// </exception>
        public int LastIndexOf(string match, int startIndex, int count)
        {
            // The checks mirror the forward IndexOf; out-of-range windows yield -1 below rather
            // than an exception.
            if (match == null) 
            {
                throw new ArgumentNullException("match");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            if (count < 0) 
            {
                throw new ArgumentOutOfRangeException("count");
            }
            lock (mValueLock) 
            {
                // The backward search covers indexes startIndex-count+1 through startIndex, so
                // that range must not begin before 0. For start 1 and count 3, 1-3+1 = -1, so -1
                // is returned; for "hello", start 4 and count 3 covers indexes 2 to 4.
                if (startIndex > mValue.Length || (startIndex - count + 1) < 0)
                {
                    return -1;
                }
                // An empty stored value with startIndex 0 is answered here without calling
                // string.LastIndexOf: only an empty match can be found, at 0.
                if (mValue.Length == 0 && startIndex == 0) 
                {
                    return match.Length == 0 ? 0 : -1;
                }
                // Ordinal backward search inside the window; the index is relative to the whole
                // string.
                return mValue.LastIndexOf(match, startIndex, count, StringComparison.Ordinal);
            }
        }
        
        /// <summary>
        /// Reports the zero-based index position of the last occurrence of a specified string
        /// within this instance. The search starts at a specified character count.
        /// </summary>
        /// <param name="match">A string to seek.</param>
        /// <param name="startIndex">The search starting position.</param>
        /// <returns>
        /// The zero-based starting index position of value if that string is found,
        /// or -1 if it is not.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">match is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// startIndex is less than zero.
        /// </exception>
        public int LastIndexOf(string match, int startIndex)
        {
            if (match == null) 
            {
                throw new ArgumentNullException("match");
            }
            if (startIndex < 0) 
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            lock (mValueLock) 
            {
                // Only startIndex beyond Length is short-circuited; the search then runs backward
                // from startIndex toward index 0.
                if (startIndex > mValue.Length) 
                {
                    return -1;
                }
                // For "abcabc" with match "bc" and start 3 the search runs backward from index 3,
                // finding the match at 1; the match at 4 lies outside the range.
                return mValue.LastIndexOf(match, startIndex, StringComparison.Ordinal);
            }
        }
        
        /// <summary>
        /// Reports the zero-based index position of the last occurrence of a specified string
        /// within this instance.
        /// </summary>
        /// <param name="match">A string to seek.</param>
        /// <returns>
        /// The zero-based starting index position of value if that string is found,
        /// or -1 if it is not.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">match is null.</exception>
        public int LastIndexOf(string match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }
            lock (mValueLock)
            {
                // Ordinal search from the end of the whole value; returns the start index of the
                // last match, e.g. 4 for "bc" in "abcabc".
                return mValue.LastIndexOf(match, StringComparison.Ordinal);
            }
        }
        
        /// <summary>
        /// Determines whether the beginning of this instance matches the specified string.
        /// </summary>
        /// <param name="match">The string to compare.</param>
        /// <returns>
        /// true if this instance begins with match; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">match is null.</exception>
        public bool StartsWith(string match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }
            lock (mValueLock)
            {
                // With no comparison argument, string.StartsWith uses current-culture comparison,
                // unlike the ordinal IndexOf family above.
                return mValue.StartsWith(match);
            }
        }

        /// <summary>
        /// Determines whether the end of this instance matches the specified string.
        /// </summary>
        /// <param name="match">The string to compare.</param>
        /// <returns>
        /// true if this instance ends with match; otherwise, false.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">match is null.</exception>
        public bool EndsWith(string match)
        {
            if (match == null)
            {
                throw new ArgumentNullException("match");
            }
            lock (mValueLock)
            {
                // Also culture-sensitive for the same reason; both methods only read the stored
                // value.
                return mValue.EndsWith(match);
            }
        }
        
        /// <summary>
        /// Returns a new string in which a specified string is inserted at a specified index position
        /// in this instance.
        /// </summary>
        /// <param name="startIndex">The zero-based index position of the insertion.</param>
        /// <param name="stringValue">The string to insert.</param>
        /// <returns>
        /// A new string that is equivalent to this instance, but with value inserted 
        /// at position startIndex. If startIndex is greater than the length of this
        /// instance, the current value is returned unchanged.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">value is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// startIndex is less than zero.
        /// </exception>
        public string Insert(int startIndex, string stringValue)
        {
            // The string to insert is checked before the index, so a call with both arguments
            // wrong reports the null first.
            if (stringValue == null)
            {
                throw new ArgumentNullException("stringValue");
            }
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            lock (mValueLock)
            {
                // An index past the end returns the current value unchanged, without throwing or
                // assigning. An index equal to Length is allowed and appends.
                if (startIndex > mValue.Length)
                {
                    return mValue;
                }
                // For "abc", Insert(1, "X") stores "aXbc"; Insert(3, "X") stores "abcX".
                Value = mValue.Insert(startIndex, stringValue);
                return mValue;
            }
        }

        /// <summary>
        /// Returns a new string in which a specified number of characters in the current
        /// instance beginning at a specified position have been deleted.
        /// </summary>
        /// <param name="startIndex">he zero-based position to begin deleting characters.</param>
        /// <param name="count">The number of characters to delete.</param>
        /// <returns>
        /// A new string that is equivalent to this string except for the removed characters.
        /// </returns>
        public string Remove(int startIndex, int count)
        {
            // Negative arguments throw; overlong counts are clamped below.
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            lock (mValueLock)
            {
                // Starting at or past the end removes nothing: the current value is returned and
                // no assignment happens.
                if (startIndex >= mValue.Length) 
                {
                    return mValue;
                }
                // When the count would run past the end, everything from startIndex is removed
                // instead. For "abcdef", start 2, count 10: 2 > 6-10 = -4, so Remove(2) gives
                // "ab". For start 1, count 2 the result is "adef".
                Value = startIndex > mValue.Length - count ? mValue.Remove( startIndex) : mValue.Remove(startIndex, count);
                return mValue;
            }
        }
        
        /// <summary>
        /// Returns a new string in which all characters in the current instance,
        /// beginning at a specified position, have been removed.
        /// </summary>
        /// <param name="startIndex">he zero-based position to begin deleting characters.</param>
        /// <returns>
        /// A new string that is equivalent to this string except for the removed characters.
        /// </returns>
        public string Remove(int startIndex)
        {
            if (startIndex < 0)
            {
                throw new ArgumentOutOfRangeException("startIndex");
            }
            lock (mValueLock)
            {
                // As in the two-argument overload, an index at or beyond the end leaves the value
                // as is.
                if (startIndex >= mValue.Length)
                {
                    return mValue;
                }
                // Removes exactly Length - startIndex characters, i.e. everything from startIndex
                // on; for "abcdef" with 4 the stored value becomes "abcd".
                Value = mValue.Remove(startIndex, mValue.Length - startIndex);
                return mValue;
            }
        }

        /// <summary>
        /// Removes all leading and trailing white-space characters from the current value.
        /// </summary>
        /// <returns>
        /// The trimmed value.
        /// </returns>
        public string Trim()
        {
            lock (mValueLock)
            {
                // Strips characters that char.IsWhiteSpace accepts from both ends; text without
                // such characters is reassigned unchanged and raises no event.
                Value = mValue.Trim();
                return mValue;
            }
        }
        
        /// <summary>
        /// Converts the value of this instance to uppercase.
        /// </summary>
        /// <returns>
        /// An uppercase version of the value of this STring. 
        /// </returns>
        public string ToUpper()
        {
            lock (mValueLock)
            {
                // Casing follows current-culture rules, so results for some letters differ between
                // cultures.
                Value  = mValue.ToUpper();
                return mValue;
            }
        }
        
        /// <summary>
        /// Converts the value of this instance to lowercase.
        /// </summary>
        /// <returns>
        /// An lowercase version of the value of this STring. 
        /// </returns>
        public string ToLower()
        {
            lock (mValueLock)
            {
                // Also current-culture casing; "ABC" becomes "abc" and the change event fires,
                // while already-lowercase text raises nothing.
                Value = mValue.ToLower();
                return mValue;
            }
        }

        /// <summary>
        /// Returns a new string that left-aligns the characters in the current instance,
        /// padding on the right with Space for a specified total length.
        /// </summary>
        /// <param name="totalWidth">he number of characters in the resulting string.</param>
        /// <returns>
        /// A new string that is equivalent to this instance, but left-aligned and padded
        /// on the right with as many Space characters as needed to create a length of
        /// totalWidth. However, if totalWidth is less than the length of this instance,
        /// the method returns a reference to the existing instance. If totalWidth is equal to
        /// the length of this instance, the method returns a new string that is identical to
        /// this instance.
        /// </returns>
        public string PadRight(int totalWidth)
        {
            // A negative width is rejected here with the parameter name before reaching
            // string.PadRight.
            if (totalWidth < 0)
            {
                throw new ArgumentOutOfRangeException("totalWidth");
            }
            lock (mValueLock)
            {
                // Pads with spaces on the right up to totalWidth, e.g. "ab" with 5 becomes "ab
                // ". A width at or below Length leaves the text identical, so no change event is
                // raised.
                Value = mValue.PadRight(totalWidth);
                return mValue;
            }
        }

        /// <summary>
        /// Returns a new string that left-aligns the characters in this instance by padding
        /// them on the right with a specified Unicode character, for a specified total
        /// length.
        /// </summary>
        /// <param name="totalWidth">he number of characters in the resulting string.</param>
        /// <param name="paddingChar">A Unicode padding character.</param>
        /// <returns>
        /// A new string that is equivalent to this instance, but left-aligned and padded 
        /// on the right with as many paddingChar characters as needed to create a length 
        /// of totalWidth. However, if totalWidth is less than the length of this instance, 
        /// the method returns a reference to the existing instance. If totalWidth is equal 
        /// to the length of this instance, the method returns a new string that is identical
        /// to this instance.
        /// </returns>
        public string PadRight(int totalWidth, char paddingChar)
        {
            // Negative widths are rejected before locking, as in the other padding overloads.
            if (totalWidth < 0)
            {
                throw new ArgumentOutOfRangeException("totalWidth");
            }
            lock (mValueLock)
            {
                // For "ab" with width 4 and '.', the stored value becomes "ab..".
                Value = mValue.PadRight(totalWidth, paddingChar);
                return mValue;
            }
        }
        
        /// <summary>
        /// Returns a new string that right-aligns the characters in the current instance,
        /// padding on the left with Space for a specified total length.
        /// </summary>
        /// <param name="totalWidth">The number of characters in the resulting string.</param>
        /// <returns>
        /// A new string that is equivalent to this instance, but right-aligned and padded
        /// on the left with as many Space characters as needed to create a length of
        /// totalWidth. However, if totalWidth is less than the length of this instance,
        /// the method returns a reference to the existing instance. If totalWidth is
        /// equal to the length of this instance, the method returns a new string that is
        /// identical to this instance.
        /// </returns>
        public string PadLeft(int totalWidth)
        {
            // Same negative-width guard as PadRight.
            if (totalWidth < 0)
            {
                throw new ArgumentOutOfRangeException("totalWidth");
            }
            lock (mValueLock)
            {
                // Right-aligns with spaces, e.g. "42" with width 5 becomes "   42"; widths at or
                // below Length leave it unchanged.
                Value = mValue.PadLeft(totalWidth);
                return mValue;
            }
        }
        
        /// <summary>
        /// Returns a new string that right-aligns the characters in the current instance,
        /// padding on the left with a specified Unicode character for a specified total length.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        /// totalWidth is less than zero.
        /// </exception>
        /// <param name="totalWidth">he number of characters in the resulting string.</param>
        /// <param name="paddingChar">A Unicode padding character.</param>
        /// <returns>
        /// A new string that is equivalent to this instance, but right-aligned and padded
        /// on the left with as many paddingChar characters as needed to create a length
        /// of totalWidth. However, if totalWidth is less than the length of this instance,
        /// the method returns a reference to the existing instance. If totalWidth is
        /// equal to the length of this instance, the method returns a new string that is
        /// identical to this instance.
        /// </returns>
        public string PadLeft(int totalWidth, char paddingChar)
        {
            // Negative widths throw before the lock is taken.
            if (totalWidth < 0)
            {
                throw new ArgumentOutOfRangeException("totalWidth");
            }
            lock (mValueLock)
            {
                // Useful for zero-filling: "42" with width 5 and '0' stores "00042".
                Value = mValue.PadLeft(totalWidth, paddingChar);
                return mValue;
            }
        }
        
        /// <summary>
        /// Indicates whether the specified regular expression finds a match in the string.
        /// </summary>
        /// <param name="expression">The regular expression pattern to match.</param>
        /// <returns>true if the regular expression finds a match; otherwise, false.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// expression is a null reference (Nothing in Visual Basic).
        /// </exception>
        public bool IsRegexMatch(string expression)
        {
            // Only null is rejected here; a malformed pattern makes the Regex constructor throw
            // ArgumentException.
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            lock (mValueLock)
            {
                // A new Regex is built on every call with default options: case-sensitive, no
                // anchoring added.
                var rgx = new Regex(expression);
                // IsMatch succeeds if the pattern matches anywhere in the value; use ^ and $ in
                // the expression to require a whole-string match.
                return rgx.IsMatch(mValue);
            }
        }

        /// <summary>
        /// In a specified input string, replaces all strings that match a specified regular
        /// expression with a specified replacement string.
        /// </summary>
        /// <param name="expression">The regular expression pattern to match.</param>
        /// <param name="newValue">The replacement string.</param>
        /// <returns>
        /// A new string that is identical to the input string, except that a replacement string
        /// takes the place of each matched string.
        /// </returns>
        public string RegexReplace(string expression, string newValue)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            if (newValue == null)
            {
                throw new ArgumentNullException("newValue");
            }
            lock (mValueLock)
            {
                // Same construction per call as IsRegexMatch; a malformed pattern throws before
                // anything is assigned.
                var rgx = new Regex(expression);
                // The replacement can refer to groups, so pattern "(\d+)" with "<$1>" turns "a12b"
                // into "a<12>b"; every match is replaced.
                Value = rgx.Replace(mValue, newValue);
                return mValue;
            }
        }

        /// <summary>
        /// In a specified input string, replaces a specified maximum number of times strings
        /// that match a regular expression with a specified replacement string, starting
        /// at a specified position.
        /// </summary>
        /// <param name="expression">The regular expression pattern to match.</param>
        /// <param name="newValue">The replacement string.</param>
        /// <param name="count">The maximum number of times the replace can occur.</param>
        /// <param name="startAt">The character position in the input string where the search begins.</param>
        /// <returns>
        /// A new string that is identical to the input string, except that a replacement
        /// string takes the place of each matched string.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException"></exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// startAt is less than zero or greater than the length of input . 
        /// </exception>
        public string RegexReplace(string expression, string newValue, int count, int startAt)
        {
            // Argument checks run in order expression, newValue, startAt, count, so the first bad
            // one determines the exception.
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            if (newValue == null)
            {
                throw new ArgumentNullException("newValue");
            }
            // Only the negative case is checked here; a startAt beyond the current length is left
            // to Regex.Replace, which rejects it with ArgumentOutOfRangeException.
            if (startAt < 0)
            {
                throw new ArgumentOutOfRangeException("startAt");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            lock (mValueLock)
            {
                var rgx = new Regex(expression);
                // Text before startAt is kept as is and matching begins there. With pattern "\d",
                // "#", count 1 and startAt 2, "a1b2c3" becomes "a1b#c3".
                Value = rgx.Replace(mValue, newValue, count, startAt);
                return mValue;
            }
        }

        /// <summary>
        /// In a specified input string, replaces a specified maximum number of strings 
        /// that match a regular expression with a specified replacement string.
        /// </summary>
        /// <param name="expression">The regular expression pattern to match.</param>
        /// <param name="newValue">The replacement string.</param>
        /// <param name="count">The maximum number of times the replace can occur.</param>
        /// <returns>A new string that is identical to the input string, except that a replacement string takes the place of each matched string.</returns>
        /// <exception cref="T:System.ArgumentNullException"></exception>
        public string RegexReplace(string expression, string newValue, int count)
        {
            // As in the four-argument overload, null pattern or replacement and negative count are
            // rejected before locking.
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            if (newValue == null)
            {
                throw new ArgumentNullException("newValue");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            lock (mValueLock)
            {
                var rgx = new Regex(expression);
                // Matches are counted from the start of the value: pattern "\d", "#", count 2
                // turns "a1b2c3" into "a#b#c3".
                Value = rgx.Replace(mValue, newValue, count);
                return mValue;
            }
        }

        /// <summary>
        /// Splits a string into substrings based on a delimiter string.
        /// </summary>
        /// <param name="delim">
        /// A string that delimits the substrings in this string; null or empty means a single space.
        /// </param>
        /// <exception cref="OutOfMemoryException">
        /// There is insufficient memory to allocate an array to return the results.
        /// </exception>
        public string[] Split(string delim)
        {
            // A null or empty delimiter falls back to a single space rather than letting
            // string.Split choose its own default.
            if (string.IsNullOrEmpty(delim))
            {
                delim = " ";
            }
            lock (mValueLock)
            {
                // Only reads the value; the stored text is not changed. StringSplitOptions.None
                // keeps empty pieces, so "a,,b" split on "," gives ["a","","b"]. Wrapping the
                // delimiter in an array selects the overload that splits on the whole string, not
                // on single characters.
                return mValue.Split(new string[] { delim }, StringSplitOptions.None);
            }
        }

        /// <summary>
        /// Splits a string into substrings based on a delimiter string.
        /// </summary>
        /// <param name="delim">
        /// A string that delimits the substrings in this string; null or empty means a single space.
        /// </param>
        /// <param name="count">The maximum number of substrings to return.</param>
        /// <exception cref="OutOfMemoryException">
        /// There is insufficient memory to allocate an array to return the results.
        /// </exception>
        public string[] Split(string delim, int count)
        {
            // A negative maximum is rejected before the delimiter default is applied.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            if (string.IsNullOrEmpty(delim))
            {
                delim = " ";
            }
            lock (mValueLock)
            {
                // The last piece holds the unsplit remainder: "a,b,c" with "," and count 2 gives
                // ["a","b,c"]; count 0 yields an empty array.
                return mValue.Split(new string[] { delim }, count, StringSplitOptions.None);
            }
        }
        
        /// <summary>
        /// Splits a string into substrings based on a delimiter string.
        /// </summary>
        /// <param name="delim">
        /// A string that delimits the substrings in this string; null or empty means a single space.
        /// </param>
        /// <param name="options">
        /// StringSplitOptions.None or StringSplitOptions.RemoveEmptyEntries.
        /// </param>
        /// <exception cref="OutOfMemoryException">
        /// There is insufficient memory to allocate an array to return the results.
        /// </exception>
        public string[] Split(string delim, StringSplitOptions options)
        {
            // Same single-space default as the other single-delimiter overloads.
            if (string.IsNullOrEmpty(delim))
            {
                delim = " ";
            }
            lock (mValueLock)
            {
                // With RemoveEmptyEntries, "a,,b" split on "," gives ["a","b"]; with None the
                // empty middle entry is kept.
                return mValue.Split(new string[] { delim }, options);
            }
        }

        /// <summary>
        /// Splits a string into substrings based on a delimiter string.
        /// </summary>
        /// <param name="delim">
        /// A string that delimits the substrings in this string; 
        /// null or empty means a single space.
        /// </param>
        /// <param name="count">The maximum number of substrings to return.</param>
        /// <param name="options">
        /// StringSplitOptions.None or StringSplitOptions.RemoveEmptyEntries.
        /// </param>
        /// <exception cref="OutOfMemoryException">
        /// There is insufficient memory to allocate an array to return the results.
        /// </exception>
        public string[] Split(string delim, int count, StringSplitOptions options)
        {
            // The count check comes first, so a negative count throws even when the delimiter is
            // missing.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            if (string.IsNullOrEmpty(delim))
            {
                delim = " ";
            }
            lock (mValueLock)
            {
                // Combines both limits: the count is applied first, so with RemoveEmptyEntries the
                // remainder piece can still contain delimiters.
                return mValue.Split(new string[] { delim }, count, options );
            }
        }

        /// <summary>
        /// Splits a string into substrings based on the strings in a string array.
        /// </summary>
        /// <param name="count">The maximum number of substrings to return.</param>
        /// <param name="options">
        /// StringSplitOptions.None or StringSplitOptions.RemoveEmptyEntries.
        /// </param>
        /// <param name="delim">
        ///  A string array that delimit the substrings in this string, an empty array that contains no delimiters, or null.
        /// </param>
        /// <exception cref="OutOfMemoryException">
        /// There is insufficient memory to allocate an array to return the results.
        /// </exception>
        public string[] Split(int count, StringSplitOptions options, params string[] delim)
        {
            // The count is checked before any delimiter handling, as in the other limited
            // overloads.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // Only a null array is replaced by a single space. An empty array is passed through,
            // and string.Split then splits on white-space characters.
            if (delim == null)
            {
                delim = new[] { " " };
            }
            lock(mValueLock)
            {
                // Any of the delimiters can split the text, e.g. "a,b;c" with "," and ";" gives
                // ["a","b","c"].
                return mValue.Split(delim, count, options);
            }
        }

        /// <summary>
        /// Concatenates all the elements of a IList, using the specified separator between each element.
        /// </summary>
        /// <param name="separator">The string to use as a separator.</param>
        /// <param name="stringList">An List object that contains the string elements.</param>
        /// <exception cref="ArgumentNullException">
        /// separator is null. -or- stringList is null.
        /// </exception>
        /// <exception cref="OutOfMemoryException">
        /// The out of index range
        /// </exception>
        public string Join(string separator, IList stringList)
        {
            // Either null argument throws; an empty list is allowed and produces the empty string.
            if (separator == null)
            {
                throw new ArgumentNullException("separator");
            }
            if (stringList == null)
            {
                throw new ArgumentNullException("stringList");
            }
            lock (mValueLock)
            {
                // The list is copied into a string array of its full size; CopyTo throws if an
                // element cannot be stored as a string. Null elements are joined as empty text.
                var valueArray = new string[stringList.Count];
                stringList.CopyTo(valueArray,0);
                // For separator ", " and ["a","b","c"] the stored value becomes "a, b, c"; a
                // single-element list gives just that element.
                Value = string.Join(separator, valueArray);
                return mValue;
            }
        }

        /// <summary>
        /// Concatenates an array of strings, using the specified separator between each element.
        /// </summary>
        /// <param name="separator">The string to use as a separator.</param>
        /// <param name="values">An array that contains the string elements.</param>
        /// <exception cref="ArgumentNullException">
        /// separator is null. -or- stringList is null.
        /// </exception>
        /// <exception cref="OutOfMemoryException">
        /// The out of index range
        /// </exception>
        public string Join(string separator, string[] values)
        {
            // Casting the array to IList reuses the list overload, so a null array reaches it as a
            // null stringList and is reported under that name.
            return Join(separator, (IList)values);
        }
        
        /// <summary>
        /// Concatenates the specified elements of an IList, using the specified separator between each element.
        /// </summary>
        /// <param name="separator">The string to use as a separator.</param>
        /// <param name="stringList">An List object that contains the string elements.</param>
        /// <param name="first">The index of the first element in stringList to concatenate.</param>
        /// <param name="count">The number of elements of stringList to concatenate.</param>
        /// <exception cref="ArgumentNullException">
        /// separator is null. -or- stringList is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// first or count is less than zero.
        /// </exception>
        public string Join(string separator, IList stringList, int first, int count)
        {
            if (separator == null)
            {
                throw new ArgumentNullException("separator");
            }
            if (stringList == null)
            {
                throw new ArgumentNullException("stringList");
            }
            // Negative start or count throw; oversize values are handled below instead.
            if (first < 0)
            {
                throw new ArgumentOutOfRangeException("first");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // A start at or past the end returns empty without locking or assigning, so the stored
            // value keeps its old text.
            if (first >= stringList.Count)
            {
                return string.Empty;
            }
            lock (mValueLock)
            {
                // The count is clamped to the elements that remain. With 5 elements, first 3 and
                // count 4: 3 > 5-4=1, so count becomes 2 and elements 3 and 4 are joined.
                if (first > stringList.Count - count)
                {
                    count = stringList.Count - first;
                }
                // The whole list is copied, and the slice is chosen by passing first and count to
                // string.Join.
                var valueArray = new string[stringList.Count];
                stringList.CopyTo(valueArray, 0);
                Value = string.Join(separator, valueArray, first, count);
                return mValue;
            }
        }

        /// <summary>
        /// Concatenates the specified elements of an string array, using the specified 
        /// separator between each element.
        /// </summary>
        /// <param name="separator">The string to use as a separator.</param>
        /// <param name="values">An List object that contains the string elements.</param>
        /// <param name="first">The index of the first element in stringList to concatenate.</param>
        /// <param name="count">The number of elements of stringList to concatenate.</param>
        /// <exception cref="ArgumentNullException">
        /// separator is null. -or- stringList is null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// first or count is less than zero.
        /// </exception>
        public string Join(string separator, string[] values, int first, int count)
        {
            // Delegates to the IList overload through the same cast as the two-argument Join.
            return Join(separator, (IList)values, first, count);
        }

        /// <summary>
        /// Determines whether this stringValue does Not End With the specified pattern.
        /// </summary>
        /// <param name="pattern">The pattern.</param>
        /// <returns></returns>
        public bool DoesNotEndWith( string stringValue, String pattern )
        {
            // These helpers work only on stringValue and take no lock. Null or empty input, on
            // either side, returns false without calling the extension.
            if ( string.IsNullOrEmpty( stringValue ) || string.IsNullOrEmpty( pattern ) )
            {
                return false;
            }
            // Forwards to the DoesNotEndWith extension from Torrovio.Controls.Extensions.
            return stringValue.DoesNotEndWith( pattern );
        }

        /// <summary>
        /// Determines whether [contains all] specified stringValue contains all of the patterns.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public bool ContainsAll( string stringValue, params String[] values )
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            // An empty set of values is treated as contained and returns true; this is checked
            // before stringValue, so ("", no values) is true.
            if (values.Length == 0)
            {
                return true;
            }
            // With at least one value, an empty or null stringValue can contain none of them, so
            // ("", "a") is false.
            if (string.IsNullOrEmpty(stringValue))
            {
                return false;
            }
            // Only non-empty input with at least one value reaches the ContainsAll extension.
            return stringValue.ContainsAll( values );
        }

        /// <summary>
        /// Determines whether [contains all] specified stringValue contains all of the patterns.
        /// </summary>
        /// <param name="comparisonType">Type of the comparison.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public bool ContainsAll( string stringValue, StringComparison comparisonType, params String[] values )
        {
            if ( values == null )
            {
                throw new ArgumentNullException( "values" );
            }
            // Same rule as the overload above: no values yields true regardless of stringValue.
            if ( values.Length == 0 )
            {
                return true;
            }
            // With at least one value, a null or empty stringValue returns false before the
            // comparison type is used.
            if ( string.IsNullOrEmpty( stringValue ) )
            {
                return false;
            }
            // The comparison type is passed through to the extension, so case rules are decided
            // there.
            return stringValue.ContainsAll( comparisonType, values );
        }

        /// <summary>
        /// Determines whether [contains any] specified stringValue contains any one of the values.
        /// </summary>
        /// <param name="stringValue">The string value.</param>
        /// <param name="values">The values.</param>
        /// <returns>
        /// <c>true</c> if [contains any] specified value contains any; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsAny( string stringValue, params String[] values )
        {
            if ( values == null )
            {
                throw new ArgumentNullException( "values" );
            }
            // Unlike ContainsAll, an empty value set yields false, as does null or empty input.
            if ( string.IsNullOrEmpty( stringValue ) || values.Length == 0 )
            {
                return false;
            }
            // Reached only with non-empty input and at least one candidate.
            return stringValue.ContainsAny( values );
        }

        /// <summary>
        /// Determines whether [contains any] specified stringValue contains any of the patterns.
        /// </summary>
        /// <param name="comparisonType">Type of the comparison.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public bool ContainsAny( string stringValue, StringComparison comparisonType, params String[] values )
        {
            if ( values == null )
            {
                throw new ArgumentNullException( "values" );
            }
            // Same early-false rules as the overload without a comparison type.
            if ( string.IsNullOrEmpty( stringValue ) || values.Length == 0 )
            {
                return false;
            }
            // The comparison type is passed through unchanged to the extension.
            return stringValue.ContainsAny( comparisonType, values );
        }
        
        /// <summary>
        /// Equalses the ignore case.
        /// </summary>
        /// <param name="stringValue">The string value.</param>
        /// <param name="compareValue">The compare value.</param>
        /// <returns>
        /// <c>true</c> if [the compareValue] is [same as the stringValue] [ignoring the case]; otherwise, <c>false</c>.
        /// </returns>
        public bool EqualsIgnoreCase( string stringValue,string compareValue )
        {
            // Null or empty on either side returns false, so two empty strings do not compare
            // equal here, nor do two nulls.
            if ( string.IsNullOrEmpty( stringValue ) || string.IsNullOrEmpty(compareValue) )
            {
                return false;
            }
            // Both strings are non-empty when the EqualsIgnoreCase extension is called.
            return stringValue.EqualsIgnoreCase( compareValue );
        }

        /// <summary>
        /// Determines whether the stringValue is in a set of strings.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <returns>
        /// Returns true if this string is in a set of strings, otherwise returns false.
        /// </returns>
        public bool IsIn( string stringValue,params String[] values )
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            // An empty candidate set or an empty value returns false; values itself must not be
            // null.
            if (string.IsNullOrEmpty(stringValue) || values.Length == 0)
            {
                return false;
            }
            // Reached with a non-empty value and at least one candidate.
            return stringValue.IsIn( values );
        }

        /// <summary>
        /// Determines whether this instance is in the specified comparison type.
        /// </summary>
        /// <param name="comparisonType">Type of the comparison.</param>
        /// <param name="values">The values.</param>
        /// <returns>
        /// Returns true if this string is in a set of strings, otherwise returns false.
        /// </returns>
        public bool IsIn( string stringValue, StringComparison comparisonType,params String[] values )
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            // Same guards as the overload above; the comparison type only matters once both are
            // non-empty.
            if (string.IsNullOrEmpty(stringValue) || values.Length == 0)
            {
                return false;
            }
            // The comparison type is passed through to the IsIn extension.
            return stringValue.IsIn( comparisonType, values );
        }

        /// <summary>
        /// Returns the left.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public string Left( string stringValue,int length )
        {
            // Null or empty input is returned as is, before the length check, so ("", -1) returns
            // "" without throwing.
            if ( string.IsNullOrEmpty( stringValue ) )
            {
                return stringValue;
            }
            // A negative length throws only when the input is non-empty.
            if ( length < 0 )
            {
                throw new ArgumentOutOfRangeException( "length cannot be less than 0." );
            }
            // Forwards to the Left extension with a validated, non-negative length.
            return stringValue.Left( length );
        }

        /// <summary>
        /// Returns the right.
        /// </summary>
        /// <param name="length">The length.</param>
        /// <returns></returns>
        public string Right( string stringValue,int length )
        {
            if ( string.IsNullOrEmpty( stringValue ) )
            {
                // As in Left, null or empty input short-circuits before length is examined.
                return stringValue;
            }
            if ( length < 0 ) 
            {
                // A negative length is rejected only for non-empty input.
                throw new ArgumentOutOfRangeException( "length cannot be less than 0." );
            }
            // Forwards to the Right extension with a non-negative length.
            return stringValue.Right( length );
        }

        /// <summary>
        /// Computes the MD5 hash of the string.
        /// </summary>
        /// <returns></returns>
        public string ToMd5Hash( string stringValue )
        {
            if ( string.IsNullOrEmpty( stringValue ) )
            {
                // Null or empty input is returned unchanged rather than hashed, so the result for
                // "" is "" itself.
                return stringValue;
            }
            // Forwards non-empty input to the ToMd5Hash extension; the stored value is not
            // involved.
            return stringValue.ToMd5Hash();
        }
        /// <summary>
        /// Decodes the base64 string.
        /// </summary>
        /// <returns></returns>
        public string DecodeBase64( string stringValue )
        {
            if ( string.IsNullOrEmpty( stringValue ) )
            {
                // Null or empty input is returned as is without calling the decoder.
                return stringValue;
            }
            // Forwards non-empty input to the DecodeBase64 extension; the stored value is neither
            // read nor changed.
            return stringValue.DecodeBase64();
        }
        /// <summary>
        /// Encodes the base64 string.
        /// </summary>
        /// <returns></returns>
        public string EncodeBase64( string stringValue )
        {
            if ( string.IsNullOrEmpty( stringValue ) )
            {
                // Null or empty input is returned as is without calling the encoder.
                return stringValue;
            }
            // Forwards non-empty input to the EncodeBase64 extension and returns its result
            // directly.
            return stringValue.EncodeBase64();
        }
    }
}
