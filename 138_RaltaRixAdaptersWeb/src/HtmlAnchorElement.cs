using System;
using System.ComponentModel;
using System.Drawing;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents an anchor (A) element in an HTML document.
	/// </summary>
	[ToolboxBitmap(typeof(RaltaRix.Adapters.Web.Controls.Link))]
	[ToolboxItem(false)]
	public class HtmlAnchorElement : HtmlElement
	{
		private mshtml.IHTMLAnchorElement mIHTMLAnchorElement;

		public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			this.mIHTMLAnchorElement = (mshtml.IHTMLAnchorElement)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}

		/// <summary>
		/// Gets or sets the url the anchor links to, taken against the document's url; null when it has none.
		/// </summary>
		public Uri Href
		{
			get { return this.Document.UriFromString(this.mIHTMLAnchorElement.href); }
			set { this.mIHTMLAnchorElement.href = value != null ? value.ToString() : null; }
		}

		/// <summary>
		/// Gets or sets the name of the anchor.
		/// </summary>
		public string Name
		{
			get { return this.mIHTMLAnchorElement.name; }
			set { this.mIHTMLAnchorElement.name = value; }
		}

		/// <summary>
		/// Gets or sets the window or frame the link opens in.
		/// </summary>
		public string Target
		{
			get { return this.mIHTMLAnchorElement.target; }
			set { this.mIHTMLAnchorElement.target = value; }
		}
	}
}
