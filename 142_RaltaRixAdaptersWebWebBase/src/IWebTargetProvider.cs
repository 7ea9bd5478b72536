using System.Collections.Generic;
using RaltaRix.Adapters.Web.WebBase.Targets;
using System.Collections;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// For each domdocument, the matching service queries all objects that implement this interface
    /// and constructs the target collections. This has advantages of both lazy loading and extensibility
    /// for the target providers.
    /// </summary>
    public interface IWebTargetProvider
    {
        /// <summary>
        /// Given a DOM document, returns the collection of targets provided by the target manager.
        /// An "empty" return can be an empty collection. Null should not be returned unless
        /// it is the intended behaviour of the implementor to provide no targets for this document.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns></returns>
        ICollection GetTargets(VirtualHtmlDocumentTarget document);
    }
}
