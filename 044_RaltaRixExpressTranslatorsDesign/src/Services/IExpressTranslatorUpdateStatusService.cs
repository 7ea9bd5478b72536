namespace RaltaRix.ExpressTranslators.Design.Services
{
    /// <summary>
    /// Provides services for managing the status of an Express translator update.
    /// </summary>
    public interface IExpressTranslatorUpdateStatusService
    {

        /// <summary>
        /// Determines whether an express translator identified by the given information should be processed.
        /// </summary>
        /// <param name="id">The express translator id.</param>
        /// <param name="versionString">The version string.</param>
        bool ShouldProcess(string id, string versionString);

        /// <summary>
        /// Marks the express translator specified as processed.
        /// </summary>
        /// <param name="id">The express translator id.</param>
        /// <param name="version">The version.</param>
        void MarkAsProcessed(string id, string version);

        /// <summary>
        /// Saves any user settings.
        /// </summary>
        void SaveSettings();

    }
}
