namespace Torrovio.Updater.Models.Package
{
    /// <summary>
    /// Defines the project type for the Runtime2 product.
    /// </summary>
    internal enum Runtime2ProjectType
    {
        /// <summary>
        /// Implicit values: Runtime is 0 and the default; AgileDesktop is 1.
        /// </summary>
        Runtime,
        AgileDesktop
    }
}
