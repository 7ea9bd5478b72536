/*
 * Thin facade for opening and closing projects that hands every call to the workspace service. Its
 * open state comes from the workspace index service instead.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Workspace;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton)]
    public class ProjectService : IProjectService
    {
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;

        public ProjectService(IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService)
        {
            mWorkspaceService = workspaceService;
            mWorkspaceIndexService = workspaceIndexService;
        }

        /// <summary>
        /// The open state is read from the index service, not from the workspace service that
        /// performs Open and Close.
        /// </summary>
        public bool IsOpen => mWorkspaceIndexService.IsOpen();

        public bool Open(string projectFile)
        {
            // The one-argument overload always asks for an upgrade.
            return this.Open(projectFile, true);
        }

        public bool Open(string projectFile, bool upgrade)
        {
            // Both null and empty paths throw ArgumentNullException before the workspace service
            // is reached.
            if (string.IsNullOrEmpty(projectFile))
            {
                throw new ArgumentNullException("projectFile");
            }
            return mWorkspaceService.Open(projectFile, upgrade);
        }

        public bool Close()
        {
            return mWorkspaceService.Close();
        }
    }
}
