namespace Torrovio.Updater.Models.Package
{
    /// <summary>
    /// Runtime v3 version project types.
    /// </summary>
    internal enum Runtime3ProjectType
    {
        /// <summary>
        /// Runtime version.
        /// </summary>
        Runtime = 0,

        /// <summary>
        /// There is no AgileDesktop in Runtime3.
        /// </summary>
        AgileDesktop,
    }
}
