/*
 * Lists the files and folders of the project being upgraded by delegating to the directory
 * service, defaulting to the project directory held by the upgrade info service when no folder is
 * given. The overloads that take a folder reject null, empty or whitespace names before
 * delegating. File listings differ only in the flag passed to GetFiles: the project-wide and
 * folder listings pass true, and GetImmediateFolderFiles passes false.
 * GetDesignComponentProjectFiles narrows the project-wide listing to the six extensions checked
 * below, and ProductVersion is read straight from the application information service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IProjectHelper))]
    public class ProjectHelper : IProjectHelper
    {
        private readonly IUpgradeInfoService mUpgradeInfoService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IApplicationInformation mApplicationInformationService;

        public ProjectHelper(IUpgradeInfoService upgradeInfoService, IDirectoryService directoryService,
            IApplicationInformation applicationInformationService)
        {
            mUpgradeInfoService = upgradeInfoService;
            mDirectoryService = directoryService;
            mApplicationInformationService = applicationInformationService;
        }

        public Version ProductVersion
        {
            get { return mApplicationInformationService.ProductVersion; }
        }

        public IEnumerable<string> GetProjectFiles()
        {
            // The project directory comes from the upgrade info service, so this gives the
            // intended folder only after that service has been initialized; UpgradeController does
            // this before any step runs.
            return mDirectoryService.GetFiles(mUpgradeInfoService.ProjectDirectory, true);
        }

        public IEnumerable<string> GetProjectFiles(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                throw new ArgumentNullException(nameof(folderName));
            }

            return mDirectoryService.GetFiles(folderName, true);
        }

        public IEnumerable<string> GetImmediateFolderFiles(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                throw new ArgumentNullException(nameof(folderName));
            }

            return mDirectoryService.GetFiles(folderName, false);
        }

        public IEnumerable<string> GetProjectFolders()
        {
            return mDirectoryService.GetDirectoriesInDirectory(mUpgradeInfoService.ProjectDirectory);
        }

        public IEnumerable<string> GetProjectFolders(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                throw new ArgumentNullException(nameof(folderName));
            }

            return mDirectoryService.GetDirectoriesInDirectory(folderName);
        }

        public IEnumerable<string> GetDesignComponentProjectFiles()
        {
            var files = GetProjectFiles();
            var designComponentFileNames = new List<string>();
            foreach (var file in files)
            {
                // GetExtension keeps the leading dot, e.g. "Main.pAutomation" gives
                // ".pAutomation", which matches the constant even when written ".PAUTOMATION"; a
                // file with no extension gives an empty string and matches none.
                var fileExtension = System.IO.Path.GetExtension(file);
                if (fileExtension.Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase) ||
                    fileExtension.Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase) ||
                    fileExtension.Equals(UpgradeConsts.TORROVIO_WINFORM_EXTENSION, StringComparison.OrdinalIgnoreCase) ||
                    fileExtension.Equals(UpgradeConsts.TORROVIO_APPLICATION_EXTENSION, StringComparison.OrdinalIgnoreCase) ||
                    fileExtension.Equals(UpgradeConsts.TORROVIO_TEXT_APPLICATION_EXTENSION, StringComparison.OrdinalIgnoreCase) ||
                    fileExtension.Equals(UpgradeConsts.LEGACY_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    designComponentFileNames.Add(file);
                }
            }

            // The list is built eagerly, so later changes on disk are not reflected, and its order
            // follows the directory service's enumeration.
            return designComponentFileNames;
        }
    }
}
