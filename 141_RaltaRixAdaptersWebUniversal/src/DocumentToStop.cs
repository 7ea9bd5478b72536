/*
 * Takes a snapshot of a document's id, URL and IsUWA flag when it is constructed, so that idle
 * handling can refer to the document later without going back to it. If reading the URL fails, the
 * failure is traced and a placeholder is stored instead of letting the exception escape.
 */
using System;
using Torrovio.Remoting;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Universal
{
	/// <summary>
	/// Tracks a document
	/// </summary>
	/// <remarks>For the purpose of Idle states, we needed a snapshot of documents.
	/// </remarks>
	internal class DocumentToStop
	{
		public uint DocumentId;
		public string DocumentUrl;
		public bool IsUWA;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="document">Adapters+ WebDocument</param>
		public DocumentToStop(IHtmlDocumentTarget document)
		{
			const string myClass = nameof(DocumentToStop) + ".Constructor";
			DocumentId = document.DocumentId;
			// This placeholder stays as the URL whenever reading UrlString throws.
			string url = "(cannot be read)";
			try
			{
				url = document.UrlString;
			}
			catch (InvokeNotHandledException)
			{
				// An unhandled invoke only earns a warning. Any other exception is traced as an
				// error and published. In both cases construction still completes.
				Diagnostic.TraceWarning(TraceCategory.WEB, document.Adapter, document, 
					myClass + ": Unable to retrieve document URL - invoke was not handled");
			}
			catch (Exception ex)
			{
				//Because the URL is stored for diagnostic information only, we can ignore most exceptions here.
				Diagnostic.TraceError(TraceCategory.WEB, document.Adapter, document, 
					$"{myClass}: Unable to retrieve document URL - {ex.GetType()} was thrown");
				Diagnostic.PublishException(ex);
			}
			DocumentUrl = url;
			IsUWA = document.IsUWA;
		}

		public override string ToString()
		{
			// The id is formatted as uppercase hex, so a DocumentId of 255 prints as
			// "DocumentId:FF".
			return $"DocumentId:{DocumentId:X}; URL:{DocumentUrl}";
		}
	}
}
