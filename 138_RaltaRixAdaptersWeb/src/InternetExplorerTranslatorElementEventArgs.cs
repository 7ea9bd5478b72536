/*
 * Document event data that also carries the kind of element change reported for the document.
 */
using System;

namespace RaltaRix.Adapters.Web
{
	public class InternetExplorerTranslatorElementEventArgs : InternetExplorerTranslatorDocumentEventArgs
	{

		private InternetExplorerTranslatorElementChangeType mChangeType;

		public InternetExplorerTranslatorElementEventArgs(uint documentId, InternetExplorerTranslatorElementChangeType changeType, DateTime timeStamp) : base(documentId, timeStamp)
		{
			this.mChangeType = changeType;
		}

		/// <summary>
		/// Stamped with DateTime.Now; RaiseOnElementChanged uses this overload after casting the
		/// raw integer change type to the enum.
		/// </summary>
		public InternetExplorerTranslatorElementEventArgs(uint documentId, InternetExplorerTranslatorElementChangeType changeType) : base(documentId)
		{
			this.mChangeType = changeType;
		}
		
		public InternetExplorerTranslatorElementChangeType ChangeType
		{
			get
			{
				return this.mChangeType;
			}
		}
	}
}
