using System;
using System.Linq;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Defines a list of possible change types that can occur on an HTML document.
    /// </summary>
    [Flags]
    public enum HtmlDocumentPendingChangeType
    {
        /// <summary>
        /// None represents no changes or no idea what's changed
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// Notify when an HTML element (control) is added to the document
        /// </summary>
        ElementAdded = 0x0001,

        /// <summary>
        /// Notify when an HTML element (control) is removed from the document
        /// </summary>
        ElementRemoved = 0x0002,

        /// <summary>
        /// Notify when the document's ReadyState change to "Loaded"
        /// </summary>
        DocumentLoaded = 0x0004,

        /// <summary>
        /// Notify that an xray control has been identified
        /// </summary>
        XrayControlIdentified = 0x0008,
    }
}
