using System;

namespace RaltaRix.Adapters.Web
{
	public static class InternetExplorerTranslatorDocumentHelper
	{
		/// <summary>
		/// DispID to get a document's ID
		/// </summary>
		private const string GET_DOCUMENT_ID_DISPID = "[DispID=444444]";

		/// <summary>
		/// Calls method on IExpando that is used to get the document ID
		/// </summary>
		/// <param name="document">
		/// Any object that supports IExpando interface.  IHTMLDocument2
		/// should work.
		/// </param>
		/// <returns>the document ID</returns>
		public static uint GetDocumentId(object document)
		{
			// Returns 0 when the object is not an IHTMLDocument2 or the result is not an int. Any
			// failure in the call is wrapped in DocumentIdUnavailableException.
			try
			{
				mshtml.IHTMLDocument2 idocument2WillWork = document as mshtml.IHTMLDocument2;

				if (idocument2WillWork != null)
				{
					object[] args = null;
					// The bracketed name makes the COM binder call by dispatch id instead of by
					// member name.
					object returnValue = typeof(mshtml.IHTMLDocument2).InvokeMember(GET_DOCUMENT_ID_DISPID, System.Reflection.BindingFlags.InvokeMethod, null, document, args);

					if (returnValue is int)
					{
						// The int is reinterpreted bit for bit: -1 becomes 4294967295.
						return (uint)(int)returnValue;
					}
				}
			}
			catch (Exception ex)
			{
				const string MESSAGE = "Could not retrieve Document ID for HTML Document";
				throw new DocumentIdUnavailableException(MESSAGE, ex);
			}

			return 0;
		}
	}
}
