/*
 * Moves an XPathNavigator onto its first element child, stepping over text, comment and other
 * non-element siblings.
 */
using System.Xml.XPath;

namespace Torrovio.RaltaRix.Extensions
{
    /// <summary>
    /// Provides extension methods for XPathNavigator.
    /// </summary>
    public static class XPathNavigatorExtensions
    {
        /// <summary>
        /// Moves to the first child element, skipping non-element nodes.
        /// </summary>
        /// <param name="navigator">The XPathNavigator.</param>
        /// <returns>True if an element was found; otherwise, false.</returns>
        public static bool MoveToFirstChildElement(this XPathNavigator navigator)
        {
            if (!navigator.MoveToFirstChild())
                return false;
            do
            {
                if (navigator.NodeType == XPathNodeType.Element)
                    return true;
            }
            while (navigator.MoveToNext());
            // No element child was found, so the navigator goes back to the node it started on
            // before returning false; on failure the caller's position is left unchanged.
            navigator.MoveToParent();
            return false;
        }
    }
}
