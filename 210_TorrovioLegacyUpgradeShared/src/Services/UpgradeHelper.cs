/*
 * Collects the assembly names the upgrade accepts and edits a project's XML so that it references
 * one of them. Three listings scan a folder for dll files through the directory service and keep
 * each file name, without its extension, in a HashSet, which drops repeats. The install folder
 * feeds the RaltaRix/Torrovio list and the all-valid list, and the public assemblies folder feeds
 * the third. The common GAC list comes instead from a text resource embedded in this assembly.
 * Nothing is cached, so every call scans again.
 */
using System.Reflection;
using System.IO;
using System.Xml.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IUpgradeHelper), ServiceType.Transient)]
    public class UpgradeHelper : IUpgradeHelper
    {
        private readonly IDirectoryService mDirectoryService;
        private readonly IKnownFolderService mKnownFolderService;

        public UpgradeHelper(IDirectoryService directoryService, IKnownFolderService knownFolderService)
        {
            mDirectoryService = directoryService;
            mKnownFolderService = knownFolderService;
        }

        /// <summary>
        /// Appends an assembly child under the first descendant whose local name is the assembly
        /// reference node name, so namespaces are ignored when matching. The root itself is never
        /// matched, because Descendants excludes it. When no such node exists it returns false and
        /// changes nothing, and the ref parameter is never reassigned.
        /// </summary>
        public bool AddAssemblyReference(ref XElement rootNode, string assemblyName)
        {
            if (rootNode == null)
            {
                throw new ArgumentNullException(nameof(rootNode));
            }

            if (string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentNullException(nameof(assemblyName));
            }

            XElement elementRefNode = rootNode.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_REF_NODE);

            if (elementRefNode == null)
            {
                return false;
            }

            var refNode = new XElement(DesignCompXmlConsts.ASSEMBLY_NODE);
            refNode.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, assemblyName);
            elementRefNode.Add(refNode);
            return true;
        }

        public IEnumerable<string> GetValidRaltaRixTorrovioAssemblies()
        {
            string searchPath = mKnownFolderService.InstallFolder;
            var ret = new HashSet<string>();

            var files = mDirectoryService.GetFiles(searchPath, "*.dll", true);

            foreach (string file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);

                // The prefix test ignores case, but the HashSet uses the default case-sensitive
                // comparer, so names that differ only in case are both kept. Example:
                // 'RaltaRix.Adapters.dll' yields 'RaltaRix.Adapters', and 'Newtonsoft.Json.dll' is
                // skipped.
                if (name.StartsWith("RaltaRix", StringComparison.OrdinalIgnoreCase) ||
                    name.StartsWith("Torrovio", StringComparison.OrdinalIgnoreCase))
                {
                    ret.Add(name);
                }
            }

            return ret;
        }

        public IEnumerable<string> GetAllValidAssemblies()
        {
            // These framework and core names are always present, even when the install folder
            // holds no matching dll.
            var ret = new HashSet<string>
            {
                "mscorlib", "System", "System.Core", "System.Data",
                "System.Design", "System.Drawing", "System.Windows.Forms",
                "System.Xml", "Microsoft.CSharp",
                "RaltaRix", "RaltaRix.Adapters", "RaltaRix.Adapters.Virtual",
                "RaltaRix.ExpressTranslators", "Torrovio.Remoting"
            };

            string searchPath = mKnownFolderService.InstallFolder;

            var files = mDirectoryService.GetFiles(searchPath, "*.dll", true);

            foreach (string file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                ret.Add(name);
            }

            return ret;
        }

        public IEnumerable<string> GetPublicAssemblies()
        {
            var ret = new HashSet<string>();

            string searchPath = mKnownFolderService.PublicAssembliesFolder;

            var files = mDirectoryService.GetFiles(searchPath, "*.dll", true);

            foreach (string file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file);
                ret.Add(name);
            }

            return ret;
        }

        /// <summary>
        /// The resource must be embedded under this exact name. Keys compare case-insensitively.
        /// </summary>
        public Dictionary<string, string> GetCommonGacAssemblies()
        {
            var ret = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            const string RESOURCE = "Torrovio.LegacyUpgrade.Shared.CommonGAC.txt";

            string gacList;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(RESOURCE))
            {
                using (var reader = new StreamReader(stream))
                {
                    gacList = reader.ReadToEnd();
                }
            }

            // The split uses the platform newline and drops empty entries, so blank lines are
            // skipped.
            string[] gacLines = gacList.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string gacLine in gacLines)
            {
                // The key is the text before the first comma and the value is the whole line; for
                // example, 'Some.Lib, Culture=neutral' maps 'Some.Lib' to that full line. Two
                // lines that share a first field make Add throw.
                ret.Add(gacLine.Split(',')[0], gacLine);
            }

            return ret;
        }
    }
}
