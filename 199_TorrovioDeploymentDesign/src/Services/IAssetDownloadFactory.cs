namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// This interface defines the behaviors to create and configure an asset download service.
    /// </summary>
    public interface IAssetDownloadFactory
    {
        /// <summary>
        /// Creates and configure an asset download service.
        /// </summary>
        /// <param name="throwError">Indicates whether or not to throw errors</param>
        /// <returns>A configured asset download service</returns>
        IAssetDownloadService CreateDownloadService(bool throwError = true);
    }
}
