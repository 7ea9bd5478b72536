/*
 * Class-level, non-inherited, single-use attribute carrying a translator's id, parsed version and
 * optional author; the constructor validates its input, so Id and Version are never empty or null.
 */
using System;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.ExpressTranslators
{
	/// <summary>
	/// Attribute that is applied to Express translators to provide metadata
	/// that can be discover bu RaltaRix Studio.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
	public class ExpressTranslatorAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressTranslatorAttribute"/> class.
		/// </summary>
		/// <param name="id">The unique ID of the Express translator.</param>
		/// <param name="version">The version of the Express translator.</param>
		/// <param name="author">The author of the Express translator.</param>
		/// <exception cref="System.ArgumentNullException">id or version is null or empty.</exception>
		public ExpressTranslatorAttribute(string id, string version, string? author = null)
		{
			// Empty strings are rejected with the same ArgumentNullException as null.
			if (string.IsNullOrEmpty(id)) throw new ArgumentNullException("id");
			if (string.IsNullOrEmpty(version)) throw new ArgumentNullException("version");

			Id = id;
			// The Version constructor throws for text that isn't a two-to-four part numeric
			// version, e.g. "1.2.3" parses but "1" or "v1" throws, so a bad version surfaces when
			// the attribute is instantiated.
			Version = new Version(version);
			Author = author;
		}

		/// <summary>
		/// Gets the unique ID of the Express translator.
		/// </summary>
		public string Id { get; private set; }

		/// <summary>
		/// Gets the version of the Express translator.
		/// </summary>
		public Version Version { get; private set; }

		/// <summary>
		/// Gets the author of the Express translator.
		/// </summary>
		public string? Author { get; private set; }
	}
}
