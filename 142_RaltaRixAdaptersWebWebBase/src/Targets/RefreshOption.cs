using System.Linq;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Specifies the refresh option for the target document.
    /// </summary>
    public enum RefreshOption
    {
        /// <summary>
        /// Performs a refresh consistent with the HTTP properties of the document.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Verifies that the document has expired and reloads if the date has changed.
        /// </summary>
        IfExpired = 1,

        /// <summary>
        /// Performs an a new HTTP request.
        /// </summary>
        Continue = 2,

        /// <summary>
        /// Reloads the page from the server as if it were being opened for the first time.
        /// </summary>
        Completely = 3,
    }
}
