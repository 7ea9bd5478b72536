/*
 * Declares a registry of resource managers, looked up and added by resource file name.
 */
namespace Torrovio.Design.Services;

public interface IResourceManagerService
{
    IResourceManager GetResourceManager(string resourceFileName);
    void AddResourceManager(string resourceFileName, IResourceManager resourceManager);
}
