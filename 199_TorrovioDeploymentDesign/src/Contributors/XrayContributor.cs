/*
 * Packages X-Ray files from the project's _xray_ folder into a deployment as design-time-only
 * files. AddFiles reads each potential X-Ray owner to build include and exclude id lists from its
 * EnableXrayVision and XrayMasterNames settings. It then walks the matching files in an order that
 * puts each .xrayConfig before the .xrayDb.gz with the same base name. A Windows-adapter database
 * is trimmed to selected ghosts and their ancestors before packaging, and framework files named by
 * the configs are added last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.RaltaRix;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Deployment.Design.Contributors
{
    [Service(typeof(IXrayContributor), ServiceType.SingletonInstance, SupportedContainers.Studio)]
    public class XrayContributor : BaseContributor, IXrayContributor
    {
        private const string TORROVIO_ID = "TorrovioId";
        private const string ROOT_TORROVIO_ID = "1";
        private const string WINDOWS_ADAPTER = "WindowsAdapter";
        private const string XRAY_DB_EXTENSION = "xrayDb.gz";
        private const string HTML_FRAMEWORK = "HTML";
        private readonly IDIProvider mDiProvider;
        private readonly IFileService mFileService;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly ICompressionService mCompressionService;
        private readonly IProjectInformationService mProjectInfoService;
        private readonly ILogger mLogger;
        /// <summary>
        /// Working state for one database trim: both are replaced at the start of each trim and
        /// filled by TrimXrayDbObject.
        /// </summary>
        private List<string> mTorrovioIdsToBeDeployed;
        private JArray mXrayDbToBeDeployed;

        public XrayContributor(IDIProvider diProvider, IDeploymentContributorManager contributorManager, IFileService fileService, IDesignComponentHelperService designComponentHelperService, ICompressionService compressionService, IProjectInformationService projectInfoService, ILogger logger) : base(contributorManager)
        {
            mDiProvider = diProvider;
            mFileService = fileService;
            mDesignComponentHelperService = designComponentHelperService;
            mCompressionService = compressionService;
            mProjectInfoService = projectInfoService;
            mLogger = logger;
        }
        
        public override void AddFiles(IPackageCreator packageCreator, IDeploymentFileResolver deploymentFileResolver)
        {
            if (packageCreator == null)
            {
                throw new ArgumentNullException(nameof(packageCreator));
            }

            if (deploymentFileResolver == null)
            {
                throw new ArgumentNullException(nameof(deploymentFileResolver));
            }

            // With no potential owners there is nothing to package, and the method returns before
            // touching the file system.
            var xrayFileOwners = deploymentFileResolver.GetPotentialXrayFileOwners();
            if (!xrayFileOwners.Any())
            {
                return;
            }

            // The X-Ray folder is the _xray_ directory beside the project file; only X-Ray paths
            // starting with it are packaged below.
            var xrayFolder = Path.GetDirectoryName(mProjectInfoService.ProjectPath);
            var xrayPath = mFileService.CombinePaths(xrayFolder, "_xray_");
            var excludeGUIDS = new List<string>();
            
            var includeGUIDS = new List<string>();
            
            var xrayFilePaths = mDiProvider.TryGetInstance<IXrayFileService>()?.GetXrayFilePaths().ToArray() ?? Enumerable.Empty<string>();
            if (!xrayFilePaths.Any())
            {
                return;
            }

            foreach (var fileOwner in xrayFileOwners)
            {
                string xml = mFileService.ReadAllText(fileOwner.Path);
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(xml);
                // X-Ray vision counts as on only when the element's first attribute is exactly
                // "True"; a missing element or any other value leaves it off.
                XmlNodeList ndList = xDoc.GetElementsByTagName("EnableXrayVision");
                bool enableXrayVision = false;
                if (ndList.Count != 0)
                {
                    if (ndList[0].Attributes[0]?.Value == "True")
                    {
                        enableXrayVision = true;
                    }
                }

                // A single owner with vision off stops the whole method, so nothing is packaged.
                // With several owners, a disabled one instead feeds its names into the exclude
                // list.
                if (!enableXrayVision && xrayFileOwners.Count() == 1)
                {
                    return;
                }

                ndList = xDoc.GetElementsByTagName("XrayMasterNames");
                if (ndList.Count != 0)
                {
                    string names = ndList[0].Attributes[0].Value;
                    if (!string.IsNullOrEmpty(names))
                    {
                        var listOfNames = names.Split(',');
                        foreach (var name in listOfNames)
                        {
                            // Each master name is cut at its first dot, so "abc.xrayDb" yields id
                            // "abc", and a name without a dot makes Substring throw. Owners with
                            // vision on add ids to the include list and others to the exclude
                            // list, each id once; an id in both lists ends up included.
                            var id = name.Substring(0, name.IndexOf('.'));
                            var list = enableXrayVision ? includeGUIDS : excludeGUIDS;
                            if (!list.Contains(id))
                            {
                                list.Add(id);
                            }
                        }
                    }
                }
            }

            excludeGUIDS = excludeGUIDS.Where(id => !includeGUIDS.Contains
                    (id)).ToList();

            var confieFrameNames = new List<string>();
            var guidToFrameworkMap = new Dictionary<string, List<string>>();
            // Every included id starts with an empty framework list, which .xrayConfig files fill
            // in as they are read.
            includeGUIDS.ForEach(id => guidToFrameworkMap.Add(id, new List<string>()));
            
            // Sorting puts each .xrayConfig before the .xrayDb.gz with the same base name, because
            // their tails compare as "xrayConfig" before "xrayDb.gz". The HTML framework check for
            // a database therefore already sees the frameworks its config declared.
            var files = xrayFilePaths.Where(f=> f.StartsWith(xrayPath)).OrderBy(fname => fname, Comparer<string>.Create(CompareXrayFileNames));
            foreach (var file in files)
            {
                // When any ids are included, a file is kept only if its full path contains one of
                // them, ignoring case; with none included, every file goes on to the exclude
                // check.
                if (includeGUIDS.Count > 0 && !includeGUIDS.Any(s => file.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    continue;
                }

                var xrayGuid = Path.GetFileNameWithoutExtension(file);
                // For "abc.xrayDb.gz", GetFileNameWithoutExtension gives "abc.xrayDb", and the
                // part before the first dot, "abc", is the id used to look up frameworks.
                var guid = xrayGuid.Split('.')[0];
                // The package path is "_xray_/" plus the file name, always with forward slashes;
                // MountXrayAssetIfNotAlreadyPresent treats this form as already naming the _xray_
                // subfolder.
                var torrovioDesignTimeXrayFilePath = Path.Combine("_xray_",Path.GetFileName(file));
                torrovioDesignTimeXrayFilePath = torrovioDesignTimeXrayFilePath.Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                if (excludeGUIDS.Any(s => file.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    continue;
                }
                
                var isTrimmed = false;
                var fileContent = string.Empty;
                byte[] fileBytes = null;
                try
                {
                    // Only .xrayDb.gz files are read and decompressed; any other file leaves
                    // fileContent empty and skips straight to the untrimmed add below.
                    if (file.EndsWith(XRAY_DB_EXTENSION, StringComparison.OrdinalIgnoreCase))
                    {
                        fileBytes = mFileService.ReadAllBytes(file);
                        var buffer = mCompressionService.Decompress(fileBytes);
                        fileContent = System.Text.Encoding.UTF8.GetString(buffer);
                    }

                    if (!string.IsNullOrEmpty(fileContent))
                    {
                        var json = JObject.Parse(fileContent);
                        var checksum = json["AdapterChecksums"];
                        if (checksum is not null)
                        {
                            // The adapter name is the last property under AdapterChecksums.
                            // Trimming happens only when that name contains "WindowsAdapter" and
                            // the id's frameworks lack "HTML"; an id with no framework entry
                            // throws here, and the catch below handles it.
                            var adapterName = checksum.Last.Value<JProperty>().Name;
                            if (adapterName.Contains(WINDOWS_ADAPTER) && !guidToFrameworkMap[guid].Contains(HTML_FRAMEWORK))
                            {
                                List<string> chTorrovioIDs = new List<string>();
                                mXrayDbToBeDeployed = new JArray();
                                mTorrovioIdsToBeDeployed = new List<string>();
                                // The owner whose Id equals the adapter name supplies the
                                // TorrovioId values to keep, with duplicates removed. If no owner
                                // matches, the list stays empty and no ghost is selected.
                                foreach (var contributorFile in xrayFileOwners)
                                {
                                    if (contributorFile.Id == adapterName)
                                    {
                                        chTorrovioIDs =
                                            mDesignComponentHelperService.GetDesignComponentPropertyValues(
                                                    contributorFile.Path, TORROVIO_ID)?.Distinct()
                                                .ToList();
                                        break;
                                    }
                                }

                                if (chTorrovioIDs != null && chTorrovioIDs.Count > 0)
                                {
                                    // Every database object whose TorrovioId is in the list pulls
                                    // itself, its siblings and its ancestors into
                                    // mXrayDbToBeDeployed.
                                    var dbObject = json["Database"] as JArray;
                                    foreach (JToken torrovioObject in dbObject!)
                                    {
                                        JObject jsobj = (JObject)torrovioObject;
                                        if (chTorrovioIDs.Contains(jsobj[TORROVIO_ID].ToString()))
                                        {
                                            TrimXrayDbObject(dbObject, jsobj);
                                        }
                                    }
                                }
                                // Database is replaced by the collected ghosts sorted by
                                // TorrovioId as text, so "10" sorts before "2", and an empty id
                                // list leaves Database empty.
                                json["Database"] = new JArray(mXrayDbToBeDeployed.OrderBy(ghost => ghost[TORROVIO_ID].ToString()));

                                var xray = JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);
                                try
                                {
                                    // The trimmed JSON is compressed and written over the project
                                    // file only while AddFile runs. The finally block writes back
                                    // the original bytes read earlier, so the project copy keeps
                                    // the full database even when compression or AddFile throws.
                                    mFileService.WriteAllBytes(file, mCompressionService.Compress(System.Text.Encoding.UTF8.GetBytes(xray)));
                                    packageCreator.AddFile(file, torrovioDesignTimeXrayFilePath, null, PackageFileType.DesignTimeOnly, null,
                                        null);
                                    isTrimmed = true;
                                }
                                finally
                                {
                                    mFileService.WriteAllBytes(file, fileBytes);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures while reading, parsing or trimming are logged and not rethrown;
                    // unless the file was already added trimmed, isTrimmed stays false and the
                    // file is added untrimmed below.
                    mLogger.LogError<DeploymentCreator>(StudioLoggerConsts.DEPLOYMENT, ex,
                        "Error while trimming X-Ray Database for Windows Adapter : '" + file + "' ");
                }

                if (!isTrimmed)
                {
                    packageCreator.AddFile(file, torrovioDesignTimeXrayFilePath, null, PackageFileType.DesignTimeOnly, null,
                        null);
                }
                
                // After packaging, an .xrayConfig file's Frameworks names join the overall list
                // and, for an included id, that id's framework list. The extension match is
                // ordinal and case-sensitive.
                string fileExtension = Path.GetExtension(file);
                if (fileExtension.Equals(".xrayConfig"))
                {
                    var json = JObject.Parse(mFileService.ReadAllText(file));
                    var Frameworks = (JArray)json["Frameworks"];
                    var frameNames = Frameworks.Select(f => (string)f["Name"]);
                    confieFrameNames.AddRange(frameNames);
                    if (guidToFrameworkMap.ContainsKey(guid))
                    {
                        guidToFrameworkMap[guid].AddRange(frameNames);    
                    }
                }
            }
            
            // Framework files are X-Ray paths under the application path ending in "xrayTad". Each
            // one is packaged at the package root under its file name when its path contains a
            // framework name collected from the configs.
            var frameworks = xrayFilePaths.Where(f => f.StartsWith(global::RaltaRix.EnvironmentProperties.ApplicationPath) && f.EndsWith("xrayTad"));
            foreach (var framework in frameworks)
            {
                if (confieFrameNames.Any(f => framework.Contains(f)))
                {
                    packageCreator.AddFile(framework, Path.GetFileName(framework), null, PackageFileType.DesignTimeOnly, null, null);
               }
            }
        }
        
        internal protected int CompareXrayFileNamesTest(string xrayFileX, string xrayFileY)
        {
            return CompareXrayFileNames(xrayFileX, xrayFileY);
        }
        
        //Xray DB Object is structured in the following fashion
        //network_hardware 1(Root Ghost)
        // |-repository - 2
        //    |- data_port - 5 
        //       |- interface -6
        //
        //network_identity 3
        //    |-computer - 4
        //      |- service - 8
        //         |- sys_user - 9
        //            |- global_role - 10
        //      |- connector - 7
        //
        //here if we only deploy child ghost for example
        //data_port 5, we get the TrimXrayDbObject(ghostList, ghost) 
        //method to recursively include parent ghost in the Xray
        private void TrimXrayDbObject(JArray ghostList, JObject ghost)
        {
            // For a non-root ghost, this finds the parent through ParentId and adds every child
            // the parent lists that is not yet collected, so the ghost brings its siblings but not
            // its own children. It then repeats from the parent until the root, which is added
            // once. In the tree above, starting at data_port 5 collects 5, then 2, then 1. A ghost
            // with the root id adds nothing, and First throws when no ghost matches ParentId.
            if (ghost[TORROVIO_ID] != null && ghost[TORROVIO_ID].ToString() != ROOT_TORROVIO_ID)
            {
                var parentGhost = ghostList.Where(g => g[TORROVIO_ID].ToString() == ghost["ParentId"].ToString()).First();
                // Example: Children text "[5, 6]" has its brackets blanked, is trimmed and split
                // on commas, and each part is trimmed, giving "5" and "6". The trims also remove
                // line breaks when the array prints across lines.
                var children = parentGhost["Children"].ToString().Replace('[', ' ').Replace(']', ' ').Trim()
                    .Split(',').Select(id => id.Trim()).ToArray();

                // Ids collected by an earlier call are skipped, so shared parents and siblings
                // appear only once in the result.
                var ghostsTobeAdded = children.Where(chTorrovioID => !mTorrovioIdsToBeDeployed.Contains(chTorrovioID)).ToArray();
                mXrayDbToBeDeployed.Add(ghostList.Where(g => ghostsTobeAdded.Contains(g[TORROVIO_ID].ToString())));
                mTorrovioIdsToBeDeployed.AddRange(ghostsTobeAdded);

                if (parentGhost[TORROVIO_ID].ToString() != ROOT_TORROVIO_ID )
                {
                    TrimXrayDbObject(ghostList, parentGhost as JObject);
                }
                else
                {
                    if (!mTorrovioIdsToBeDeployed.Contains(parentGhost[TORROVIO_ID].ToString()))
                    {
                        mTorrovioIdsToBeDeployed.Add(parentGhost[TORROVIO_ID].ToString());
                        mXrayDbToBeDeployed.Add(parentGhost);
                    }
                }
            }
        }

        /// <summary>
        /// When both names parse and share a base name, ignoring case, the part from the last
        /// "xray" onward decides the order, so "xrayConfig" comes before "xrayDb.gz". Otherwise the
        /// full paths are compared, ignoring case.
        /// </summary>
        private int CompareXrayFileNames(string xrayFileX, string xrayFileY)
        {
            if (ParseXrayFileName(xrayFileX, out string baseNameX, out string xrayExtensionX) 
                && ParseXrayFileName(xrayFileY, out string baseNameY, out string xrayExtensionY)
                && string.Compare(baseNameX, baseNameY, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return string.Compare(xrayExtensionX, xrayExtensionY, StringComparison.InvariantCultureIgnoreCase);
            }

            return string.Compare(xrayFileX, xrayFileY, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Works on the file name only. The base name is everything before the first dot, and the
        /// extension is the text from the last "xray" (any case) to the end, so
        /// "C:\P\_xray_\abc.xrayDb.gz" gives "abc" and "xrayDb.gz". An empty name, or one without
        /// "xray", returns false.
        /// </summary>
        private bool ParseXrayFileName(string xrayFileName, out string baseName, out string xrayExtension)
        {
            bool isParsed = false;
            baseName = null;
            xrayExtension = null;

            if (!string.IsNullOrEmpty(xrayFileName))
            {
                xrayFileName = Path.GetFileName(xrayFileName);
                baseName = xrayFileName.Split('.')[0];

                int xrayIndex = xrayFileName.LastIndexOf("xray", StringComparison.InvariantCultureIgnoreCase);

                if (xrayIndex is not -1)
                {
                    xrayExtension = xrayFileName.Substring(xrayIndex);
                    isParsed = true;
                }
            }

            return isParsed;
        }
    }
}
