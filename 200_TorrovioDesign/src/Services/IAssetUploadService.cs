/*
 * Both uploads return success and report errors through out parameters.
 */
namespace Torrovio.Design.Services
{
    public interface IAssetUploadService
    {
        bool UploadPackage(string packagePath, out string errorMessage , out int statusCode);
        bool UploadMetadata(string packagePath, string comment, out string errorMessage);
    }
}
