/*
 * Reads message manifest JSON through the project content service and returns null whenever a path
 * or the file cannot be found. The project manifest is read by bare file name. A scoped manifest
 * is read from the same file name placed in the directory of the container's resolved path.
 */
using Torrovio.RaltaRix;
using Torrovio.Core.Services;
using Torrovio.Shared;
using System.IO;

namespace Torrovio.Runtime.Core.MessageManifest
{
    [Service(typeof(IMessageManifestContentService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Designer)]
    public class MessageManifestContentService : IMessageManifestContentService
    {
        private readonly IProjectContentService mProjectContentService;

        public MessageManifestContentService(IProjectContentService projectContentService)
        {
            mProjectContentService = projectContentService;
        }

        public string GetMessageManifestJson()
        {
            if (mProjectContentService.TryGetContent(MessageManifestConsts.DEPLOYMENT_FILE_NAME, out string content))
            {
                return content;
            }
            return null;
        }

        public string GetScopedMessageManifestJson(string containerId)
        {
            // Null and empty ids both raise ArgumentNullException.
            if (string.IsNullOrEmpty(containerId))
            {
                throw new System.ArgumentNullException(nameof(containerId));
            }

            if (mProjectContentService.TryGetPathById(containerId, out string containerPath))
            {
                // For a containerPath of dir/flow.x the directory is dir, so the lookup reads dir
                // combined with the manifest file name. A path with no directory part gives an
                // empty string, and the method returns null.
                string automationDir = Path.GetDirectoryName(containerPath);
                if (!string.IsNullOrEmpty(automationDir))
                {
                    string manifestPath = Path.Combine(automationDir, MessageManifestConsts.DEPLOYMENT_FILE_NAME);
                    if (mProjectContentService.TryGetContent(manifestPath, out string jsonContent))
                    {
                        return jsonContent;
                    }
                }
            }
            return null;
        }
    }
}
