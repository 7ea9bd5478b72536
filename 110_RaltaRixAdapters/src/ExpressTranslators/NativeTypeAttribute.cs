/*
 * Marks a class as handling one native type, identified either by exact name or, when a pattern is
 * given, by a case-insensitive regular expression. Optional minimum and maximum versions are
 * parsed leniently, so missing or malformed text leaves them null. TypesMatch tests a name against
 * the attribute; the exact-name path never returns false.
 */
using System;
using System.Text.RegularExpressions;

namespace RaltaRix.Adapters.ExpressTranslators
{
	/// <summary>
	/// Identifies a class as an implementation for a particular native type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class NativeTypeAttribute : Attribute
	{
		/// <summary>
		/// The CLR type name 
		/// </summary>
		public string TypeName { get; }

		/// <summary>
		/// The minimum version of the type this target can support. Defaults null which means no minimum version support.
		/// </summary>
		public Version MinVersion { get; }

		/// <summary>
		/// The maximum version of the type this target can support. Defaults null which means no maximum version support.
		/// </summary>
		public Version MaxVersion { get; }

		/// <summary>
		/// A <see cref="Regex"/> that if provided and matches the native type name, implies the 
		/// attribute matches the given type name.
		/// </summary>
		public string RegExToMatch { get; }

		/// <summary>
		/// Constructs an instance of <see cref="NativeTypeAttribute"/> for the given 
		/// specification describing the native type the <see cref="ExpressTargetAttribute"/> implementation handles.
		/// </summary>
		/// <param name="typeName">The CLR name of the type.</param>
		/// <param name="minVersion">The minimum version this target supports.</param>
		/// <param name="maxVersion">The maximum version this target supports.</param>
		/// <exception cref="ArgumentNullException">The type name is null or zero length or does not represent a valid 
		/// <seealso cref="ExpressTargetAttribute"/></exception>
		public NativeTypeAttribute(string typeName, string? minVersion, string? maxVersion)
		{
			// An empty type name is rejected just like null.
			if (string.IsNullOrEmpty(typeName)) throw new ArgumentNullException("typeName");

			TypeName = typeName;

			// Version.TryParse returns false for null, empty or malformed text, so MinVersion
			// stays null instead of the constructor throwing; "2.0" becomes 2.0 while "latest"
			// leaves it null.
			if (Version.TryParse(minVersion, out var version))
			{
				MinVersion = version;
			}

			// The same out variable is reused; it is assigned only when parsing succeeds.
			if (Version.TryParse(maxVersion, out version))
			{
				MaxVersion = version;
			}
		}

		/// <summary>
		/// Constructs an instance of <see cref="NativeTypeAttribute"/> for the given 
		/// specification describing the native type the <see cref="ExpressTargetAttribute"/> implementation handles.
		/// </summary>
		/// <param name="typeName">The CLR name of the type.</param>
		/// <param name="minVersion">The minimum version this target supports.</param>
		/// <param name="maxVersion">The maximum version this target supports.</param>
		/// <param name="regExToMatch">The <see cref="Regex"/> to use to compare the type.</param>
		/// <exception cref="ArgumentNullException">The type name is null or zero length or does not represent a valid 
		/// <seealso cref="ExpressTargetAttribute"/></exception>
		public NativeTypeAttribute(string typeName, string? minVersion, string? maxVersion, string? regExToMatch) : this(typeName, minVersion, maxVersion)
		{
			// A null or empty pattern keeps TypesMatch on exact-name comparison.
			RegExToMatch = regExToMatch;
		}
				
		/// <summary>
		/// Evaluates the native type name against this attribute's spec.
		/// </summary>
		/// <param name="typeName">The native name type</param>
		/// <returns>True if this instance of the attribute handles the native type.</returns>
		public bool? TypesMatch(string? typeName)
		{
#pragma warning disable IDE0046, IDE0404
			// When no pattern is set, the name is compared with ordinal, case-sensitive string
			// equality.
			if (string.IsNullOrEmpty(RegExToMatch))
			{
				if (TypeName == typeName)
				{
					return true;
				}
				// default of bool? is null, not false, so an exact-name miss yields null while a
				// regex miss yields false; callers can tell the two modes apart.
				return default;
			}

			// The match is unanchored unless the pattern says otherwise, so "Grid" matches
			// "My.DataGridView"; a null typeName throws here, whereas the exact-name path simply
			// returns null.
			return Regex.IsMatch(typeName, RegExToMatch, RegexOptions.IgnoreCase);
#pragma warning restore IDE0046, IDE0404
		}
	}
}
