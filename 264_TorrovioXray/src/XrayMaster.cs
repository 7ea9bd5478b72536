using System.Collections.Generic;
using System.Linq;
using RaltaRix.Services;
using RaltaRix.Utils;

namespace Torrovio.Xray
{
    /// <summary>
    /// An Xray master file of an application, reached through the project Xray content bridge.
    /// </summary>
    public class XrayMaster
    {
        private XrayMaster(IProjectXrayContentBridgeService xrayContentService, string fileName)
        {
            XrayContentService = xrayContentService;
            FileName = fileName;
        }

        /// <summary>
        /// Gets the content bridge the master file is read and written through.
        /// </summary>
        public IProjectXrayContentBridgeService XrayContentService { get; }

        /// <summary>
        /// Gets the path of the master file.
        /// </summary>
        public string FileName { get; }

        /// <summary>
        /// Gets the path of the configuration file: the master's folder and Xray guid (the file name up to
        /// its first dot) with the configuration file extension.
        /// </summary>
        public string ConfigurationFile
        {
            get
            {
                int folderLength = FileName.LastIndexOfAny(new[] { '\\', '/' }) + 1;
                string name = FileName.Substring(folderLength);
                int dotIndex = name.IndexOf('.');
                string xrayGuid = dotIndex == -1 ? name : name.Substring(0, dotIndex);
                return FileName.Substring(0, folderLength) + xrayGuid + "." + XrayFileHelper.XRAY_CONFIG_FILE_EXTENSION;
            }
        }

        /// <summary>
        /// Gets the Xray guid: the master file name up to its first dot.
        /// </summary>
        public string XrayGuid
        {
            get
            {
                string name = XrayIdentifier;
                int dotIndex = name.IndexOf('.');
                return dotIndex == -1 ? name : name.Substring(0, dotIndex);
            }
        }

        /// <summary>
        /// Gets the master file name without its extension: the Xray guid and the process name ("guid.process").
        /// </summary>
        public string XrayIdentifier
        {
            get
            {
                string name = FileName.Substring(FileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
                string extension = "." + XrayFileHelper.XRAY_MASTER_FILE_EXTENSION;
                return name.EndsWith(extension, System.StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - extension.Length) : name;
            }
        }

        /// <summary>
        /// Gets the process name of the master: its identifier after the Xray guid.
        /// </summary>
        public string XrayShortIdentifier
        {
            get
            {
                string identifier = XrayIdentifier;
                int dotIndex = identifier.IndexOf('.');
                return dotIndex == -1 ? identifier : identifier.Substring(dotIndex + 1);
            }
        }

        /// <summary>
        /// Gets the path of the (compressed) ghost database the master's controls are identified by.
        /// </summary>
        public string ObjectIdentificationDatabaseFile
        {
            get { return GetXrayFile(XrayFileHelper.XRAY_DATABASE_FILE_EXTENSION); }
        }

        /// <summary>
        /// Gets the path of the ghost database written while the application runs, before it is promoted.
        /// </summary>
        public string StagingObjectIdentificationDatabaseFile
        {
            get { return GetXrayFile(XrayFileHelper.XRAY_STAGING_FILE_EXTENSION); }
        }

        /// <summary>
        /// Gets the path of the type attribute dictionary.
        /// </summary>
        public string TypeAttributeDictionaryFile
        {
            get { return GetXrayFile(XrayFileHelper.XRAY_TAD_FILE_EXTENSION); }
        }

        /// <summary>
        /// Makes the staging ghost database the master's database: its content is written compressed over the
        /// database, and the staging file is deleted. Without a staging file nothing changes.
        /// </summary>
        public void PromoteStagingToMaster()
        {
            string stagingFile = StagingObjectIdentificationDatabaseFile;
            if (!XrayContentService.RelativeFileExists(stagingFile))
                return;
            XrayContentService.SetCompressedContent(ObjectIdentificationDatabaseFile, XrayContentService.GetContent(stagingFile));
            XrayContentService.DeleteContent(stagingFile);
        }

        /// <summary>
        /// Creates the Xray folder of the project when it is missing and create is true.
        /// </summary>
        /// <returns>Whether the folder exists.</returns>
        public static bool CreateXrayPath(IProjectXrayContentBridgeService xrayContentService, bool create)
        {
            if (create)
                XrayFileHelper.CreateXrayFolderIfNotExist(xrayContentService);
            return xrayContentService.RelativePathExists(XrayFileHelper.XRAY_FOLDER_NAME);
        }

        /// <summary>
        /// Gets the master files in the Xray folder of the project.
        /// </summary>
        public static List<string> GetAllXrayMasterFiles(IProjectXrayContentBridgeService xrayContentService)
        {
            if (!xrayContentService.RelativePathExists(XrayFileHelper.XRAY_FOLDER_NAME))
                return new List<string>();
            return xrayContentService.GetContentFileNames(XrayFileHelper.XRAY_FOLDER_NAME)
                .Where(file => file.EndsWith("." + XrayFileHelper.XRAY_MASTER_FILE_EXTENSION, System.StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// The path of the master's file with the given extension: the master's folder and Xray guid.
        /// </summary>
        private string GetXrayFile(string extension)
        {
            int folderLength = FileName.LastIndexOfAny(new[] { '\\', '/' }) + 1;
            return FileName.Substring(0, folderLength) + XrayGuid + "." + extension;
        }

        /// <summary>
        /// Opens the Xray master of a component (the process name after the Xray guid in the master's file name), or
        /// creates it when there is none and create is true: in design its file is written now, at runtime its
        /// creation is delayed (the master is returned, nothing is written).
        /// </summary>
        public static XrayMaster OpenOrCreateByComponentId(string componentId, IProjectXrayContentBridgeService xrayContentService, bool inDesign, bool create, out XrayFileSearchResult fileSearchResult)
        {
            fileSearchResult = XrayFileSearchResult.FilesNotFoundOrCreated;
            if (xrayContentService == null || string.IsNullOrEmpty(componentId))
                return null;

            foreach (string file in GetAllXrayMasterFiles(xrayContentService))
            {
                var master = new XrayMaster(xrayContentService, file);
                if (string.Equals(master.XrayShortIdentifier, componentId, System.StringComparison.OrdinalIgnoreCase))
                {
                    fileSearchResult = XrayFileSearchResult.FilesFound;
                    return master;
                }
            }

            if (!create)
                return null;

            var created = new XrayMaster(xrayContentService, XrayFileHelper.XRAY_FOLDER_NAME + "\\" + System.Guid.NewGuid().ToString("N") + "." + componentId + "." + XrayFileHelper.XRAY_MASTER_FILE_EXTENSION);
            if (!inDesign)
            {
                fileSearchResult = XrayFileSearchResult.FileCreationDelayed;
                return created;
            }

            CreateXrayPath(xrayContentService, true);
            xrayContentService.SetContent(created.FileName, string.Empty);
            fileSearchResult = XrayFileSearchResult.FilesCreated;
            return created;
        }

        /// <summary>
        /// Opens an Xray master file.
        /// </summary>
        /// <param name="xrayContentService">The project Xray content bridge service.</param>
        /// <param name="fileName">The path of the master file.</param>
        /// <param name="create">True to return a master for a file that does not exist yet.</param>
        /// <returns>The master, or null if there is no such file (and create is false).</returns>
        public static XrayMaster Open(IProjectXrayContentBridgeService xrayContentService, string fileName, bool create)
        {
            if (xrayContentService == null || string.IsNullOrEmpty(fileName))
                return null;
            if (!create && !xrayContentService.RelativeFileExists(fileName))
                return null;
            return new XrayMaster(xrayContentService, fileName);
        }
    }
}
