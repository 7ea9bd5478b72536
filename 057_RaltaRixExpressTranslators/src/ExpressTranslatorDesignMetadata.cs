/*
 * Adds a discoverable type prototype to the translator metadata written for design time.
 */
using RaltaRix.CrossPlatform.Prototypes;

namespace RaltaRix.ExpressTranslators
{
	public class ExpressTranslatorDesignMetadata : ExpressTranslatorMetadata
	{
		public TypePrototypeSlim DiscoverableType { get; set; }
	}
}
