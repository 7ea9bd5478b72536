using System.Collections.Generic;
using System.IO;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Services;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Makes a file from the template of the given id through the workspace creator: under the name asked for
    /// (the main item's extension added where the name has none), or under the template's own name, and opens
    /// it in its designer when asked to.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceFileCreator : IWorkspaceFileCreator
    {
        private readonly ITemplateService mTemplateService;
        private readonly IWorkspaceCreator mWorkspaceCreator;
        private readonly IDesignerService mDesignerService;
        private readonly ILogger mLogger;

        public WorkspaceFileCreator(ITemplateService templateService, IWorkspaceCreator workspaceCreator, IDesignerService designerService, ILogger logger)
        {
            mTemplateService = templateService;
            mWorkspaceCreator = workspaceCreator;
            mDesignerService = designerService;
            mLogger = logger;
        }

        public string CreateFile(string templateId, string fileName, string directory, bool openFile = true, bool addToWorkspace = true,
            IDictionary<string, string> replacements = null, IDictionary<string, string> parameters = null)
        {
            var template = mTemplateService.GetTemplate(templateId)?.Clone();
            if (template?.MainItem == null)
            {
                mLogger.LogError<WorkspaceFileCreator>(ShellLoggerConsts.SHELL, $"Template '{templateId}' not found.");
                return null;
            }

            if (!string.IsNullOrWhiteSpace(fileName))
            {
                template.MainItem.TargetName = string.IsNullOrEmpty(Path.GetExtension(fileName))
                    ? fileName + Path.GetExtension(template.MainItem.TargetName)
                    : fileName;
            }

            var path = mWorkspaceCreator.CreateFile(template, directory, addToWorkspace, replacements, parameters);
            if (path != null && openFile)
            {
                mDesignerService.Open(path, true);
            }

            return path;
        }
    }
}
