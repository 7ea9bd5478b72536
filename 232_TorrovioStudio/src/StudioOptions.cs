/*
 * Empty options type with only a parameterless constructor, excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Studio {

	[ExcludeFromCodeCoverage]
	public class StudioOptions {

		public StudioOptions () { }
	}
}
