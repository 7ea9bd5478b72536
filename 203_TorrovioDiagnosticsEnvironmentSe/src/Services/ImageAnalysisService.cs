/*
 * Checks the runtime's cache folders against the versions published by an updater server, reports
 * each folder as valid, extra or missing with file-level errors, and writes that report as JSON or
 * text. AnalyzeCacheFolderContents drives the work: it fetches server versions between the base
 * and latest runtime versions, walks the cache folders, matches each folder to a server version,
 * and fetches a change set for every folder that holds version.ready. Results build up in
 * CacheResultsList, which GetResults later formats, so the analysis must run first. Every server
 * call goes through MakeRequest, using a base URL read once from an XML config. Separately, the
 * class lists prefixed machine environment variables and installed-software registry entries.
 */
using Newtonsoft.Json;
using Torrovio.Diagnostics.EnvironmentService.DataModels;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using Torrovio.Diagnostics.EnvironmentService.Models;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Startup.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;
using ServiceType = Torrovio.RaltaRix.ServiceType;

namespace Torrovio.Diagnostics.EnvironmentService.Services
{
    [ServiceAttribute(typeof(IImageAnalysisService), ServiceType.Cli)]
    [ExcludeFromCodeCoverage]
    public class ImageAnalysisService : IImageAnalysisService
    {
        #region Fields
        #region Constants
        /// <summary>
        /// Both output formats return this message when the result list is empty.
        /// </summary>
        private const string NO_RESULTS_FOUND_MSG = "Image Analysis did not yield any results!";
        /// <summary>
        /// This product segment is tried first on every server request, and the constant below is
        /// the fallback when this request returns nothing.
        /// </summary>
        private const string UPDATER_API_RUNTIME_PRODUCT_R25 = "Runtime3";
        private const string UPDATER_API_RUNTIME_PRODUCT_22 = "Runtime2";
        private const string CLASSNAME = nameof(ImageAnalysisService);
        #endregion
        private readonly IEnvVarService mEnvVarService;
        private readonly ICacheUtilitiesService mCacheUtilitiesService;
        private readonly IPathService mPathService;
        private readonly IFileLoggerService mFileLoggerService;
        private readonly IFileSystemService mFileSystemService;
        #endregion
        public ImageAnalysisService(ICacheUtilitiesService cacheUtilitiesService, IEnvVarService envVarService, IPathService pathService,
                                    IFileLoggerService fileLoggerService, IFileSystemService fileSystemService)
        {
            this.mEnvVarService = envVarService;
            this.mCacheUtilitiesService = cacheUtilitiesService;
            this.mPathService = pathService;
            this.mFileLoggerService = fileLoggerService;
            this.mFileSystemService = fileSystemService;
        }

        #region Properties
        /// <summary>
        /// Shared state across calls: AnalyzeCacheFolderContents clears it and fills it, and
        /// GetJSONString and GetReadableString read it. Because the instance is reused, a second
        /// analysis replaces the first run's results.
        /// </summary>
        private List<CacheFolderResult> CacheResultsList { get; } = new List<CacheFolderResult>();
        private string mBaseUpdaterURL = string.Empty;
        /// <summary>
        /// The config file is read on first access, and the value is cached in mBaseUpdaterURL. If
        /// loading fails or no productRepository entry exists, the field stays empty and the file
        /// is read again on the next access.
        /// </summary>
        private string BaseUpdaterURL
        {
            get
            {
                if (string.IsNullOrEmpty(mBaseUpdaterURL))
                {
                    string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    #pragma warning disable S1075 // URIs should not be hardcoded - Updater config path is well-known Windows path
                    string updaterFilePath = mPathService.CombinePath(programData, @"Dalrera/Updater/UpdaterConfig.xml");
                    #pragma warning restore S1075
                    XmlDocument updaterXMLFile = new XmlDocument();
                    try
                    {
                        
                        updaterXMLFile.Load(updaterFilePath);
                        // Only the add element keyed productRepository is kept, and a later match
                        // overwrites an earlier one. An element without a key attribute throws
                        // inside the try and is logged like a load failure.
                        XmlNodeList list = updaterXMLFile.SelectNodes("/configuration/appSettings/add");
                        foreach (XmlNode node in list)
                        {
                            if (node.Attributes["key"].Value == "productRepository")
                            {
                                mBaseUpdaterURL = node.Attributes["value"].Value;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        mFileLoggerService.Error($"{ex.GetType()} while getting updater url", ex, LogCategories.ENVIRONMENT);
                    }
                    
                }
                return mBaseUpdaterURL;
            }
        }
        #endregion

        #region Public Methods
        public Dictionary<string, string> GetTorrovioEnvironmentVariables()
        {
            Dictionary<string, string> torrovioEnvVarsDictionary = new Dictionary<string, string>();
            // Only machine-level variables are read, not user or process ones. A name is kept when
            // it starts with the prefix in any letter case.
            foreach (DictionaryEntry environmentVariable in Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine))
            {
                string environmentVariableName = environmentVariable.Key.ToString();
                if (environmentVariableName.StartsWith("torrovio_", StringComparison.OrdinalIgnoreCase))
                {
                    torrovioEnvVarsDictionary.Add(environmentVariableName, environmentVariable.Value.ToString());
                }
            }
            return torrovioEnvVarsDictionary;
        }
        public Dictionary<string, string> GetTorrovioInstalledSoftware()
        {
            Dictionary<string, string> installedSoftware = new Dictionary<string, string>();
            const string registryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

            // Both registry views are searched because 32-bit uninstall entries sit in a separate
            // view on 64-bit Windows. The 64-bit view goes first, so its version wins when a
            // display name appears in both views.
            using (var localKey64 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
            {
                SearchKey(registryPath, localKey64, installedSoftware);
            }
            using (var localKey32 = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
            {
                SearchKey(registryPath, localKey32, installedSoftware);
            }
            return installedSoftware;
        }
        public List<CacheFolderResult> AnalyzeCacheFolderContents()
        {
            // Cleared so that repeat calls don't add to an earlier run's results.
            CacheResultsList.Clear();

            // Get Server Versions of files needed for all cache Revers after base and until latest
            string baseVersion = mCacheUtilitiesService.GetBaseRuntimeVersion();
            string latestVersion = mCacheUtilitiesService.GetLatestRuntimeVersion();
            // ValidateCacheFolder removes each server version that a folder matches, so the
            // versions left after the loop are the ones with no folder.
            List<Version> serverVersions = this.GetSortedVersionsInRange(baseVersion, latestVersion);
            // Get Cache Folder Contents
            string cache = this.GetRuntimeCacheFolder();
            List<string> folders = mCacheUtilitiesService.GetSortedCacheFolderNames(cache);
            List<string> backfilledCacheFolders = new List<string>();
            List<CacheFolderResult> erroredCacheFolders = new List<CacheFolderResult>();
            List<ChangeFile> alwaysCopyFiles = this.GetAlwaysCopyFiles();
            // The loop walks the names from the last back to the first. Folders without
            // version.ready are held as backfilled until the next folder that has the marker. For
            // example, with names [1.1, 1.2] where only 1.1 has version.ready, 1.2 is held first,
            // and then 1.1's change set supplies the expected files for both.
            for (int i = folders.Count - 1; i > -1; i--)
            {
                string currentVersion = folders[i];
                // A folder that doesn't parse as a version, or isn't on the server list, is
                // recorded as Extra and skipped. It neither starts nor joins a backfill group.
                if (ValidateCacheFolder(currentVersion, serverVersions, erroredCacheFolders))
                {
                    // If Exists version.ready in folder, that is the executing folder
                    string currentRuntimeMarker = mPathService.CombinePath(cache, currentVersion, "version.ready");
                    if (mFileSystemService.FileExists(currentRuntimeMarker))
                    {
                        this.AnalyzeExecutionFolder(currentVersion, backfilledCacheFolders, alwaysCopyFiles);
                    } 
                    else
                    {
                        // Backfilled Cache Folders, not version.ready, but not empty
                        backfilledCacheFolders.Add(currentVersion);
                    }
                }
            }
            // These backfilled folders had no executing folder after them in the walk, so they are
            // reported as valid with no expected files.
            foreach (var backfillVersion in backfilledCacheFolders)
            {
                CacheResultsList.Add(this.BuildCacheFolderResult(new List<ChangeFile>(), backfillVersion, false, CacheFolderResult.FolderStatusEnum.Valid));
            }
            // Missing entries go after Extra ones, and all errored entries go after the valid
            // results in the final list.
            foreach (var sv in serverVersions)
            {
                erroredCacheFolders.Add(this.BuildCacheFolderResult(new List<ChangeFile>(), sv.ToString(), false, CacheFolderResult.FolderStatusEnum.Missing));
            }
            CacheResultsList.AddRange(erroredCacheFolders);
            return CacheResultsList;
        }
        /// <summary>
        /// Formats whatever the last analysis stored. An outputType other than File or StdOut
        /// produces no output, and StdOut text goes through the info logger.
        /// </summary>
        public void GetResults(OutputType outputType, OutputFormat format, string exportFileLocation, string exportFileName)
        {
            string results = this.GetResultsString(format);
            if (outputType == OutputType.File)
            {
                this.ExportResults(exportFileLocation, exportFileName, results);
            }
            else if (outputType == OutputType.StdOut)
            {
                mFileLoggerService.Info(results, LogCategories.ENVIRONMENT);
            }
        }
        public string GetRuntimeCacheFolder()
        {
            string runtimeInstallFolder = mEnvVarService.GetRuntimeInstallFolder();
            // The same cache root is used to list folders and, through BuildCacheFolderResult, to
            // build each result's folder path.
            return mPathService.CombinePath(runtimeInstallFolder, "cache");
        }
        #endregion

        #region Private Methods
        
        /// <summary>
        /// Each held backfilled folder is described from this executing folder's change set: it
        /// gets the entries whose Version equals its folder name. The executing folder gets its own
        /// entries plus the manifest's always-copy files.
        /// </summary>
        private void AnalyzeExecutionFolder(string currentVersion, List<string> backfilledCacheFolders, List<ChangeFile> alwaysCopyFiles)
        {
            ChangeList changeList = this.GetChangeSet(currentVersion);
            foreach (var backfillVersion in backfilledCacheFolders)
            {
                List<ChangeFile> backfillExpectedFiles = changeList.Files.Where(file => file.Version == backfillVersion).ToList();
                CacheResultsList.Add(this.BuildCacheFolderResult(backfillExpectedFiles, backfillVersion, false, CacheFolderResult.FolderStatusEnum.Valid));
            }
            List<ChangeFile> changes = changeList.Files.Where(file => file.Version == currentVersion).ToList();
            changes.AddRange(alwaysCopyFiles);
            CacheResultsList.Add(this.BuildCacheFolderResult(changes, currentVersion, true, CacheFolderResult.FolderStatusEnum.Valid));
            // Clearing the list starts a new backfill group, so older folders aren't described by
            // this change set again.
            backfilledCacheFolders.Clear();
        }
        private bool ValidateCacheFolder(string currentVersion, List<Version> serverVersions, List<CacheFolderResult> errorFolders)
        {
            bool isServerVersion;
            int matchingVersion = -1;
            // Matching uses parsed Version equality, so a folder named 1.2.0 doesn't match a
            // server 1.2: the missing build part is -1 rather than 0. Names such as 1.2 and 1.02
            // parse equal, and whichever is reached second becomes Extra because the first removed
            // the match.
            if (Version.TryParse(currentVersion, out Version v))
            {
                matchingVersion = serverVersions.IndexOf(v);
            }
            if (matchingVersion > -1)
            {
                // Removing the match lets the caller treat the leftover list as Missing versions.
                serverVersions.RemoveAt(matchingVersion);
                isServerVersion = true;
            }
            else
            {
                errorFolders.Add(this.BuildCacheFolderResult(new List<ChangeFile>(), currentVersion, false, CacheFolderResult.FolderStatusEnum.Extra));
                isServerVersion = false;
            }
            return isServerVersion;
        }
        /// <summary>
        /// Returns the server versions in the range (base, latest], newest first. Example: base
        /// 1.0, latest 1.3 and server [1.0, 1.1, 1.3, 1.4] give [1.3, 1.1]. The result is empty if
        /// either bound fails to parse or no list comes back.
        /// </summary>
        private List<Version> GetSortedVersionsInRange(string baseVersion, string latestVersion)
        {
            string methodName = $"{CLASSNAME}.{nameof(GetSortedVersionsInRange)}";
            List<Version> versions = new List<Version>();
            if (!Version.TryParse(baseVersion, out Version baseVersionObj)
                || !Version.TryParse(latestVersion, out Version latestVersionObj))
            {
                return versions;
            }
            List<Version> resultList = new List<Version>();
            var data = this.MakeRequest($"products/{UPDATER_API_RUNTIME_PRODUCT_R25}/versions");
            if (string.IsNullOrEmpty(data))
            {
                data = this.MakeRequest($"products/{UPDATER_API_RUNTIME_PRODUCT_22}/versions");
            }
            if (!string.IsNullOrEmpty(data))
            {
                resultList = JsonConvert.DeserializeObject<List<Version>>(data);
            }
            else
            {
                mFileLoggerService.Warn($"{methodName}: Failed to get the remote version list", LogCategories.ENVIRONMENT);
            }
            if (resultList.Count > 0)
            {
                foreach (Version version in resultList)
                {
                    // The lower bound is exclusive, so the base version itself is never expected
                    // as a cache folder.
                    if ((version > baseVersionObj) && (version <= latestVersionObj))
                    {
                        versions.Add(version);
                    }
                }
            }
            return versions.OrderByDescending(d => d).ToList();
        }
        /// <summary>
        /// Expected files are keyed by file name, and the first entry for a name keeps its version.
        /// Since change-set files are added before always-copy files, the change set's version wins
        /// on a clash.
        /// </summary>
        private CacheFolderResult BuildCacheFolderResult(List<ChangeFile> changes, string folderName, bool isExecutingFolder, CacheFolderResult.FolderStatusEnum status)
        {
            string folderPath = mPathService.CombinePath(this.GetRuntimeCacheFolder(), folderName);
            CacheFolderResult newResult = new CacheFolderResult(mPathService, mFileSystemService, folderPath, isExecutingFolder, status);
            foreach (var change in changes)
            {
                if (!newResult.ExpectedFiles.ContainsKey(change.FileName))
                {
                    newResult.ExpectedFiles.Add(change.FileName, change.Version);
                }
            }
            // FindErrors runs only after ExpectedFiles is fully filled, so the comparison sees the
            // complete expected set.
            newResult.FindErrors();
            return newResult;
        }
        private ChangeList GetChangeSet(string version)
        {
            string methodName = $"{CLASSNAME}.{nameof(GetChangeSet)}";
            string data = this.MakeRequest($"products/{UPDATER_API_RUNTIME_PRODUCT_R25}/{version}");
            if (string.IsNullOrEmpty(data))
            {
                data = this.MakeRequest($"products/{UPDATER_API_RUNTIME_PRODUCT_22}/{version}");
            }
            if (string.IsNullOrEmpty(data))
            {
                mFileLoggerService.Warn($"{methodName}: Failed to get change set for version:{version}", LogCategories.ENVIRONMENT);
                // An empty ChangeList means the folder gets no expected files from the server,
                // rather than the analysis stopping.
                return new ChangeList();
            }
            return JsonConvert.DeserializeObject<ChangeList>(data);
        }
        /// <summary>
        /// Each call creates and disposes its own client and blocks until the response arrives. The
        /// base URL is joined to the path with no separator, so it must end with a slash. Any
        /// failure is logged and turned into an empty string, which callers treat as a cue to try
        /// the fallback product or give up.
        /// </summary>
        private string MakeRequest(string path)
        {
            try
            {
                using (System.Net.Http.HttpClientHandler clientHandler = new System.Net.Http.HttpClientHandler())
                using (System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient(clientHandler))
                {
                    // Blocking on Result wraps failures, including non-success status codes, in
                    // AggregateException, and the catch below still handles them. An empty base
                    // URL makes the Uri constructor throw before any request is sent.
                    return httpClient.GetStringAsync(new Uri(this.BaseUpdaterURL + path)).Result;
                }
            }
            catch (Exception e)
            {
                mFileLoggerService.Error($"{e.GetType()} thrown while making Http Request to server: {this.BaseUpdaterURL + path}", e, LogCategories.ENVIRONMENT);
            }
            return string.Empty;
        }
        /// <summary>
        /// Collects manifest rows flagged AlwaysCopy as ChangeFile entries. A missing manifest
        /// gives an empty list, so executing folders are then checked against change-set files
        /// only.
        /// </summary>
        private List<ChangeFile> GetAlwaysCopyFiles()
        {
            List<ChangeFile> alwaysCopyFiles = new List<ChangeFile>();
            string versionManifestPath = mPathService.CombinePath(mEnvVarService.GetRuntimeInstallFolder(), "version.manifest");
            if (File.Exists(versionManifestPath))
            {
                using (StreamReader sr = new StreamReader(versionManifestPath))
                {
                    string jsonStr = sr.ReadToEnd();
                    // Everything up to and including the first '>' is removed before JSON parsing,
                    // so a leading markup header is tolerated. If no '>' exists, or it is the
                    // first character, the text is parsed unchanged.
                    int endOfXMLIndex = jsonStr.IndexOf(">");
                    if (endOfXMLIndex > 0)
                    {
                        jsonStr = jsonStr.Remove(0, endOfXMLIndex + 1);
                    }

                    VersionManifest versionManifest = JsonConvert.DeserializeObject<VersionManifest>(jsonStr);
                    foreach (var file in versionManifest.Files)
                    {
                        bool alwaysCopy = false;
                        try
                        {
                            // A value that can't convert to bool also lands in the catch and
                            // counts as false.
                            alwaysCopy = (bool)file["AlwaysCopy"];
                        }
                        catch { } // Silently ignore exception, AlwaysCopy may be missing
                        if (alwaysCopy)
                        {
                            alwaysCopyFiles.Add(new ChangeFile((string)file["FileName"], (string)file["Version"]));
                        }
                    }
                }
            }
            else
            {
                mFileLoggerService.Info("ERROR: Unable to find Verion.Manifest file, cannot get Always Copy Files.", LogCategories.ENVIRONMENT);
            }


            return alwaysCopyFiles;
        }
        /// <summary>
        /// A failure is logged and reported through the return value rather than thrown. An
        /// existing file at the path is overwritten.
        /// </summary>
        private bool ExportResults(string fileLocation, string fileName, string printString)
        {
            try
            {
                mFileLoggerService.Info($"Writing to {mPathService.CombinePath(fileLocation, fileName)}", LogCategories.ENVIRONMENT);
                File.WriteAllText(mPathService.CombinePath(fileLocation, fileName), printString);
            }
            catch (Exception ex)
            {
                mFileLoggerService.Error($"{ex.GetType()} thrown while exporting results to location: {mPathService.CombinePath(fileLocation, fileName)}", ex, LogCategories.ENVIRONMENT);
                return false;
            }
            return true;
        }
        private string GetJSONString()
        {
            if (!(CacheResultsList.Count > 0))
            {
                // The message is serialized as a JSON string, so the output stays valid JSON even
                // with no results.
                return JsonConvert.SerializeObject(NO_RESULTS_FOUND_MSG);
            }
            return JsonConvert.SerializeObject(CacheResultsList.ToArray(), Newtonsoft.Json.Formatting.Indented); ;
        }
        private string GetReadableString()
        {
            if (CacheResultsList.Count == 0)
            {
                return NO_RESULTS_FOUND_MSG;
            }
            StringBuilder sb = new StringBuilder();
            foreach (var result in CacheResultsList)
            {
                // Error lists come first for each folder, then the existing and expected sets. The
                // "\n" passed to AppendLine adds an extra blank line.
                sb.AppendLine($"Cache Folder: {result.Version}");
                sb.AppendLine($"\t Version Errors: ");
                this.PrintDictionary(result.VersionErrors, sb);
                sb.AppendLine("\t Missing Files: ");
                this.PrintDictionary(result.MissingFiles, sb);
                sb.AppendLine("\t Extra Files: ");
                this.PrintDictionary(result.ExtraFiles, sb);
                sb.AppendLine("\n");
                sb.AppendLine("\t Existing Files: ");
                this.PrintDictionary(result.ExistingFiles, sb);
                sb.AppendLine("\n");
                sb.AppendLine("\t Expected Files: ");
                this.PrintDictionary(result.ExpectedFiles, sb);
                sb.AppendLine("\n");

            }
            return sb.ToString();
        }
        private void PrintDictionary(Dictionary<string, string> dict, StringBuilder builder)
        {
            foreach (string key in dict.Keys)
            {
                builder.AppendLine($"\t\t File Name: {key}");
                string value = string.Empty;
                dict.TryGetValue(key, out value);
                builder.AppendLine($"\t\t File Version: {value}\n");
            }
        }
        /// <summary>
        /// A format that is neither JSON nor TEXT gives an empty string, which is then written or
        /// logged as is.
        /// </summary>
        private string GetResultsString(OutputFormat format)
        {
            string resultsString = "";
            if (format == OutputFormat.JSON)
            {
                resultsString = GetJSONString();
            }
            else if (format == OutputFormat.TEXT)
            {
                resultsString = GetReadableString();
            }
            return resultsString;
        }
        private void SearchKey(string registryPath, Microsoft.Win32.RegistryKey? baseKey, Dictionary<string, string> installedSoftware)
        {
            // Opens the uninstall key under the given view, then each subkey under it, and
            // disposes both.
            using (var registryKey = baseKey.OpenSubKey(registryPath))
            {
                foreach (string subKeyName in registryKey.GetSubKeyNames())
                {
                    using (var subKey = registryKey.OpenSubKey(subKeyName))
                    {
                        var displayName = subKey.GetValue("DisplayName")?.ToString();
                        // Entries without a DisplayName are skipped. The prefix test that follows
                        // is case-sensitive and includes the trailing space.
                        if (string.IsNullOrEmpty(displayName))
                        {
                            continue;
                        }
                        if (displayName.StartsWith("Torrovio "))
                        {
                            String ver = String.Empty;
                            ver = subKey.GetValue("DisplayVersion")?.ToString();
                            // The first version seen for a display name is kept. A missing
                            // DisplayVersion is stored as null.
                            if (!installedSoftware.Keys.Contains(displayName))
                            {
                                installedSoftware.Add(displayName, ver);
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Classes
        /// <summary>
        /// One expected file: the name is the ExpectedFiles key, and Version is matched against
        /// cache folder names.
        /// </summary>
        private class ChangeFile
        {
            public ChangeFile(string fileName, string version)
            {
                this.FileName = fileName;
                this.Version = version;
            }
            #region Properties
            public string FileName { get; set; }
            public string Version { get; set; }
            #endregion
        }
        private class ChangeList
        {
            /// <summary>
            /// Files starts as an empty list, so the fallback ChangeList returned from GetChangeSet
            /// can be filtered without a null check.
            /// </summary>
            public ChangeList()
            {
                this.Files = new List<ChangeFile>();
            }
            public string Version { get; set; }
            public List<ChangeFile> Files { get; set; }
        }
        private class VersionManifest
        {
            public string Product { get; set; }
            public string Version { get; set; }
            public string ManifestCreatorVersion { get; set; }
            /// <summary>
            /// Rows are kept as raw JObjects so that optional keys such as AlwaysCopy can be probed
            /// one row at a time.
            /// </summary>
            public List<Newtonsoft.Json.Linq.JObject> Files { get; set; }
        }
        #endregion
    }
}
