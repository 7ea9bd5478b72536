using System.Collections.Generic;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// The targets of elements of a document, in the document's order (as GetElementsByTagName finds them).
    /// </summary>
    public class VirtualHtmlElementTargetCollection : List<VirtualHtmlElementTarget>
    {
    }
}
