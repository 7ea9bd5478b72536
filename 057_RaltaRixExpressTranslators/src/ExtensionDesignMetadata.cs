/*
 * Holds the discoverable type prototype written to an extension's design metadata.
 */
using RaltaRix.CrossPlatform.Prototypes;

namespace RaltaRix.ExpressTranslators
{
	public class ExtensionDesignMetadata
	{
		public TypePrototypeSlim DiscoverableType { get; set; }
	}
}
