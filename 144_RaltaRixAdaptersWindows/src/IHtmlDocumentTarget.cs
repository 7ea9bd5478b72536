using System.Collections.Generic;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Represents a document, which is the root node of an HTML page.
    /// </summary>
    public interface IHtmlDocumentTarget : RaltaRix.Adapters.ITarget
    {
        /// <summary>
        /// The document's address, kept as a plain string.
        /// </summary>
        string UrlString { get; }

        /// <summary>
        /// Returns the top-level document if this is a nested (e.g., iframe) doc, otherwise this doc is returned
        /// </summary>
        IHtmlDocumentTarget TopLevelDocument { get; }

        IWindowsAdapter Adapter { get; }

        /// <summary>
        /// An ID issued by JavaScript to distinguish between nested documents which share the same frame index
        /// this is UWP only, but intentionally put here to avoid cross version casting issues
        /// </summary>
        uint DocumentId { get; }

        bool IsUWA { get; }
    }

    /// <summary>
    /// Returns the cache contents at the time of the call.
    /// </summary>
    public interface IHtmlMatchingServiceBase
    {
        /// <summary>
        /// Returns a list of IHtmlDocumentTargets that are currently in the process matching cache
        /// </summary>
        /// <param name="topLevelOnly">if true, will only return a list of the top level docs</param>
        IList<IHtmlDocumentTarget> GetHtmlDocuments(bool topLevelOnly);
    }

    /// <summary>
    /// Ultimately, this interface provides an abstraction of either the IE or Chrome matching service
    /// </summary>
    public interface IHtmlMatchingServiceProvider
    {
        /// <summary>
        /// Callers use this to reach document lookup without depending on which browser's matching
        /// service sits behind it.
        /// </summary>
        IHtmlMatchingServiceBase HtmlMatchingServiceBase { get; }
    }
    
}
