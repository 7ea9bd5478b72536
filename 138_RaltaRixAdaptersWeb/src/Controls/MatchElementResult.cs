using System.Collections.Generic;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// An element a web control matched in process, with what else the matching found for it (for a
	/// table: the flat list of alternating matched schema part ids and elements of its rows and cells).
	/// </summary>
	public class MatchElementResult
	{
		private readonly HtmlElement mHtmlElement;
		private readonly List<object> mAdditionalResults = new List<object>();

		/// <summary>
		/// Constructs the result for a matched element.
		/// </summary>
		/// <param name="htmlElement">The matched element.</param>
		public MatchElementResult(HtmlElement htmlElement)
		{
			mHtmlElement = htmlElement;
		}

		/// <summary>
		/// The matched element.
		/// </summary>
		public HtmlElement HtmlElement
		{
			get { return mHtmlElement; }
		}

		/// <summary>
		/// What else the matching found for the element.
		/// </summary>
		public List<object> AdditionalResults
		{
			get { return mAdditionalResults; }
		}
	}
}
