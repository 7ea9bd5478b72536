using System.Collections.Generic;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// One element a web control matched inside the page, with the document it stands in and the further elements
    /// (the rows and cells of a matched table, say) matched with it.
    /// </summary>
    public class MatchElementResult
    {
        public MatchElementResult(VirtualHtmlDocumentTarget document, object htmlElement)
        {
            Document = document;
            HtmlElement = htmlElement as VirtualHtmlElementTarget;
            AdditionalResults = new List<VirtualHtmlElementTarget>();
        }

        /// <summary>The document of the matched element.</summary>
        public VirtualHtmlDocumentTarget Document { get; private set; }

        /// <summary>The matched element.</summary>
        public VirtualHtmlElementTarget HtmlElement { get; private set; }

        /// <summary>The elements matched along with the element.</summary>
        public List<VirtualHtmlElementTarget> AdditionalResults { get; private set; }
    }
}
