/*
 * Disposable source of resource managers, one per ResourceType, with a check for whether one
 * exists.
 */
using System;

namespace RaltaRix.Services
{
	public interface IProjectResourceService : IDisposable
	{
		IProjectResourceManager GetResourceManager(ResourceType resource);
		bool ResourceManagerExists(ResourceType resource);
	}
}
