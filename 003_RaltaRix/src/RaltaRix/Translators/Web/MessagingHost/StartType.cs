/*
 * Start modes that CommandLine can report; only StartedByStandalone lets the pipe reader and
 * writer obtain a pipe.
 */
namespace RaltaRix.Translators.Web.MessagingHost
{
    public enum StartType
    {
        /// <summary>
        /// StartType.Invalid
        /// </summary>
        Invalid,
        /// <summary>
        /// Started by standalone process
        /// </summary>
        StartedByStandalone
    }
}
