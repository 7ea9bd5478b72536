using Torrovio.Deployment.Services;

namespace Torrovio.ServerDeploy.Services
{
    /// <summary>
    /// Service for using the ServerDeploy utility.
    /// </summary>
    public interface IConsoleServerDeployService
    {
        /// <summary>
        /// Verifies that the server is enabled and credentials are available.
        /// </summary>
        /// <param name="serverDisabled">Whether the server is disabled.</param>
        /// <param name="noCredentials">Whether credentials are not available.</param>
        /// <returns>Whether the server settings are valid.</returns>
        bool VerifyServerSettings(out bool serverDisabled, out bool noCredentials);

        /// <summary>
        /// Connect to the server.
        /// </summary>
        /// <param name="isCredentialError">Whether the error is due to bad credentials.</param>
        /// <returns>Whether the connection was successful.</returns>
        bool ConnectToServer(out bool isCredentialError);

        /// <summary>
        /// Loads a package file.
        /// </summary>
        /// <param name="packageFile">Path to the package file.</param>
        /// <param name="runtimePackage">The loaded package.</param>
        /// <param name="fileNotFound">Whether the file doesn't exist.</param>
        /// <param name="loadError">Whether an error occured initializing the package.</param>
        /// <returns>Whether the package was successfully loaded.</returns>
        bool LoadPackage(string packageFile, out IRuntimePackage runtimePackage, out bool fileNotFound, out bool loadError);

        /// <summary>
        /// Deploy a package file.
        /// </summary>
        /// <param name="packageFile">Path to the package file.</param>
        /// <param name="runtimePackage"></param>
        /// <param name="comment"></param>
        /// <returns>Whether the package was deployed successfully.</returns>
        bool Deploy(string packageFile, IRuntimePackage runtimePackage, string comment);
    }
}
