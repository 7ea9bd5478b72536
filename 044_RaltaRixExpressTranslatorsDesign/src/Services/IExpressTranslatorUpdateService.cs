using RaltaRix.ExpressTranslators;

namespace RaltaRix.ExpressTranslators.Design.Services
{
    /// <summary>
    /// Provides services for updating an Express translator project to a new version of the API.
    /// </summary>
    public interface IExpressTranslatorUpdateService
    {

        /// <summary>
        /// Updates the project.
        /// </summary>
        /// <param name="forceUpdate">If true, update without checking the version of the application.</param>
        bool UpdateProject(bool forceUpdate);

    }

}
