/*
 * Locates and reads the interaction configuration of the open project. The file path on disk is
 * built from the folder of the project file reported by the metadata service. The XML text, by
 * contrast, is fetched from the project content service using only the bare file name, so the two
 * lookups use different sources.
 */
namespace Torrovio.Core.Services
{
    using RaltaRix;
    using RaltaRix.Services;
    using global::RaltaRix.Utils.Extensions;
    using Torrovio.Shared;

    /// <summary>
    /// Definition for the Interaction Manager Service.
    /// </summary>
    [Service(typeof(IInteractionManagerService), ServiceType.Global, SupportedContainers.RuntimeBuilderContainer | SupportedContainers.StandardComponentClassLoadContainer | SupportedContainers.RuntimeContainer | SupportedContainers.Designer | SupportedContainers.Studio)]
    public class InteractionManagerService : IInteractionManagerService
    {
        private const string INTERACTION_CONFIGURATION_FILE = "Interaction.xml";

        private readonly IProjectMetadataService mProjectMetadataService;

        private readonly Torrovio.Shared.IFileService mFileService;
        private readonly IProjectContentService mProjectContentService;

        public InteractionManagerService(IProjectMetadataService projectMetadataService, Torrovio.Shared.IFileService fileService, IProjectContentService projectContentService)
        {
            mProjectMetadataService = projectMetadataService;
            mFileService = fileService;
            mProjectContentService = projectContentService;
        }

        public string GetInteractionConfigurationFile()
        {
            // With no project open there is no folder to place the file in, so null is returned
            // instead of a path.
            if (string.IsNullOrEmpty(mProjectMetadataService.ProjectPath))
            {
                return null;
            }

            string projectFolder = mFileService.GetDirectoryName(this.mProjectMetadataService.ProjectPath);
            return mFileService.CombinePaths(projectFolder, INTERACTION_CONFIGURATION_FILE);
        }

        public bool InteractionConfigurationExists()
        {
            string configurationFile = GetInteractionConfigurationFile();
            if (string.IsNullOrEmpty(configurationFile))
            {
                return false;
            }

            // Returns false both when no project is open and when the computed file does not
            // exist.
            return mFileService.FileExists(configurationFile);
        }

        public string GetInteractionConfigurationXml()
        {
            if (mProjectContentService.TryGetContent(INTERACTION_CONFIGURATION_FILE, out string xmlContent))
            {
                return xmlContent;
            }

            // An empty string, not null, signals that the content service holds no entry with that
            // name.
            return string.Empty;
        }
    }
}
