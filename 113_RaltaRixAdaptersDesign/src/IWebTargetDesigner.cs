using RaltaRix.Adapters;
using HtmlAgilityPack;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///  An interface for RaltaRix web-based Control.
    /// </summary>
    public interface IWebTargetDesigner {
        /// <summary>
        ///   Highlights the element that this <see cref="IWebTargetDesigner"/> represents.
        /// </summary>
        void HighlightElement();

        /// <summary>
        ///   Removes any highlighting from the element that this <see cref="IWebTargetDesigner"/> represents.
        /// </summary>
        void UnHighlightElement();
    }
}
