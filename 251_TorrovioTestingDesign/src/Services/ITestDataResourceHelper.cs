/*
 * Contract to get a resource manager for an automation's named resource, or to delete that
 * resource's file.
 */
using RaltaRix.Design;

namespace Torrovio.Testing.Design.Services
{
	public interface ITestDataResourceHelper
	{
        Torrovio.Design.Services.IResourceManager GetResourceManager(ComponentIdentity automationId, string resourceName, bool forceCreate);
        void DeleteResourceFile(ComponentIdentity automationId, string resourceName);
	}
}
