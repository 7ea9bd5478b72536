using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// ResumeDownloads result. 
    /// </summary>
    /// Why are we returning ResumeDownloadsResult instead of throwing? Simply put, an
    /// automation script shouldn't break because of a navigation redirect in a script where someone
    /// decides to kick in a download that's going to take a long time because the target servers
    /// are slow.
    /// Of course, we expect that the User Experience is still "bad" in this case since the user will 
    /// probably be staring at a hung application, waiting for the download to kick in
    /// As a best practice though, apps that will server downloads shouldn't redirect after the
    /// user clicks a download link because these can be bad cookie-tracking apps.
    public enum ResumeDownloadsResult
    {
        /// <summary>
        /// Downloads were completed.
        /// </summary>
        Completed,

        /// <summary>
        /// ResumeDownloads encountered a download that was still waiting from a previous
        /// wait operation.
        /// </summary>
        Interrupted,

        /// <summary>
        /// ResumeDownloads timed out waiting for a download to occur. This may be interpreted that
        /// no download occurred.
        /// </summary>
        TimedOut
    }
}
