using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using RaltaRix.Interactions.Robotics;
using RaltaRix.Server.Client.Dialogs;
using RaltaRix.Server.Client.Entities;
using RaltaRix.Server.Clients;
using Torrovio.Deployment;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;

namespace RaltaRix.Server
{
    /// <summary>
    /// The packages the Robot Manager assigns to this runtime, through the server connection's endpoints: the assignments
    /// (<see cref="RoboticsApiHelper"/>) and each assigned package's binary by its id and version, downloaded (when
    /// the copy here is not the server's) to &lt;download directory&gt;/&lt;package id&gt;/&lt;version&gt;/&lt;package name&gt;.torrovio.
    /// </summary>
    [Service(typeof(IClientPackageRepositoryService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class ClientPackageRepositoryService : IClientPackageRepositoryService
    {
        private readonly IWebCacheService mWebCacheService;
        private readonly IRuntimeConfigService mRuntimeConfigService;
        private readonly IConnectionManagerService mConnection;

        public ClientPackageRepositoryService(IWebCacheService webCacheService, IRuntimeConfigService runtimeConfigService, IConnectionManagerService connection)
        {
            mWebCacheService = webCacheService;
            mRuntimeConfigService = runtimeConfigService;
            mConnection = connection;
        }

        private static string BaseUrl => RaltaRixServerHelper.GetAuthenticationServerUrl();

        public bool GetUserPackage(IPackageAssignment packageAssignment, out string packageFileName)
        {
            return GetUserPackage(mRuntimeConfigService.GetPackageDownloadBaseDirectory(), packageAssignment, out packageFileName);
        }

        public bool GetUserPackage(string downloadDirectory, IPackageAssignment assignment, out string packageFileName)
        {
            packageFileName = Path.Combine(downloadDirectory, assignment.PackageId, assignment.VersionString, assignment.PackageName + DeploymentConsts.PACKAGE_EXTENSION);
            Directory.CreateDirectory(Path.GetDirectoryName(packageFileName));
            string url = RobotManagerEndpointHelper.GetEndpoint(BaseUrl, RobotManagerEndpointHelper.EndpointNames.PACKAGE_BINARY_GET)
                .Replace("{packageId}", assignment.PackageId).Replace("{packageVersion}", assignment.VersionString);
            return mWebCacheService.DownloadFileIfNeeded(ServerType.RobotManager, packageFileName, url, RESTClient.ContentTypes.BIN, null, out _);
        }

        public bool VerifyUserPackage(string assignmentJson, out string packageFileName, out IPackageAssignment packageAssignment)
        {
            packageAssignment = JsonConvert.DeserializeObject<PackageAssignmentRobotManager>(assignmentJson);
            return GetUserPackage(packageAssignment, out packageFileName);
        }

        public IPackageAssignment GetPackageToRun()
        {
            return PickPackageToRun(GetAssignedPackages(out bool offline), offline);
        }

        public IPackageAssignment PickPackageToRun(IList<IPackageAssignment> packageAssignments, bool offline)
        {
            if (packageAssignments.Count < 2)
            {
                return packageAssignments.FirstOrDefault();
            }

            using (var dialog = new PackageSelectionDialog(packageAssignments, offline))
            {
                return dialog.ShowDialog() == DialogResult.OK ? dialog.PackageAssignment : null;
            }
        }

        public IList<IPackageAssignment> GetAssignedPackages(out bool offline)
        {
            var assignments = RoboticsApiHelper.GetPackageAssignment(BaseUrl, mConnection.GetAuthenticatedHttpConfiguration(), out _);
            offline = assignments == null;
            return assignments ?? new List<IPackageAssignment>();
        }

        public IPackageAssignment CreatePackageAssignment(ServerType server)
        {
            return new PackageAssignment { Server = server };
        }

        public void CleanupCachedPackageFiles(IList<IPackageAssignment> assignmentList)
        {
            // the downloaded versions that no assignment names
            string directory = mRuntimeConfigService.GetPackageDownloadBaseDirectory();
            foreach (string version in Directory.GetDirectories(directory).SelectMany(Directory.GetDirectories)
                .Where(v => !assignmentList.Any(a => v == Path.Combine(directory, a.PackageId, a.VersionString))).ToList())
            {
                Directory.Delete(version, true);
            }
        }
    }
}
