/*
 * Supplies the naming strategy for the unique-name step: names are checked against files in the
 * folder of the current project file. Execute captures that folder before handing over to the base
 * workflow, and GetUniqueName asks the workspace path service for a new file path there and keeps
 * only its file name part.
 */
using System.IO;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Autopilot.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Capabilities.AddApplication
{
    [ServiceAttribute(typeof(IUniqueProjectItemNameWorkflow), ServiceType.AUTOPILOT, SupportedContainers.RALTARIXDESIGN)]
    public class UniqueProjectItemNameWorkflow : BaseUniqueItemNameWorkflow, IUniqueProjectItemNameWorkflow
    {
        private readonly IWorkspacePathService mWorkspacePathService;
        private readonly IProjectInformationService mProjectInformationService;
        private string mProjectPath;

        public UniqueProjectItemNameWorkflow(IDIProvider dIProvider, 
            INamingService namingService, 
            IWorkspacePathService workspacePathService,
            IProjectInformationService projectInformationService) : base(dIProvider, namingService)
        {
            this.mWorkspacePathService = workspacePathService;
            this.mProjectInformationService = projectInformationService;
        }
    
        public override void Execute(params object[] inputs)
        {
            // Stored before base.Execute so that GetUniqueName has the project folder when it is
            // called; ProjectPath is the project file, so its directory is taken.
            this.mProjectPath = Path.GetDirectoryName(this.mProjectInformationService.ProjectPath);
            base.Execute(inputs);
        }

        protected override string GetUniqueName(string name)
        {
            // The returned name is whatever file name the workspace service proposes in that
            // folder.
            var newPath = this.mWorkspacePathService.GetNewFilePath(this.mProjectPath, name);
            return Path.GetFileName(newPath);
        }
    }
}
