/*
 * Wraps an element collection and records its element count at construction, so Invalidated
 * reports true once the current count differs, for example when a live native collection grows or
 * shrinks.
 */
namespace RaltaRix.Adapters.Web
{
	using Diag = RaltaRix.Diagnostics;

	public class HtmlElementCache : HtmlElementCollection
	{
		private readonly int mOriginalCount;

		#region Constructors
		public HtmlElementCache()
		{
		}

		public HtmlElementCache(HtmlElement[] array) : base(array)
		{
			mOriginalCount = Count;
		}

		public HtmlElementCache(HtmlDocument document, object[] array) : base(document, array)
		{
			mOriginalCount = Count;
		}

		public HtmlElementCache(HtmlDocument document, mshtml.IHTMLElementCollection collection) : base(document,collection)
		{
			mOriginalCount = Count;
		}
		#endregion

		public bool Invalidated
		{
			get
			{
				return Count != mOriginalCount;
			}
		}
    }
}
