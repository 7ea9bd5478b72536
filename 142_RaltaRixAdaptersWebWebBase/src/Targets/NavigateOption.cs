/*
 * Chooses where a navigation opens. Default carries the implicit value zero and is therefore what
 * an unset field means, while the other three place the page in a new window or tab.
 */
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    public enum NavigateOption
    {
        /// <summary>
        /// Default navigation target.
        /// </summary>
        Default,

        /// <summary>
        /// Open in a new, tab switching to the new tab.
        /// </summary>
        NewWindow,

        /// <summary>
        /// Open in a new, focused tab.
        /// </summary>
        NewTab,

        /// <summary>
        /// Open in a new background tab.
        /// </summary>
        NewBackgroundTab,
    }
}
