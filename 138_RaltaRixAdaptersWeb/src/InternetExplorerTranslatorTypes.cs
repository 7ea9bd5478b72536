// Small types that DocumentLastLoad, InternetExplorerTranslatorElementEventArgs
// and InternetExplorerServer use, with the values they name.
namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// How the last load of a document went: not matched yet, or skipped (not retried).
	/// </summary>
	public enum LastLoadStatus
	{
		NOT_LOADED,
		SKIPPED,
	}

	/// <summary>
	/// The element change an Internet Explorer translator reported for a document.
	/// </summary>
	public enum InternetExplorerTranslatorElementChangeType
	{
		ElementAdded,
		ElementRemoved,
		ElementAddedOrRemoved,
	}

}
