using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Models;
using Torrovio.Studio.Workspace.Models;
using Torrovio.Studio.Workspace.Templates;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Makes workspaces and files from templates. Each item of a template is copied from its source
    /// (<see cref="TemplateItemModel.Path"/>, relative to the template's folder <see cref="TemplateModel.Path"/>)
    /// to its <see cref="TemplateItemModel.TargetName"/> in the target folder, with the replacements made in its
    /// text; a file that stands there already is not overwritten: the item takes the next free name. The values of the
    /// item's parameters go where its text names them (their tokens, by name: <see cref="ITemplateProcessor.Expand"/>).
    /// A design component file made so is a new component: it takes a component id of its own.
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class WorkspaceCreator : IWorkspaceCreator
    {
        private const string WORKSPACE_EXTENSION = ".torrovioProject";

        private readonly IFileService mFileService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IWorkspacePathService mWorkspacePathService;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly ICapabilitiesService mCapabilitiesService;
        private readonly IUniqueIdGenerator mUniqueIdGenerator;
        private readonly ILogger mLogger;
        private readonly IDefaultTemplateProcessor mTemplateProcessor;

        // The capabilities and the unique ids are the studio's: in a container without them (the command-line tools') the
        // files made keep the template's component ids.
        public WorkspaceCreator(IFileService fileService, IDirectoryService directoryService, IPersistenceService persistenceService,
            IWorkspacePathService workspacePathService, IWorkspaceService workspaceService, ILogger logger, IDefaultTemplateProcessor templateProcessor,
            ICapabilitiesService capabilitiesService = null, IUniqueIdGenerator uniqueIdGenerator = null)
        {
            mFileService = fileService;
            mDirectoryService = directoryService;
            mPersistenceService = persistenceService;
            mWorkspacePathService = workspacePathService;
            mWorkspaceService = workspaceService;
            mCapabilitiesService = capabilitiesService;
            mUniqueIdGenerator = uniqueIdGenerator;
            mLogger = logger;
            mTemplateProcessor = templateProcessor;
        }

        /// <summary>
        /// Makes the workspace folder, the workspace file (the template's own when it has one, else a new one with
        /// a new id) and the template's other items. A workspace file that exists already is refused.
        /// </summary>
        public bool CreateWorkspace(TemplateModel template, string workspaceFile)
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            if (string.IsNullOrWhiteSpace(workspaceFile))
            {
                throw new ArgumentNullException(nameof(workspaceFile));
            }

            if (mFileService.FileExists(workspaceFile))
            {
                mLogger.LogError<WorkspaceCreator>(ShellLoggerConsts.SHELL, $"Project '{workspaceFile}' exists already.");
                return false;
            }

            try
            {
                var directory = Path.GetDirectoryName(workspaceFile);
                if (!mDirectoryService.DirectoryExists(directory) && !mDirectoryService.CreateDirectory(directory))
                {
                    return false;
                }

                var replacements = new Dictionary<string, string>();
                foreach (var item in template.Items)
                {
                    if (IsWorkspaceFile(item))
                    {
                        CopyItem(template, item, workspaceFile, replacements);
                    }
                    else
                    {
                        CreateItem(template, item, directory, replacements);
                    }
                }

                // The workspace file is what makes the folder a workspace; each workspace has an id of its own.
                var fileInfo = mFileService.FileExists(workspaceFile) ? mPersistenceService.Load<WorkspaceFileInfo>(workspaceFile) : null;
                fileInfo = fileInfo ?? new WorkspaceFileInfo();
                fileInfo.Id = Guid.NewGuid().ToString();
                return mPersistenceService.Save(workspaceFile, fileInfo);
            }
            catch (Exception ex)
            {
                mLogger.LogError<WorkspaceCreator>(ShellLoggerConsts.SHELL, ex, $"Failed to create project '{workspaceFile}'.");
                return false;
            }
        }

        public string CreateFile(TemplateModel template, string directory)
        {
            return CreateFile(template, directory, true, null);
        }

        public string CreateFile(TemplateModel template, string directory, bool addToWorkspace, IDictionary<string, string> replacements)
        {
            return CreateFile(template, directory, addToWorkspace, replacements, null);
        }

        /// <summary>
        /// Makes the template's items in <paramref name="directory"/> and returns the main item's path (null when
        /// it could not be made). The parameters give the template's parameters their values.
        /// </summary>
        public string CreateFile(TemplateModel template, string directory, bool addToWorkspace, IDictionary<string, string> replacements,
            IDictionary<string, string> parameters)
        {
            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            if (string.IsNullOrWhiteSpace(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }

            if (parameters != null)
            {
                template = template.Clone();
                foreach (var parameter in template.Items.SelectMany(i => i.Parameters).Where(p => parameters.ContainsKey(p.Name)))
                {
                    parameter.Value = parameters[parameter.Name];
                }
            }

            string mainPath = null;
            try
            {
                foreach (var item in template.Items)
                {
                    var path = CreateItem(template, item, directory, replacements);
                    if (item == template.MainItem)
                    {
                        mainPath = path;
                    }

                    if (addToWorkspace && mWorkspaceService.State == WorkspaceState.Opened)
                    {
                        mWorkspaceService.AddItem(path, ItemType.File);
                    }
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError<WorkspaceCreator>(ShellLoggerConsts.SHELL, ex, $"Failed to create a file from template '{template.Name}' in '{directory}'.");
                return null;
            }

            return mainPath;
        }

        private static bool IsWorkspaceFile(TemplateItemModel item)
        {
            return string.Equals(Path.GetExtension(item.TargetName), WORKSPACE_EXTENSION, StringComparison.OrdinalIgnoreCase);
        }

        private string CreateItem(TemplateModel template, TemplateItemModel item, string directory, IDictionary<string, string> replacements)
        {
            var target = Path.Combine(directory, item.TargetName);
            var targetDirectory = Path.GetDirectoryName(target);
            if (!mDirectoryService.DirectoryExists(targetDirectory))
            {
                mDirectoryService.CreateDirectory(targetDirectory);
            }

            target = mWorkspacePathService.GetNewFilePath(targetDirectory, Path.GetFileName(target));
            CopyItem(template, item, target, replacements);
            NewComponentId(target);
            return target;
        }

        // The template's component id ("prefix-XXXXXXXXXXXXXXX") is replaced wherever it stands in the copy by a new
        // one of its prefix, as an existing file added with a new id takes one.
        private void NewComponentId(string path)
        {
            var id = mUniqueIdGenerator == null ? null : mCapabilitiesService?.GetFileInfo(path)?.Id;
            var pair = id?.Split('-');
            if (pair?.Length == 2)
            {
                mFileService.WriteAllText(path, mFileService.ReadAllText(path).Replace(id, mUniqueIdGenerator.Generate(pair[0])));
            }
        }

        private void CopyItem(TemplateModel template, TemplateItemModel item, string target, IDictionary<string, string> replacements)
        {
            var source = Path.IsPathRooted(item.Path) || string.IsNullOrEmpty(template.Path) ? item.Path : Path.Combine(template.Path, item.Path);
            if (string.IsNullOrEmpty(source) || !mFileService.FileExists(source))
            {
                throw new FileNotFoundException($"Template file of '{item.Name}' not found.", source);
            }

            if ((replacements == null || replacements.Count == 0) && item.Parameters.Count == 0)
            {
                if (!mFileService.CopyFile(source, target, false))
                {
                    throw new IOException($"Failed to copy '{source}' to '{target}'.");
                }

                return;
            }

            var content = mFileService.ReadAllText(source);
            foreach (var replacement in (replacements ?? new Dictionary<string, string>()).Where(r => !string.IsNullOrEmpty(r.Key)))
            {
                content = content.Replace(replacement.Key, replacement.Value ?? string.Empty);
            }

            content = mTemplateProcessor.Expand(content, item.Parameters.ToDictionary(p => p.Name, p => p.Value), item.Parameters.Where(p => p.Raw).Select(p => p.Name));

            mFileService.WriteAllText(target, content);
        }
    }
}
