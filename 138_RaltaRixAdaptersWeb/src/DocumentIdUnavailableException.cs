// The exception InternetExplorerTranslatorDocumentHelper.GetDocumentId throws when the
// document id cannot be read from an HTML document (its comment: "Any failure in the call is wrapped in it").
namespace RaltaRix.Adapters.Web
{
	#region Using Directives

    using Torrovio.Exceptions;

	#endregion

	/// <summary>
	/// The exception that is thrown when the document id of an HTML document could not be retrieved.
	/// </summary>
    public class DocumentIdUnavailableException :
        BaseApplicationException
	{
		/// <summary>
		/// Initializes a new instance with the message and the failure it wraps.
		/// </summary>
		public DocumentIdUnavailableException(string message, System.Exception innerException) :
			base(message, innerException)
		{
		}
	}
}
