using System.Collections;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// A web control that provides its own targets in a document: the document asks it first when it looks for
    /// the control's targets, and matches by tag name and element id only when it returns null.
    /// </summary>
    public interface IWebTargetProvider
    {
        /// <summary>
        /// The control's targets in the document; null to let the document match the control itself.
        /// </summary>
        ICollection GetTargets(HtmlDocument document);
    }
}
