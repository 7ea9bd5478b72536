namespace Torrovio.Updater.Models.Package
{
    /// <summary>
    /// Runtime v2 version project types.
    /// </summary>
    public enum Runtime2ProjectType
    {
        /// <summary>
        /// Runtime version.
        /// </summary>
        Runtime = 0,

        /// <summary>
        /// AgileDesktop version.
        /// </summary>
        AgileDesktop,
    }
}
