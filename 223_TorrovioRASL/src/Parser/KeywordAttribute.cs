/*
 * Defines the attribute that attaches a source spelling to Keyword members, and an extension
 * method that reads that spelling back through reflection on the enum field.
 */
using System;
using System.Linq;

namespace Torrovio.RASL.Parser
{
	// ReSharper disable InconsistentNaming
	// ReSharper disable IdentifierTypo
	// ReSharper disable StringLiteralTypo
	public class KeywordAttribute : Attribute
	{
		public KeywordAttribute(string name)
		{
			// Null, empty and whitespace-only names all throw ArgumentNullException.
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			Name = name;
		}

		public string Name { get; }
	}

	public static class KeywordExtensions
	{
		public static string GetKeywordName(this Keyword keyword)
		{
			var type = keyword.GetType();
			var fi = type.GetField(keyword.ToString());
			var attr = fi.GetCustomAttributes(typeof(KeywordAttribute), false).FirstOrDefault() as KeywordAttribute;
			// Returns null when the member has no KeywordAttribute, as with None.
			return attr?.Name;
		}
	}
	// ReSharper restore IdentifierTypo
	// ReSharper restore StringLiteralTypo
	// ReSharper restore InconsistentNaming
}
