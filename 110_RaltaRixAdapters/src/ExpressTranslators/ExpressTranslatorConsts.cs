/*
 * Holds shared display names, folder names, id prefixes, file suffixes and metadata file
 * extensions for UI Connectors and Extensions. Being static readonly rather than const, these
 * values are read from this assembly at run time instead of being copied into callers. Static
 * initializers run in declaration order, which lets the design metadata extension build on the one
 * declared before it to form ".design.json".
 */
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.ExpressTranslators
{
	public static class ExpressTranslatorConsts
	{
		/// <summary>
		/// The singular and plural display names are separate values, so neither one is derived
		/// from the other.
		/// </summary>
		public static readonly string NAME_SINGULAR = "UI Connector";

		public static readonly string NAME_PLURAL = "UI Connectors";

		/// <summary>Default name of the Express translator folder.</summary>
		public static readonly string FOLDER_NAME = "UI Connectors";

		/// <summary>Default subdirectory of the Express translators folder.</summary>
		public static readonly string UI_CONNECTORS_SUB_DIRECTORY = "UI Connectors";

		/// <summary>Default subdirectory of the Express translators folder.</summary>
		public static readonly string EXTENSIONS_SUB_DIRECTORY = "Extensions";

		/// <summary>Identifier prefix.</summary>
		public static readonly string UI_CONNECTOR_ID_PREFIX = "*UIConnector-";
		/// <summary>
		/// The Extension counterpart of the UI Connector id prefix above.
		/// </summary>
		public static readonly string EXTENSION_ID_PREFIX = "*Extension-";

		/// <summary>Identifier suffix of file name.</summary>
		public static readonly string UI_CONNECTOR_FILE_SUFFIX = "Connector";

		/// <summary>Identifier suffix of file name.</summary>
		public static readonly string EXTENSION_FILE_SUFFIX = "Extension";

		/// <summary>Expression designer metadata file extension.</summary>
		public static readonly string CODE_METADATA_EXTENSION = ".json";

		/// <summary>Expression designer metadata file extension.</summary>
		public static readonly string CODE_DESIGN_METADATA_EXTENSION = ".design" + CODE_METADATA_EXTENSION;
	}
}
