/*
 * Exposes a TextChanged2 event for text element targets, using the plain EventHandler signature.
 */
using System;

namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML text element target.
    /// </summary>
    public interface IHtmlTextElementTarget : IHtmlElementTarget
    {
        event EventHandler TextChanged2;
    }
}
