/*
 * Lists the files of the open project that sit directly in its UI connectors or extensions
 * sub-folder, and finds the code-metadata file beside a given code file. Files come from the
 * workspace index, not a disk scan. A file matches only when its containing folder equals the
 * target folder, so files in nested sub-folders are excluded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaRix.ExpressTranslators.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;
using Torrovio.Shared;
using RaltaRix.Adapters.ExpressTranslators;

namespace Torrovio.ExpressTranslators.Design
{
    [Service(typeof(IExpressTranslatorProjectHelper), ServiceType.Transient, SupportedContainers.Studio)]
    public class ExpressTranslatorProjectHelper : IExpressTranslatorProjectHelper
    {
        private readonly IProjectInformationService mProjectInfoService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileService mFileService;

        public ExpressTranslatorProjectHelper(IProjectInformationService projectInfoService,
                                              IWorkspaceIndexService workspaceIndexService,
                                              IFileService fileService)
        {
            this.mProjectInfoService = projectInfoService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mFileService = fileService;
        }

        public IEnumerable<string> GetExpressTranslatorFiles()
        {
            // With no project path there is no folder to compare against, so an empty sequence is
            // returned.
            if (string.IsNullOrEmpty(this.mProjectInfoService.ProjectPath))
            {
                return Enumerable.Empty<string>();
            }

            string projectDirectory = Path.GetDirectoryName(this.mProjectInfoService.ProjectPath);
            string uiConnectorDirectory = Path.Combine(projectDirectory, ExpressTranslatorConsts.UI_CONNECTORS_SUB_DIRECTORY);

            // The query is deferred, so the index is read only when the caller enumerates the
            // result. Folder paths are compared ignoring case.
            var connectorPaths = this.mWorkspaceIndexService.GetAllFiles()
                .Where(f => Path.GetDirectoryName(f.Path).Equals(uiConnectorDirectory, StringComparison.OrdinalIgnoreCase))
                .Select(f => f.Path);

            return connectorPaths;
        }

        public IEnumerable<string> GetExtensionFiles()
        {
            if (string.IsNullOrEmpty(this.mProjectInfoService.ProjectPath))
            {
                return Enumerable.Empty<string>();
            }

            string projectDirectory = Path.GetDirectoryName(this.mProjectInfoService.ProjectPath);
            // This applies the same filter as GetExpressTranslatorFiles, but against the
            // extensions sub-folder.
            string uiConnectorDirectory = Path.Combine(projectDirectory, ExpressTranslatorConsts.EXTENSIONS_SUB_DIRECTORY);

            var connectorPaths = this.mWorkspaceIndexService.GetAllFiles()
                .Where(f => Path.GetDirectoryName(f.Path).Equals(uiConnectorDirectory, StringComparison.OrdinalIgnoreCase))
                .Select(f => f.Path);

            return connectorPaths;
        }

        public string GetMetaDataFile(string codeFile)
        {
            if (string.IsNullOrEmpty(codeFile)) throw new ArgumentNullException(nameof(codeFile));

            string metadataFile = codeFile + ExpressTranslatorConsts.CODE_METADATA_EXTENSION;
            if (this.mFileService.FileExists(metadataFile))
            {
                return metadataFile;
            }

            return null;
        }
    }
}
