using System.Linq;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Result enumeration type returned by WaitForDownloads.
    /// </summary>
    public enum WaitForDownloadsResult
    {
        /// <summary>
        /// Downloads were completed.
        /// </summary>
        Completed,

        /// <summary>
        /// WaitForDownloads encountered a download that was still waiting from a previous
        /// wait operation.
        /// </summary>
        Interrupted,

        /// <summary>
        /// WaitForDownloads was not called at a point in time that a download was about
        /// to be kicked off (or no download kicked off in WaitForDownloads). 
        /// </summary>
        /// Client must release the target in response to this. 
        NoDownloadStarted,

        /// <summary>
        /// WaitForDownloads timed out waiting for a download to occur. This may be interpreted that
        /// no download occurred.
        /// </summary>
        TimedOut
    }
}
