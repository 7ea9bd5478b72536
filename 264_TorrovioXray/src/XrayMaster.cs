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
