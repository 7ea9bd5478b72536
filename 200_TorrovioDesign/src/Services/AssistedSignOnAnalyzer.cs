using System.Linq;
using System.Xml.Linq;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Whether an application signs on with assisted sign-on: its adapter holds credentials (<c>Adapter.Credentials</c>),
    /// which its design file keeps as the items of its <c>Credentials</c> property.
    /// </summary>
    [Service(typeof(IAssistedSignOnAnalyzer), ServiceType.Global, SupportedContainers.Studio | SupportedContainers.Designer)]
    public class AssistedSignOnAnalyzer : IAssistedSignOnAnalyzer
    {
        private const string CREDENTIALS = "Credentials";

        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IFileService mFileService;

        public AssistedSignOnAnalyzer(IWorkspaceIndexService workspaceIndexService, IFileService fileService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mFileService = fileService;
        }

        public bool IsAsoEnabled(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(id);
            if (fileInfo == null || !mFileService.FileExists(fileInfo.Path))
            {
                return false;
            }

            return XDocument.Parse(mFileService.ReadAllText(fileInfo.Path)).Descendants(CREDENTIALS).Any(credentials => credentials.HasElements);
        }
    }
}
