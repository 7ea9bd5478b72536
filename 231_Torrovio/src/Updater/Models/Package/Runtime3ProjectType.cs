namespace Torrovio.Updater.Models.Package
{
    /// <summary>
    /// The project type of runtime3 packages
    /// </summary>
    internal enum Runtime3ProjectType
    {
        /// <summary>
        /// A project created from the runtime product
        /// </summary>
        Runtime,

        /// <summary>
        /// A project created from the Agile Desktop product
        /// </summary>
        AgileDesktop,
    }
}
