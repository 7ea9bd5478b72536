using RaltaRix.Design;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// This interface defines methods to create an asset file from a component identity.
    /// </summary>
    public interface IAssetCreator
    {
        /// <summary>
        /// Creates an asset file from the given component identity and saves it to the output directory.
        /// </summary>
        /// <param name="outputDirectory">The output directory in which the asset will be written to.</param>
        /// <param name="designCompId">The component identity to create the asset from.</param>
        /// <returns>Returns a value indicating whether or not the asset was created.</returns>
        bool CreateAsset(string outputDirectory, ComponentIdentity designCompId);

        /// <summary>
        /// Creates an asset file from the given component identity and saves it to the output directory.
        /// </summary>
        /// <param name="outputDirectory">The output directory in which the asset will be written to.</param>
        /// <param name="designCompId">The component identity to create the asset from.</param>
        /// <param name="createdAsset">The path to the created asset upon success.</param>
        /// <param name="error">The error message if the export was not successful.</param>
        /// <returns>Returns a value indicating whether or not the asset was created.</returns>
        bool CreateAsset(string outputDirectory, ComponentIdentity designCompId, out string createdAsset, out string error);
    }
}
