using System;
using RaltaRix.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using IResourceManager = Torrovio.Design.Services.IResourceManager;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Finds the resource file an automation keeps its test cases, test data or test results in: the
    /// ".pResources" dependency of the automation's workspace file named after the resource.
    /// </summary>
    [Service(typeof(ITestDataResourceHelper), ServiceType.Singleton, SupportedContainers.Studio)]
    public class TestDataResourceHelper : ITestDataResourceHelper
    {
        private const string RESOURCE_FILE_EXTENSION = ".pResources";

        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IResourceFactory mResourceFactory;
        private readonly IWorkspaceFileDependencyService mWorkspaceFileDependencyService;

        public TestDataResourceHelper(IWorkspaceIndexService workspaceIndexService, IResourceFactory resourceFactory, IWorkspaceFileDependencyService workspaceFileDependencyService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mResourceFactory = resourceFactory;
            mWorkspaceFileDependencyService = workspaceFileDependencyService;
        }

        /// <summary>
        /// Gets the resource manager of the automation's resource file. Without the file it is made only
        /// when forceCreate is set, else null is returned, as it is for an automation the workspace lacks.
        /// </summary>
        public IResourceManager GetResourceManager(ComponentIdentity automationId, string resourceName, bool forceCreate)
        {
            var path = GetAutomationPath(automationId, resourceName);
            if (path == null)
            {
                return null;
            }

            return mResourceFactory.CreateResources(path, resourceName, forceCreate, false);
        }

        /// <summary>
        /// Removes the automation's resource file from the workspace. A missing file is left as it is.
        /// </summary>
        public void DeleteResourceFile(ComponentIdentity automationId, string resourceName)
        {
            var path = GetAutomationPath(automationId, resourceName);
            if (path == null)
            {
                return;
            }

            var resourceFileName = mWorkspaceFileDependencyService.GetDependency(path, resourceName, RESOURCE_FILE_EXTENSION);
            if (string.IsNullOrEmpty(resourceFileName))
            {
                return;
            }

            mWorkspaceFileDependencyService.DeleteDependency(resourceFileName);
        }

        private string GetAutomationPath(ComponentIdentity automationId, string resourceName)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (string.IsNullOrWhiteSpace(resourceName))
            {
                throw new ArgumentNullException(nameof(resourceName));
            }

            return mWorkspaceIndexService.GetFileById(automationId.ToString())?.Path;
        }
    }
}
