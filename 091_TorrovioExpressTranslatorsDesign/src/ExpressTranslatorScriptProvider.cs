/*
 * Script provider that claims the code files in a project's UI connectors and extensions
 * sub-folders. A script id is the folder's id prefix plus the file name without its extension, and
 * GetSource reverses that mapping to rebuild the path under the project folder and load the file.
 * GetAllScriptInformation gathers every code file in those two folders from the workspace index
 * and can cache the resulting list. The property overrides tell the base provider that these
 * scripts modify members, get no deployment syntax and are not tied to a component.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.Core;
using Torrovio.Design.Models;
using RaltaRix.Adapters.ExpressTranslators;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Scripting.Design.ScriptProviders;
using Torrovio.Scripting.Design.Services;

namespace Torrovio.ExpressTranslators.Design
{
    [Service(typeof(IExpressTranslatorScriptProvider), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ExpressTranslatorScriptProvider : BaseScriptProvider, IExpressTranslatorScriptProvider
    {
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileService mFileService;
        private readonly IFileSupportService mFileSupportService;
        /// <summary>
        /// Holds the result of the last full scan. It is rebuilt on every call to
        /// GetAllScriptInformation unless useCache is true.
        /// </summary>
        private IEnumerable<ScriptInfo> mScriptInfos;

        public ExpressTranslatorScriptProvider(
            IScriptProviderManager scriptProviderManager,
            IProjectInformationService projectInformationService,
            IPersistenceService persistenceService,
            IWorkspaceIndexService workspaceIndexService,
            IFileService fileService,
            IFileSupportService fileSupportService) : base(scriptProviderManager)
        {
            this.mProjectInformationService = projectInformationService;
            this.mPersistenceService = persistenceService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mFileService = fileService;
            this.mFileSupportService = fileSupportService;
        }

        public override bool ModifiesMembers => true;

        public override bool AddDeploymentSyntax => false;

        public override bool IsAssociatedWithComponent => false;

        public override bool OwnsScript(string scriptId)
        {
            if (string.IsNullOrEmpty(scriptId)) throw new ArgumentNullException(nameof(scriptId));

            // Ids are matched by prefix ignoring case, so either prefix in any casing is owned.
            return
                scriptId.StartsWith(ExpressTranslatorConsts.UI_CONNECTOR_ID_PREFIX, StringComparison.OrdinalIgnoreCase) ||
                scriptId.StartsWith(ExpressTranslatorConsts.EXTENSION_ID_PREFIX, StringComparison.OrdinalIgnoreCase);
        }

        public override bool OwnsScriptFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentNullException(nameof(filePath));

            // Only the end of the containing folder path is checked. Any folder whose name ends
            // like the connectors or extensions sub-directory matches, wherever it lives, unlike
            // GetAllScriptInformation, which requires the project's own folders.
            var folderPath = Path.GetDirectoryName(filePath);
            return folderPath.EndsWith(ExpressTranslatorConsts.UI_CONNECTORS_SUB_DIRECTORY, StringComparison.OrdinalIgnoreCase) ||
                folderPath.EndsWith(ExpressTranslatorConsts.EXTENSIONS_SUB_DIRECTORY, StringComparison.OrdinalIgnoreCase);
        }

        public override string GetScriptId(string scriptFilePath)
        {
            if (string.IsNullOrEmpty(scriptFilePath)) throw new ArgumentNullException(nameof(scriptFilePath));

            var folderPath = Path.GetDirectoryName(scriptFilePath);
            // The connectors check runs first. A path accepted by OwnsScriptFile always gets an id
            // here, and any other folder reaches the exception below. For example, Foo.cs in a
            // connectors folder gets the connector prefix followed by Foo.
            if (folderPath.EndsWith(ExpressTranslatorConsts.UI_CONNECTORS_SUB_DIRECTORY, StringComparison.OrdinalIgnoreCase))
            {
                return ExpressTranslatorConsts.UI_CONNECTOR_ID_PREFIX + Path.GetFileNameWithoutExtension(scriptFilePath);
            }
            else if (folderPath.EndsWith(ExpressTranslatorConsts.EXTENSIONS_SUB_DIRECTORY, StringComparison.OrdinalIgnoreCase))
            {
                return ExpressTranslatorConsts.EXTENSION_ID_PREFIX + Path.GetFileNameWithoutExtension(scriptFilePath);
            }
            throw (new ApplicationException($"Script is not supported by {nameof(ExpressTranslatorScriptProvider)}.  File: '{scriptFilePath}'"));
        }

        public override string GetSource(string scriptId)
        {
            if (string.IsNullOrEmpty(scriptId)) throw new ArgumentNullException(nameof(scriptId));

            string subDirectory;
            string fileName;
            if (scriptId.StartsWith(ExpressTranslatorConsts.UI_CONNECTOR_ID_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                subDirectory = ExpressTranslatorConsts.UI_CONNECTORS_SUB_DIRECTORY;
                // Stripping the prefix leaves the file name, which is rebuilt as the project
                // folder, the sub-directory and name.cs. Ids with a differently cased prefix still
                // map, because only the prefix's length is removed.
                fileName = scriptId.Remove(0, ExpressTranslatorConsts.UI_CONNECTOR_ID_PREFIX.Length);
            }
            else if (scriptId.StartsWith(ExpressTranslatorConsts.EXTENSION_ID_PREFIX, StringComparison.OrdinalIgnoreCase))
            {
                subDirectory = ExpressTranslatorConsts.EXTENSIONS_SUB_DIRECTORY;
                fileName = scriptId.Remove(0, ExpressTranslatorConsts.EXTENSION_ID_PREFIX.Length);
            }
            else
            {
                throw (new ApplicationException("Script is not supported by ExpressTranslatorScriptProvider.  ScriptId: " + scriptId));
            }

            var studioProjectDirectory = Path.GetDirectoryName(this.mProjectInformationService.ProjectPath);
            var path = Path.Combine(studioProjectDirectory, Path.Combine(subDirectory, fileName + ".cs"));
            // A missing file raises an error carrying both the id and the resolved path, rather
            // than returning empty source.
            if (!this.mFileService.FileExists(path))
            {
                throw (new ApplicationException($"Could not get source for ScriptId: '{scriptId}'.  File does not exist: '{path}'"));
            }

            var source = this.mPersistenceService.Load(path);
            return source;
        }

        public override IEnumerable<ScriptInfo> GetAllScriptInformation(bool useCache = false)
        {
            // Without useCache the list is always rebuilt. With it, the stored list is reused only
            // after an earlier call has filled it.
            if (!useCache || mScriptInfos == null)
            {
                var studioProjectDirectory = Path.GetDirectoryName(this.mProjectInformationService.ProjectPath);
                var connectorDirectory = Path.Combine(studioProjectDirectory, ExpressTranslatorConsts.UI_CONNECTORS_SUB_DIRECTORY);
                var extensionDirectory = Path.Combine(studioProjectDirectory, ExpressTranslatorConsts.EXTENSIONS_SUB_DIRECTORY);

                var desiredFileInfos = this.mWorkspaceIndexService.GetAllFiles().Where(f =>
                    Path.GetDirectoryName(f.Path).Equals(connectorDirectory, StringComparison.OrdinalIgnoreCase) ||
                    Path.GetDirectoryName(f.Path).Equals(extensionDirectory, StringComparison.OrdinalIgnoreCase));

                var scriptInfos = new List<ScriptInfo>();
                foreach (var fileInfo in desiredFileInfos)
                {
                    // Only files the file support service classifies as code become scripts;
                    // anything else in these folders is skipped.
                    if (this.mFileSupportService.GetFileType(fileInfo.Path) != KnownFileType.Code)
                    {
                        continue;
                    }

                    var source = this.mPersistenceService.Load(fileInfo.Path);
                    // Each script carries its id, path and full source. The fourth argument is
                    // null, and the association flag comes from IsAssociatedWithComponent, so it
                    // is always false here.
                    var scriptInfo = new ScriptInfo(GetScriptId(fileInfo.Path), fileInfo.Path, source, null, this.IsAssociatedWithComponent, false);
                    scriptInfos.Add(scriptInfo);
                }

                this.mScriptInfos = scriptInfos;
            }

            return mScriptInfos;
        }
    }
}
