using System.Collections.Generic;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// The service on the adapter's site that matches Internet Explorer's browsers and documents to their controls.
	/// </summary>
	public interface IHtmlMatchingService : IHtmlMatchingServiceBase
	{
		IList<HtmlDocument> AllDocuments { get; }
		void MatchBrowser(HtmlBrowser browser);
		void MatchDocument(HtmlDocument document);
		HtmlDocument GetDocumentById(uint documentId);
		HtmlBrowser GetBrowserById(uint documentId);
		bool AreDocumentsMatching();
	}
}
