/*
 * Extends the document event data with the loaded document object and the way it was loaded.
 */
using System;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web
{
	public class InternetExplorerTranslatorDocumentLoadedEventArgs : InternetExplorerTranslatorDocumentEventArgs
	{

		private object mDocument;
	    private DocumentLoadedType mLoadedType;

		public InternetExplorerTranslatorDocumentLoadedEventArgs(object document, uint documentId, DocumentLoadedType loadedType, DateTime timeStamp) : base(documentId, timeStamp)
		{
			this.mDocument = document;
			this.mLoadedType = loadedType;
		}

		/// <summary>
		/// Leaves mLoadedType at the enum's default zero value; RaiseOnDocumentLoaded uses this
		/// overload, so its events carry that default and a DateTime.Now timestamp.
		/// </summary>
		public InternetExplorerTranslatorDocumentLoadedEventArgs(object document, uint documentId) : base(documentId)
		{
			this.mDocument = document;
		}
	    
		/// <summary>
		/// Returns an IHTMLDocument2 interface or null
		/// </summary>
		public object Document
		{
			get
			{
				return this.mDocument;
			}
		}

	    public DocumentLoadedType DocumentLoadedType
	    {
	        get { return mLoadedType; }
	    }
	}
}
