/*
 * Locates and names xray files in a project's "_xray_" folder through
 * IProjectXrayContentBridgeService. Comma-separated "guid.process" names are parsed into two
 * parallel lists. GetXrayFolderFiles and ListXrayFilesByProcessName index those lists together.
 * Each guid expects four files: master (named with the process), config, gzip-compressed database
 * and tad. GetXrayFolderFiles first gzips any plain .xrayDb files, then keeps only expected names
 * and reports the rest as missing per guid. GenerateFilesByProcessDescription turns a grouping
 * into readable text.
 */
using RaltaRix.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace RaltaRix.Utils
{
    public static class XrayFileHelper
    {
        public const string XRAY_FOLDER_NAME = "_xray_";
        public const string XRAY_MASTER_FILE_EXTENSION = "xray";
        public const string XRAY_CONFIG_FILE_EXTENSION = "xrayConfig";
        /// <summary>
        /// Contains ".gz", so Path.ChangeExtension with it turns "a.xrayDb" into "a.xrayDb.gz".
        /// </summary>
        public const string XRAY_DATABASE_FILE_EXTENSION = $"xrayDb.gz";
        public const string XRAY_ZIP_FILE_EXTENSION = "gz";
        public const string XRAY_TAD_FILE_EXTENSION = "xrayTad";
        public const string XRAY_STAGING_FILE_EXTENSION = "xrayDb.staging";
        /// <summary>
        /// Returns false with empty lists for null or empty input. Otherwise both lists grow by one
        /// entry per comma-separated item, so they stay equal in length. Items are not trimmed, so
        /// "a, b" yields the guid " b".
        /// </summary>
        public static bool ParseXrayMasterNames(string xrayMasterNames, out List<string> guids, out List<string> processNames)
        {
            guids = new List<string>();
            processNames = new List<string>();

            if (string.IsNullOrEmpty(xrayMasterNames))
                return false;

            var xrayNames = xrayMasterNames.Split(',');
            if (xrayMasterNames.Length == 0)
                return false;

            foreach (var xrayName in xrayNames)
            {
                // Splits at the first dot only: "abc.Proc.exe" gives guid "abc" and process
                // "Proc.exe", and "abc" gives an empty process name.
                var dotIndex = xrayName.IndexOf('.');
                if (dotIndex == -1)
                {
                    guids.Add(xrayName);
                    processNames.Add(string.Empty);
                }
                else
                {
                    guids.Add(xrayName.Substring(0, dotIndex));
                    processNames.Add(xrayName.Substring(dotIndex + 1));
                }
            }

            return true;
        }

        /// <summary>
        /// Creates the folder only when it is absent, so repeated calls are harmless.
        /// </summary>
        public static void CreateXrayFolderIfNotExist(IProjectXrayContentBridgeService svc)
        {
            if (!svc.RelativePathExists(XRAY_FOLDER_NAME))
            {
                svc.CreateRelativePath(XRAY_FOLDER_NAME);
            }
        }
        /// <summary>
        /// Returns the files in the xray folder that belong to the given xray guids.
        /// Expected files that were not found are returned per guid in missingFiles.
        /// </summary>
        /// <param name="svc"></param>
        /// <param name="xrayGuids"></param>
        /// <param name="xrayProcessNames"></param>
        /// <param name="missingFiles"></param>
        /// <returns></returns>
        public static string[] GetXrayFolderFiles(IProjectXrayContentBridgeService svc, List<string> xrayGuids, List<string> xrayProcessNames, out Dictionary<string, List<string>> missingFiles)
        {
            missingFiles = new Dictionary<string, List<string>>();
            var remainingFilesByGuid = new Dictionary<string, List<string>>();

            // Every guid starts with all four expected names outstanding; a repeated guid makes
            // Dictionary.Add throw.
            for (int i = 0; i < xrayGuids.Count; i++)
            {
                remainingFilesByGuid.Add(xrayGuids[i], new List<string>(GetExpectedXrayFileNames(xrayGuids[i], xrayProcessNames[i])));
            }

            // Without the folder, every expected file of every guid is reported missing and no
            // files are returned.
            if (!svc.RelativePathExists(XRAY_FOLDER_NAME))
            {
                missingFiles = remainingFilesByGuid;
                return new string[0];
            }

            var files = new List<string>(svc.GetContentFileNames(XRAY_FOLDER_NAME));
            if (xrayGuids == null || xrayProcessNames == null || xrayGuids.Count == 0 || xrayGuids.Count != xrayProcessNames.Count)
            {
                missingFiles = remainingFilesByGuid;
                return new string[0];
            }
          
            // Compression runs before filtering, so a plain .xrayDb file is matched under its new
            // .xrayDb.gz name.
            CompressExistingXrayDbFiles(files);
            // IsValidFile strikes each match from remainingFilesByGuid. The query is lazy and only
            // runs at ToArray, but missingFiles is the same dictionary object. It therefore ends
            // up holding just the guids that still lack files, with their unmatched names.
            var filteredFiles = files.Where(filePath => xrayGuids.Any(guid => IsValidFile(filePath, guid, remainingFilesByGuid)));
            missingFiles = remainingFilesByGuid;
            return filteredFiles.ToArray();
        }       

        /// <summary>
        /// Groups, by process name, the expected names that appear among filePaths by file name,
        /// ignoring case. It returns those expected names rather than the given paths. Guids
        /// sharing a process name merge into one list, and a process with no files found gets no
        /// key.
        /// </summary>
        public static Dictionary<string, List<string>> ListXrayFilesByProcessName(IEnumerable<string> filePaths, List<string> xrayGuids, List<string> xrayProcessNames)
        {
            var filePathsByProcessName = new Dictionary<string, List<string>>();
            for (int i = 0; i < xrayGuids.Count; i++)
            {
                var expectedFilePaths = GetExpectedXrayFileNames(xrayGuids[i], xrayProcessNames[i]).Where(expectedFile => filePaths.Any(file => Path.GetFileName(file).Equals(expectedFile, StringComparison.OrdinalIgnoreCase)));
                                                                                                            

                if (expectedFilePaths.Any())
                {
                    if (filePathsByProcessName.TryGetValue(xrayProcessNames[i], out List<string> existingFilePaths))
                        existingFilePaths.AddRange(expectedFilePaths);
                    else
                        filePathsByProcessName.Add(xrayProcessNames[i], new List<string>(expectedFilePaths));
                }
            }

            return filePathsByProcessName;
        }
        /// <summary>
        /// Prints an "Application:" header per key, then one file per line. A key is mapped to a
        /// process name through its index in xrayGuids. A key not found there, or null lists,
        /// prints the key itself, for example "Application: abc" followed by "abc.xrayTad".
        /// </summary>
        public static string GenerateFilesByProcessDescription(Dictionary<string, List<string>> filePathsByGuid, List<string> xrayGuids, List<string> processNames)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, List<string>> keyValue in filePathsByGuid)
            {
                string processName;
                if (xrayGuids == null || processNames == null)
                    processName = keyValue.Key;
                else
                {
                    var processIndex = xrayGuids.IndexOf(keyValue.Key);
                    if (processIndex == -1 || processIndex == -1)
                        processName = keyValue.Key;
                    else
                        processName = processNames[processIndex];
                }

                builder.Append(Environment.NewLine + "Application: " + processName + Environment.NewLine);
                keyValue.Value.ForEach(fileName => builder.Append(fileName + Environment.NewLine));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Null lists make every key print as given, which suits dictionaries already keyed by
        /// process name.
        /// </summary>
        public static string GenerateFilesByProcessDescription(Dictionary<string, List<string>> fileNamesByProcessName)
        {
            return GenerateFilesByProcessDescription(fileNamesByProcessName, null, null);
        }

        /// <summary>
        /// Suffix checks ignore case; an uncompressed ".xrayDb" file does not match any of them.
        /// </summary>
        public static bool IsXrayFile(string fileName)
        {
            return
                fileName.EndsWith($".{XRAY_MASTER_FILE_EXTENSION}", StringComparison.OrdinalIgnoreCase) ||
                fileName.EndsWith($".{XRAY_CONFIG_FILE_EXTENSION}", StringComparison.OrdinalIgnoreCase) ||
                fileName.EndsWith($".{XRAY_DATABASE_FILE_EXTENSION}", StringComparison.OrdinalIgnoreCase) ||
                fileName.EndsWith($".{XRAY_TAD_FILE_EXTENSION}", StringComparison.OrdinalIgnoreCase) ||
                fileName.EndsWith($".{XRAY_STAGING_FILE_EXTENSION}", StringComparison.OrdinalIgnoreCase);              
        }



        /// <summary>
        /// A file counts only if its name starts with the guid, ignoring case, and is still
        /// outstanding for that guid, matched by exact, case-sensitive IndexOf. Each hit is
        /// removed, and a guid with nothing left is dropped from the dictionary.
        /// </summary>
        private static bool IsValidFile(string filePath, string guid, Dictionary<string, List<string>> remainingFilesByGuid)
        {
            string fileName = Path.GetFileName(filePath);
            
            if (!fileName.StartsWith(guid, StringComparison.OrdinalIgnoreCase))
                return false;

            if (!remainingFilesByGuid.TryGetValue(guid, out List<string> remainingFiles))
                return false;

            int index = remainingFiles.IndexOf(fileName);
            if (index == -1)
                return false;

            remainingFiles.RemoveAt(index);
            if (remainingFiles.Count == 0)
                remainingFilesByGuid.Remove(guid);

            return true;
        }

        /// <summary>
        /// Compress existing .xrayDb files as .xrayDb.gz and delete the original .xrayDb
        /// </summary>
        /// <param name="files"></param>
        private static void CompressExistingXrayDbFiles(List<string> files)
        {
            // The extension test is exact and case-sensitive. "a.xrayDb.gz" has the extension
            // ".gz", so already compressed files are never picked up again.
            var xrayDbFiles = files.FindAll(x => Path.GetExtension(x) == ".xrayDb");
            foreach (var xrayDbFile in xrayDbFiles)
            {
                // Read the file and write it through a GZipStream to the new file
                var data = Encoding.UTF8.GetBytes(File.ReadAllText(xrayDbFile));
                string newFileName = Path.ChangeExtension(xrayDbFile, XRAY_DATABASE_FILE_EXTENSION);
                // FileMode.Create overwrites an existing compressed file. Disposing the GZipStream
                // first writes its trailing data before the file closes.
                using (FileStream compressedFileStream = new FileStream(newFileName, FileMode.Create))
                {
                    using (GZipStream compressionStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                    {
                        compressionStream.Write(data, 0, data.Length);
                    }
                }
                // The list is updated so later filtering sees the new name; the original is
                // deleted only after the compressed copy is written.
                files.Remove(xrayDbFile);
                files.Add(newFileName);
                File.Delete(xrayDbFile);
            }


        }
        /// <summary>
        /// Only the master name carries the process: guid "abc" with process "Proc" gives
        /// "abc.Proc.xray", and an empty process gives "abc..xray".
        /// </summary>
        private static string[] GetExpectedXrayFileNames(string guid, string processName)
        {
            return new string[]
            {
                $"{guid}.{processName}.{XRAY_MASTER_FILE_EXTENSION}",
                $"{guid}.{XRAY_CONFIG_FILE_EXTENSION}",
                $"{guid}.{XRAY_DATABASE_FILE_EXTENSION}",
                $"{guid}.{XRAY_TAD_FILE_EXTENSION}"
            };
        }
    }
}
