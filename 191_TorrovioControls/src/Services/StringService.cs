/*
 * Wraps System.String, Char, String.Format and Regex calls behind instance methods that check
 * their arguments first, so most null inputs fail with an ArgumentNullException naming the
 * parameter before the work is handed to the framework or to the extension methods imported from
 * Torrovio.Controls.Extensions. A second group of methods (ContainsAll, IsIn, Left, the Base64 and
 * MD5 helpers and similar) does not throw on null or empty strings but returns a fixed result
 * before the extension call runs. The password generator builds a list of character sets and gives
 * each set other than lowercase one random slot in a six-slot pattern. It then fills the password
 * by cycling that pattern, drawing every character through a rejection-sampling cryptographic
 * random helper. No state is kept between calls.
 */
namespace Torrovio.Controls.Services;

using System.Collections;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Torrovio.Controls.Extensions;
using Torrovio.RaltaRix;

/// <summary>
/// Each public method stands alone; the only members shared between methods are the password
/// constants, the enum and the two private helpers used by GeneratePassword.
/// </summary>
[Service(typeof(IStringService))]
[ToolboxBitmap(typeof(IStringService), "StringUtils.bmp")]
public class StringService : IStringService
{
	/// <summary>
	/// Special characters that are available to use when generating a password.
	/// </summary>
	protected internal const string SPECIAL_PASSWORD_CHARACTERS = "!#$@*%&?_-";

	/// <summary>
	/// Minimum number of characters that can exist in password.
	/// </summary>
	private const int MINIMUM_PASSWORD_LENGTH = 6;

	/// <summary>
	/// Indicates what traits should be represented in a generated password.
	/// </summary>
	private enum GenerationOptions
	{
		/// <summary>
		/// LowerCaseLetter is 0, the default value of a fresh array, so any pattern slot that
		/// GeneratePassword leaves unset selects the lowercase set. The value stored in a slot is
		/// the set's position in the list built for that call, so which set a value picks depends
		/// on which options were requested.
		/// </summary>
		LowerCaseLetter,
		UppercaseLetter,
		Digit,
		SpecialCharacter
	}

	public int Length(
		string stringValue)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.Length;
	}

	public string Concat(
		params string[] list)
	{
		// Only the params array itself must be non-null; null elements inside it are passed to
		// String.Concat, which treats them as empty.
		if (list == null)
			throw new ArgumentNullException(nameof(list));

		return String.Concat(list);
	}

	public bool Contains(
		string stringValue,
		string seekString)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (seekString == null)
			throw new ArgumentNullException(nameof(seekString));

		return stringValue.Contains(seekString);
	}

	public string Substring(
		string stringValue,
		int startIndex)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		// There is no range check here, so an out-of-range startIndex surfaces as the framework's
		// own ArgumentOutOfRangeException; the same holds for the other Substring and the Remove
		// overloads.
		return stringValue.Substring(startIndex);
	}

	public string Substring(
		string stringValue,
		int startIndex,
		int length)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.Substring(startIndex, length);
	}

	public string Replace(
		string stringValue,
		string oldValue,
		string newValue)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (oldValue == null)
			throw new ArgumentNullException(nameof(oldValue));
		if (newValue == null)
			throw new ArgumentNullException(nameof(newValue));

		// An empty oldValue passes these guards but is then rejected by String.Replace with an
		// ArgumentException.
		return stringValue.Replace(oldValue, newValue);
	}

	public int IndexOf(
		string stringValue,
		string match,
		int startIndex,
		int count)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		// match is not checked here; String.IndexOf itself rejects a null match and a start/count
		// range that runs outside the string.
		return stringValue.IndexOf(match, startIndex, count);
	}

	public int IndexOf(
		string stringValue,
		string match,
		int startIndex)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.IndexOf(match, startIndex);
	}

	public int IndexOf(
		string stringValue,
		string match)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.IndexOf(match);
	}

	public int LastIndexOf(
		string stringValue,
		string match,
		int startIndex,
		int count)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		// The search runs backward from startIndex over count characters, e.g. "abcabc" with "a",
		// 5, 3 examines positions 5 down to 3 and returns 3.
		return stringValue.LastIndexOf(match, startIndex, count);
	}

	public int LastIndexOf(
		string stringValue,
		string match,
		int startIndex)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.LastIndexOf(match, startIndex);
	}

	public int LastIndexOf(
		string stringValue,
		string match)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.LastIndexOf(match);
	}

	public bool StartsWith(
		string stringValue,
		string match)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (match == null)
			throw new ArgumentNullException(nameof(match));

		// This overload compares using the current culture, and so does EndsWith below.
		return stringValue.StartsWith(match);
	}

	public bool EndsWith(
		string stringValue,
		string match)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (match == null)
			throw new ArgumentNullException(nameof(match));

		return stringValue.EndsWith(match);
	}

	public string Insert(
		string stringValue,
		int startIndex,
		string newValue)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (newValue == null)
			throw new ArgumentNullException(nameof(newValue));
		// Inserting at stringValue.Length is allowed and appends, e.g. "ab" with startIndex 2
		// gives "ab" followed by newValue.
		if (startIndex < 0 || startIndex > stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(startIndex));

		return stringValue.Insert(startIndex, newValue);
	}

	public string Remove(
		string stringValue,
		int startIndex)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		// Everything from startIndex to the end is dropped, e.g. "hello" with 2 gives "he".
		return stringValue.Remove(startIndex);
	}

	public string Remove(
		string stringValue,
		int startIndex,
		int count)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.Remove(startIndex, count);
	}

	public string Trim(
		string stringValue)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.Trim();
	}

	public string ToUpper(
		string stringValue)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		// Casing follows the current culture, as in ToLower below.
		return stringValue.ToUpper();
	}

	public string ToLower(
		string stringValue)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return stringValue.ToLower();
	}

	public Stream ToStream(
		string stringValue)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		// The bytes are encoded without a byte-order mark, and the stream starts at position 0.
		// The caller owns the returned stream and must dispose of it.
		return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(stringValue));
	}

	public TextReader ToTextReader(
		string stringValue)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));

		return new StringReader(stringValue);
	}

	public string PadRight(
		string stringValue,
		int totalWidth)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		// A negative width is rejected here rather than by the framework. A width at or below the
		// current length returns the string unchanged, e.g. "abc" padded to 2 stays "abc".
		if (totalWidth < 0)
			throw new ArgumentOutOfRangeException(nameof(totalWidth));

		return stringValue.PadRight(totalWidth);
	}

	public string PadRight(
		string stringValue,
		int totalWidth,
		char paddingChar)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (totalWidth < 0)
			throw new ArgumentOutOfRangeException(nameof(totalWidth));

		return stringValue.PadRight(totalWidth, paddingChar);
	}

	public string PadLeft(
		string stringValue,
		int totalWidth)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (totalWidth < 0)
			throw new ArgumentOutOfRangeException(nameof(totalWidth));

		return stringValue.PadLeft(totalWidth);
	}

	public string PadLeft(
		string stringValue,
		int totalWidth,
		char paddingChar)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (totalWidth < 0)
			throw new ArgumentOutOfRangeException(nameof(totalWidth));

		return stringValue.PadLeft(totalWidth, paddingChar);
	}

	public string Format(
		string formatString,
		params string[] list)
	{
		if (formatString == null)
			throw new ArgumentNullException(nameof(formatString));
		if (list == null)
			throw new ArgumentNullException(nameof(list));

		// The string array binds to the params object[] overload, so each element fills {0}, {1}
		// and so on in turn. A placeholder index beyond the end of the array throws
		// FormatException.
		return String.Format(formatString, list);
	}

	public string Format(
		string formatString,
		int intValue)
	{
		if (formatString == null)
			throw new ArgumentNullException(nameof(formatString));

		// The value is boxed into {0} and formatted with the current culture, so "{0:N2}" with
		// 1234 yields "1,234.00" under an en-US culture.
		return String.Format(formatString, intValue);
	}

	public string Format(
		string formatString,
		double doubleValue)
	{
		if (formatString == null)
			throw new ArgumentNullException(nameof(formatString));

		return String.Format(formatString, doubleValue);
	}

	public string Format(
		string formatString,
		decimal decimalValue)
	{
		if (formatString == null)
			throw new ArgumentNullException(nameof(formatString));

		return String.Format(formatString, decimalValue);
	}

	public string Format(
		string formatString,
		bool boolValue)
	{
		if (formatString == null)
			throw new ArgumentNullException(nameof(formatString));

		return String.Format(formatString, boolValue);
	}

	public string Format(
		string formatString,
		DateTime datetimeValue)
	{
		if (formatString == null)
			throw new ArgumentNullException(nameof(formatString));

		return String.Format(formatString, datetimeValue);
	}

	public bool Equals(
		string string1,
		string string2,
		System.StringComparison stringComparisonType)
	{
		if (string1 == null)
			throw new ArgumentNullException(nameof(string1));
		if (string2 == null)
			throw new ArgumentNullException(nameof(string2));

		// Equality means String.Compare returns 0 under the given comparison, e.g. "abc" and "ABC"
		// match with OrdinalIgnoreCase but not with Ordinal.
		return String.Compare(string1, string2, stringComparisonType) == 0;
	}

	public bool IsDBNullOrEmpty(
		object input)
	{
		// Null, DBNull.Value and the empty string count as empty; any non-string object, and a
		// string of only whitespace, returns false.
		if (input == null || input == DBNull.Value)
			return true;
		else
			return input is string s && String.IsNullOrEmpty(s);
	}

	public string[] Split(
		string valueToSplit,
		string delim)
	{
		if (valueToSplit == null)
			throw new ArgumentNullException(nameof(valueToSplit));

		// A null or empty delimiter falls back to a single space, so "a b" splits into "a" and "b"
		// instead of failing. The next three overloads apply the same fallback.
		if (String.IsNullOrEmpty(delim))
			delim = " ";

		return valueToSplit.Split(new string[] { delim }, StringSplitOptions.None);
	}

	public string[] Split(
		string valueToSplit,
		string delim,
		int count)
	{
		if (valueToSplit == null)
			throw new ArgumentNullException(nameof(valueToSplit));
		if (count < 0)
			throw new ArgumentOutOfRangeException(nameof(count));

		if (String.IsNullOrEmpty(delim))
			delim = " ";

		// count caps the number of pieces returned, and the last piece holds the rest: "a b c"
		// with count 2 gives "a" and "b c", and count 0 gives an empty array.
		return valueToSplit.Split(new string[] { delim }, count, StringSplitOptions.None);
	}

	public string[] Split(
		string valueToSplit,
		string delim,
		StringSplitOptions splitOptions)
	{
		if (valueToSplit == null)
			throw new ArgumentNullException(nameof(valueToSplit));

		if (String.IsNullOrEmpty(delim))
			delim = " ";

		return valueToSplit.Split(new string[] { delim }, splitOptions);
	}

	public string[] Split(
		string valueToSplit,
		string delim,
		int count,
		StringSplitOptions splitOptions)
	{
		if (valueToSplit == null)
			throw new ArgumentNullException(nameof(valueToSplit));
		if (count < 0)
			throw new ArgumentOutOfRangeException(nameof(count));

		if (String.IsNullOrEmpty(delim))
			delim = " ";

		return valueToSplit.Split(new string[] { delim }, count, splitOptions);
	}

	public string[] Split(
		string valueToSplit,
		int count,
		StringSplitOptions splitOptions,
		params string[] delim)
	{
		if (valueToSplit == null)
			throw new ArgumentNullException(nameof(valueToSplit));
		if (count < 0)
			throw new ArgumentOutOfRangeException(nameof(count));

		// Only a null array gets the space default; null or empty entries inside the array are
		// passed to String.Split unchanged.
		if (delim == null)
			delim = new string[] { " " };

		return valueToSplit.Split(delim, count, splitOptions);
	}

	public string Join(
		string sep,
		IList stringList)
	{
		if (sep == null)
			throw new ArgumentNullException(nameof(sep));
		if (stringList == null)
			throw new ArgumentNullException(nameof(stringList));

		// The non-generic list is copied into a string array sized to Count, so for CopyTo to
		// succeed its items must be strings or null.
		string[] stringArray = new string[stringList.Count];
		stringList.CopyTo(stringArray, 0);
		return String.Join(sep, stringArray);
	}

	public string Join(
		string sep,
		IEnumerable<string> stringList)
	{
		if (sep == null)
			throw new ArgumentNullException(nameof(sep));
		if (stringList == null)
			throw new ArgumentNullException(nameof(stringList));

		return String.Join(sep, stringList);
	}

	public string Join(
		string sep,
		IList stringList,
		int first,
		int count)
	{
		if (sep == null)
			throw new ArgumentNullException(nameof(sep));
		if (stringList == null)
			throw new ArgumentNullException(nameof(stringList));
		// first must index an existing item, so an empty list always throws here even when count
		// is 0. first + count may equal Count, e.g. with 5 items and first 3, count can be at most
		// 2.
		if (first < 0 || first >= stringList.Count)
			throw new ArgumentOutOfRangeException(nameof(first));
		if (count < 0 || (first + count) > stringList.Count)
			throw new ArgumentOutOfRangeException(nameof(count));

		// The whole list is copied, and String.Join then takes only the range from first to first
		// + count - 1 out of the copy.
		string[] stringArray = new string[stringList.Count];
		stringList.CopyTo(stringArray, 0);
		return String.Join(sep, stringArray, first, count);
	}

	public string Join(
		string sep,
		IEnumerable<string> stringList,
		int first,
		int count)
	{
		if (sep == null)
			throw new ArgumentNullException(nameof(sep));
		if (stringList == null)
			throw new ArgumentNullException(nameof(stringList));

		// The sequence is materialised once so that its length is known for the range checks and a
		// single-pass enumerable is not enumerated twice.
		var stringArray = stringList.ToArray();

		if (first < 0 || first >= stringArray.Length)
			throw new ArgumentOutOfRangeException(nameof(first));
		if (count < 0 || (first + count) > stringArray.Length)
			throw new ArgumentOutOfRangeException(nameof(count));

		return String.Join(sep, stringArray, first, count);
	}

	public bool IsNullOrEmpty(
		string stringValue)
	{
		return String.IsNullOrEmpty(stringValue);
	}

	public bool IsControl(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		// The guard above keeps position inside the string; every IsX method below uses the same
		// guard and then delegates to the matching Char overload.
		return Char.IsControl(stringValue, position);
	}

	public bool IsDigit(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsDigit(stringValue, position);
	}

	public bool IsLetter(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsLetter(stringValue, position);
	}

	public bool IsLetterOrDigit(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsLetterOrDigit(stringValue, position);
	}

	public bool IsLower(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsLower(stringValue, position);
	}

	public bool IsNumber(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsNumber(stringValue, position);
	}

	public bool IsPunctuation(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsPunctuation(stringValue, position);
	}

	public bool IsSeparator(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsSeparator(stringValue, position);
	}

	public bool IsSymbol(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsSymbol(stringValue, position);
	}

	public bool IsUpper(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsUpper(stringValue, position);
	}

	public bool IsWhiteSpace(
		string stringValue,
		int position)
	{
		if (stringValue == null)
			throw new ArgumentNullException(nameof(stringValue));
		if (position < 0 || position >= stringValue.Length)
			throw new ArgumentOutOfRangeException(nameof(position));

		return Char.IsWhiteSpace(stringValue, position);
	}

	public string ToProperCase(
		string value)
	{
		if (value == null)
			throw new ArgumentNullException(nameof(value));

		// The value is lowercased first because ToTitleCase leaves words that are entirely
		// uppercase unchanged, so "HELLO WORLD" becomes "Hello World" rather than staying as it
		// is.
		return System.Globalization.CultureInfo
			.CurrentCulture
			.TextInfo
			.ToTitleCase(
				value.ToLower());
	}

	public string RemovePunctuation(
		string input)
	{
		if (input == null)
			throw new ArgumentNullException(nameof(input));

		// Only the Unicode punctuation category is removed, so "Hi, there!" becomes "Hi there",
		// while symbols such as $ or + stay.
		return Regex.Replace(input, @"[\p{P}]", "");
	}

	public bool ContainsAll(
		string stringValue,
		params string[] values)
	{
		if (values == null)
			throw new ArgumentNullException(nameof(values));

		// An empty values list is satisfied trivially and returns true, even for a null or empty
		// stringValue. When values is not empty, a null or empty string returns false before the
		// extension runs.
		if (values.Length == 0)
			return true;

		if (String.IsNullOrEmpty(stringValue))
			return false;

		return stringValue.ContainsAll(values);
	}

	public bool ContainsAll(
		string stringValue,
		StringComparison comparisonType,
		params string[] values)
	{
		if (values == null)
			throw new ArgumentNullException(nameof(values));

		if (values.Length == 0)
			return true;

		if (String.IsNullOrEmpty(stringValue))
			return false;

		return stringValue.ContainsAll(comparisonType, values);
	}

	public bool ContainsAny(
		string stringValue,
		params string[] values)
	{
		if (values == null)
			throw new ArgumentNullException(nameof(values));

		// Unlike ContainsAll, an empty values list returns false here.
		if (String.IsNullOrEmpty(stringValue) || values.Length == 0)
			return false;

		return stringValue.ContainsAny(values);
	}

	public bool ContainsAny(
		string stringValue,
		StringComparison comparisonType,
		params string[] values)
	{
		if (values == null)
			throw new ArgumentNullException(nameof(values));

		if (String.IsNullOrEmpty(stringValue) || values.Length == 0)
			return false;

		return stringValue.ContainsAny(comparisonType, values);
	}

	/// <summary>
	/// See Torrovio.Controls.Extensions.StringExtension#DoesNotEndWith
	/// </summary>
	public bool DoesNotEndWith(
		string stringValue,
		string pattern)
	{
		// Null or empty input on either side returns false without reaching the extension, so a
		// false result does not prove that the string ends with the pattern.
		if (String.IsNullOrEmpty(stringValue) || String.IsNullOrEmpty(pattern))
			return false;

		return stringValue.DoesNotEndWith(pattern);
	}

	public bool EqualsIgnoreCase(
		string stringValue,
		string compareValue)
	{
		// Two null or empty strings count as unequal here, e.g. ("", "") returns false.
		if (String.IsNullOrEmpty(stringValue) || String.IsNullOrEmpty(compareValue))
			return false;

		return stringValue.EqualsIgnoreCase(compareValue);
	}

	public bool IsIn(
		string stringValue,
		params string[] values)
	{
		if (values == null)
			throw new ArgumentNullException(nameof(values));

		// A null or empty value is never reported as a member, even when values contains an empty
		// string.
		if (String.IsNullOrEmpty(stringValue) || values.Length == 0)
			return false;

		return stringValue.IsIn(values);
	}

	public bool IsIn(
		string stringValue,
		StringComparison comparisonType,
		params string[] values)
	{
		if (values == null)
			throw new ArgumentNullException(nameof(values));

		if (String.IsNullOrEmpty(stringValue) || values.Length == 0)
			return false;

		return stringValue.IsIn(comparisonType, values);
	}

	public string Left(
		string stringValue,
		int length)
	{
		// Null or empty input is returned as it is before the length check runs, so a negative
		// length with an empty string does not throw.
		if (String.IsNullOrEmpty(stringValue))
			return stringValue;

		if (length < 0)
			throw new ArgumentOutOfRangeException("length cannot be less than 0.");

		return stringValue.Left(length);
	}

	public string Right(
		string stringValue,
		int length)
	{
		if (String.IsNullOrEmpty(stringValue))
			return stringValue;

		if (length < 0)
			throw new ArgumentOutOfRangeException("length cannot be less than 0.");

		return stringValue.Right(length);
	}

	public string ToMd5Hash(string stringValue)
	{
		// Null and empty input pass through unchanged, so an empty string yields an empty string
		// rather than the hash of empty input; both Base64 methods below behave the same way.
		if (String.IsNullOrEmpty(stringValue))
			return stringValue;

		return stringValue.ToMd5Hash();
	}

	public string DecodeBase64(string stringValue)
	{
		if (String.IsNullOrEmpty(stringValue))
			return stringValue;

		return stringValue.DecodeBase64();
	}

	public string EncodeBase64(string stringValue)
	{
		if (String.IsNullOrEmpty(stringValue))
			return stringValue;

		return stringValue.EncodeBase64();
	}

	public string GeneratePassword(int length)
	{
		// The one-argument form requires capitals, digits and the built-in set of special
		// characters.
		return GeneratePassword(length, true, true, true);
	}

	public string GeneratePassword(int length, bool requireCaps, bool requireDigits, bool requireSpecial)
	{
		// Turning specials off passes an empty string, which the next overload treats as having no
		// special set.
		return GeneratePassword(length, requireCaps, requireDigits, requireSpecial ? SPECIAL_PASSWORD_CHARACTERS : string.Empty);
	}

	public string GeneratePassword(int length, bool requireCaps, bool requireDigits, string specialCharacters)
	{
		// Make sure our password is at least n characters.
		if (length < MINIMUM_PASSWORD_LENGTH)
		{
			// The minimum of six equals the length of the six-slot pattern below, so every slot is
			// used at least once and therefore every requested set appears in the password.
			throw new ArgumentException($"{nameof(length)} must be at least {MINIMUM_PASSWORD_LENGTH}.");
		}

		// Keep a list of valid character arrays that we can select from.
		List<char[]> characters = [
				GetCharacters('a', 'z')
			];

		// Sets are appended in this order only when requested, so the list holds one to four
		// arrays, and a set's index moves down when an earlier set is skipped.
		if (requireCaps) characters.Add(GetCharacters('A', 'Z'));

		if (requireDigits) characters.Add(GetCharacters('0', '9'));

		// The caller's string is used as given, so any character repeated in it is drawn more
		// often.
		if (!string.IsNullOrEmpty(specialCharacters)) characters.Add(specialCharacters.ToCharArray());

		// Create an array used to hold options.
		GenerationOptions[] options = new GenerationOptions[6];

		// Randomly pick the options that must be represented.
		for (int i = 1; i < characters.Count; i++)
		{
			// The loop starts at 1 because set 0 (lowercase) needs no slot: the zeroed slots
			// already stand for it. At most three sets are placed in six slots, so a free slot
			// always exists and the probe below ends.
			int random = GetInt32(options.Length);
			while (options[random] != 0)
			{
				// Linear probing moves to the next slot and wraps from 5 back to 0, so a slot that
				// is already taken is never overwritten.
				random = ++random % options.Length;
			}
			// With capitals, digits and specials all requested, three slots end up holding 1, 2
			// and 3 and three stay 0, e.g. [0, 2, 0, 0, 3, 1].
			options[random] = (GenerationOptions)i;
		}

		char[] password = new char[length];

		for (int i = 0; i < length; i++)
		{
			// Position i reuses pattern slot i % 6, so with the pattern above and length 8 the
			// sets used are 0, 2, 0, 0, 3, 1, 0, 2.
			char[] appendFrom = characters[(int)options[i % options.Length]];
			// Every set in the list has at least one character, so GetInt32 never receives 0, and
			// the character is drawn uniformly from the chosen set.
			int index = GetInt32(appendFrom.Length);
			password[i] = appendFrom[index];
		}
		return new string(password);
	}

	// net48 has no RandomNumberGenerator.GetInt32: a uniform draw from 0 to toExclusive - 1, dropping
	// the top values that would favour the low numbers.
	private static int GetInt32(int toExclusive)
	{
		// A new generator is created and disposed on every call.
		using (var rng = RandomNumberGenerator.Create())
		{
			// limit is the largest multiple of toExclusive that is not above uint.MaxValue. For
			// 26, uint.MaxValue % 26 is 21, so limit is 4294967274, and the 22 values from there
			// upward are drawn again, which gives each remainder from 0 to 25 equal weight.
			// toExclusive must be positive, or this line divides by zero.
			uint limit = uint.MaxValue - uint.MaxValue % (uint)toExclusive;
			var bytes = new byte[4];
			uint value;
			do
			{
				rng.GetBytes(bytes);
				// BitConverter reads the bytes in the machine's byte order, which has no effect on
				// uniformity because every byte is random.
				value = BitConverter.ToUInt32(bytes, 0);
			} while (value >= limit);
			return (int)(value % (uint)toExclusive);
		}
	}

	private char[] GetCharacters(char start, char end)
	{
		// The range is inclusive: 'a' to 'z' gives 26 characters and '0' to '9' gives 10. end must
		// not be below start, or the array size would be negative.
		char[] results = new char[end - start + 1];
		for (int i = 0; i < results.Length; i++)
		{
			results[i] = (char)(start + i);
		}
		return results;
	}
}
