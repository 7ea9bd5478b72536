/*
 * Creates a new code item inside the open studio project. It makes sure the target sub-folder
 * exists and is registered with the project, then asks the project item creator to add the code
 * file. Optional metadata files are written next to the design file as dependents, the source is
 * saved, and the result can be opened in a designer. Every later step writes to the path returned
 * by AddFile, not the requested .cs path, and that path is what the caller gets back. The service
 * is registered as transient, so each resolution gets a fresh instance.
 */
namespace Torrovio.ExpressTranslators.Design
{
    using Torrovio.Core.ComponentServices;
    using global::RaltaRix.ExpressTranslators.Design.Services;
    using Torrovio.RaltaRix;
    using Torrovio.Studio.Shared;
    using Torrovio.Shared;
    using System;
    using System.IO;
    using global::RaltaRix.Adapters.ExpressTranslators;

    [Service(typeof(IExpressProjectItemCreator), ServiceType.Transient, SupportedContainers.Studio)]
    public class ExpressProjectItemCreator : IExpressProjectItemCreator
    {
        private readonly IProjectItemCreator mProjectItemCreator;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IDirectoryService mDirectoryService;

        public ExpressProjectItemCreator(
            IProjectItemCreator projectItemCreator,
            IProjectInformationService projectInformationService,
            IPersistenceService persistenceService,
            IDesignerIndexService designerIndexService,
            IWorkspaceIndexService workspaceIndexService,
            IDirectoryService directoryService)
        {
            this.mProjectItemCreator = projectItemCreator;
            this.mProjectInformationService = projectInformationService;
            this.mPersistenceService = persistenceService;
            this.mDesignerIndexService = designerIndexService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mDirectoryService = directoryService;
        }

        public string CreateProjectItem(string itemName, string projectSubDirectory, string sourceCode, string metadataJson, string designMetadataJson, bool openDesigner)
        {
            // Only the two metadata arguments may be null or empty; an empty metadata string means
            // that dependent file is skipped.
            if (string.IsNullOrEmpty(itemName)) throw new ArgumentNullException(nameof(itemName));
            if (string.IsNullOrEmpty(projectSubDirectory)) throw new ArgumentNullException(nameof(projectSubDirectory));
            if (string.IsNullOrEmpty(sourceCode)) throw new ArgumentNullException(nameof(sourceCode));

            // The destination is relative to the folder holding the project file. For example, a
            // project file in C:\Work\App with sub-directory Connectors gives
            // C:\Work\App\Connectors.
            string studioProjectDirectory = Path.GetDirectoryName(this.mProjectInformationService.ProjectPath);
            var destinationDirectory = Path.Combine(studioProjectDirectory, projectSubDirectory);
            if (!this.mDirectoryService.DirectoryExists(destinationDirectory))
            {
                // A new folder is both created on disk and added to the project; an existing
                // folder is left as it is.
                this.mDirectoryService.CreateDirectory(destinationDirectory);
                this.mProjectItemCreator.AddFolder(destinationDirectory);
            }

            var codeFilePath = Path.Combine(destinationDirectory, itemName + ".cs");
            // AddFile reports the path it actually created through designFilePath. A false result
            // aborts before any file content is written.
            if (!this.mProjectItemCreator.AddFile("6000", codeFilePath, out var designFilePath)) 
            { 
                throw (new ApplicationException("Failed to create UI Connector file: '" + codeFilePath  + "'"));
            }
            
            if (!string.IsNullOrEmpty(metadataJson))
            {
                var metadataPath = designFilePath + ExpressTranslatorConsts.CODE_METADATA_EXTENSION;
                this.mPersistenceService.Save(metadataPath, metadataJson);
                this.mProjectItemCreator.AddDependentFile(designFilePath, metadataPath);
            }

            if (!string.IsNullOrEmpty(designMetadataJson))
            {
                var designMetadataPath = designFilePath + ExpressTranslatorConsts.CODE_DESIGN_METADATA_EXTENSION;
                this.mPersistenceService.Save(designMetadataPath, designMetadataJson);
                this.mProjectItemCreator.AddDependentFile(designFilePath, designMetadataPath);
            }

            // The source is saved only after the metadata files have been written and registered
            // as dependents.
            this.mPersistenceService.Save(designFilePath, sourceCode);

            if (openDesigner)
            {
                var file = this.mWorkspaceIndexService.GetFile(designFilePath);
                this.mDesignerIndexService.OpenDesigner(file.Id, true);
            }

            return designFilePath;
        }
    }
}
