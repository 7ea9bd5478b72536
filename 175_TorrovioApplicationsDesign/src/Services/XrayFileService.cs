/*
 * Lists the Xray files available to the current project: every file in the _xray_ folder next to
 * the project file, plus the .xrayTad files under EnvironmentProperties.ApplicationPath. Both
 * sources are read only when that project folder exists; otherwise the result is an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaRix;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Implementation of <see cref="IXrayFileService"/>
    /// </summary>
    [Service(typeof(IXrayFileService), ServiceType.ProcessLocalMasterScope)]
    public class XrayFileService : IXrayFileService
    {
        private readonly IFileService mFileService;
        private readonly IProjectInformationService mProjectInfoService;
        private readonly IDirectoryService mDirectoryService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileService"></param>
        /// <param name="projectInformationService"></param>
        /// <param name="directoryService"></param>
        public XrayFileService(IFileService fileService,
                               IProjectInformationService projectInformationService,
                               IDirectoryService directoryService)
        {
            this.mFileService = fileService;
            this.mProjectInfoService = projectInformationService;
            this.mDirectoryService = directoryService;
        }

        /// <summary>
        /// Returns the list of project specific xray db.
        /// </summary>
        /// <returns>The list of xray db present in Xray project and application folder.</returns>
        public IEnumerable<string> GetXrayFilePaths()
        {
            IEnumerable<string> xrayFiles = new List<string>();
            // ProjectPath is treated as a file path, so the _xray_ folder is looked for in that
            // file's directory.
            string directory = Path.GetDirectoryName(this.mProjectInfoService.ProjectPath);

            string xrayProjectDirectory = this.mFileService.CombinePaths(directory, "_xray_");
            if (this.mDirectoryService.DirectoryExists(xrayProjectDirectory))
            {
                var projectXrayFiles = this.mDirectoryService.GetFiles(xrayProjectDirectory, false);
                // Files at the application level are included only when the project's _xray_
                // folder exists; they are never returned on their own.
                var applicationXrayFiles = this.mDirectoryService.GetFilesInDirectory(EnvironmentProperties.ApplicationPath, "*.xrayTad");
                // Concat is lazy, so the two listings are joined only when the caller enumerates
                // the result, with the project files first.
                xrayFiles = projectXrayFiles.Concat(applicationXrayFiles);
            }

            // The result is never null; a missing folder gives an empty list.
            return xrayFiles;
        }
    }
}
