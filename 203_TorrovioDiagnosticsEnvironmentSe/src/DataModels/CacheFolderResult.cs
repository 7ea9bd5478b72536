/*
 * Holds the comparison of one cache folder's files against an expected set, in a form that
 * serializes to JSON. The constructor scans the folder straight away. It fills ExistingFiles with
 * each file's path relative to the folder, mapped to that file's version. ExpectedFiles must hold
 * the reference set before FindErrors runs, since every comparison reads it. FindErrors then sorts
 * the differences into VersionErrors, MissingFiles and ExtraFiles, all written through
 * SafeDictAdd.
 */
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Torrovio.Diagnostics.Common.Startup.Services;

namespace Torrovio.Diagnostics.EnvironmentService.DataModels;

/// <summary>
/// Opt-in serialization writes only members marked JsonProperty, so DisplayName and the two
/// services stay out of the JSON.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CacheFolderResult
{
    private readonly IPathService mPathService;
    private readonly IFileSystemService mFileSystemService;

    [JsonProperty]
    public string Version { get; set; }

    [JsonProperty]
    public FolderStatusEnum FolderStatus { set; get; }

    [JsonProperty]
    public bool IsExecutingFolder { set; get; }
    public string DisplayName { set; get; }

    [JsonProperty]
    public Dictionary<string, string> ExistingFiles { set; get; } = [];

    [JsonProperty]
    public Dictionary<string, string> ExpectedFiles { set; get; } = [];

    [JsonProperty]
    public Dictionary<string, string> VersionErrors { set; get; } = [];

    [JsonProperty]
    public Dictionary<string, string> MissingFiles { set; get; } = [];

    [JsonProperty]
    public Dictionary<string, string> ExtraFiles { set; get; } = [];
    
    public enum FolderStatusEnum
    {
        Valid,
        Missing,
        Extra
    };

    public CacheFolderResult(IPathService pathService, IFileSystemService fileSystemService, string cacheFolder, bool isExecutingFolder, FolderStatusEnum status)
    {
        mPathService = pathService;
        mFileSystemService = fileSystemService;
        // Version is the name the path service returns for the folder itself, not a value read
        // from any file inside it.
        Version = mPathService.GetFileName(cacheFolder);
        FolderStatus = status;
        IsExecutingFolder = isExecutingFolder;
        // Scanning here means ExistingFiles is already filled when the object is handed out;
        // FindErrors only compares.
        GetFiles(cacheFolder);
    }

    /// <summary>
    /// Each step reads ExpectedFiles and ExistingFiles and writes only its own dictionary, so the
    /// order of the three calls does not change the result.
    /// </summary>
    public void FindErrors()
    {
        GetVersionErrors();
        GetMissingFiles();
        GetExtraFiles();
    }

    private Dictionary<string, string> GetVersionErrors()
    {
        foreach (KeyValuePair<string, string> expectedFile in ExpectedFiles)
        {
            // Contains on the dictionary matches key and value together, so this finds a file
            // present under the same key with a different version. For example, expected a.dll 2.0
            // against found a.dll 1.9 records a.dll with 1.9, the version found on disk.
            if (ExistingFiles.ContainsKey(expectedFile.Key) &&
                !ExistingFiles.Contains(expectedFile))
            {
                ExistingFiles.TryGetValue(expectedFile.Key, out string expectedValue);
                // Files found with no version are left out of VersionErrors.
                if (!string.IsNullOrEmpty(expectedValue))
                {
                    SafeDictAdd(VersionErrors, expectedFile.Key, expectedValue);
                }
            }
        }
        return VersionErrors;
    }

    private Dictionary<string, string> GetMissingFiles()
    {
        foreach (KeyValuePair<string, string> expectedFile in ExpectedFiles)
        {
            // Only the key is checked, so a file present with the wrong version is not counted as
            // missing.
            if (!ExistingFiles.ContainsKey(expectedFile.Key))
            {
                SafeDictAdd(MissingFiles, expectedFile.Key, expectedFile.Value);
            }
        }
        return MissingFiles;
    }

    private Dictionary<string, string> GetExtraFiles()
    {
        foreach (KeyValuePair<string, string> existingFile in ExistingFiles)
        {
            if (!ExpectedFiles.ContainsKey(existingFile.Key))
            {
                SafeDictAdd(ExtraFiles, existingFile.Key, existingFile.Value);
            }
        }
        return ExtraFiles;
    }
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    private void GetFiles(string path)
    {
        string[] directoryFiles;
        try
        {
            // Searches every subfolder, so nested files are compared too.
            directoryFiles = mFileSystemService.GetDirectoryFiles(path, "*", SearchOption.AllDirectories);
        }
        catch (DirectoryNotFoundException)
        {
            // A folder that does not exist leaves ExistingFiles empty, so FindErrors will list
            // every expected file as missing.
            return;
        }

        foreach (string cacheFilePath in directoryFiles)
        {
            //skip over the version.ready file
            if (cacheFilePath.Contains("version.ready"))
            {
                continue;
            }

            FileVersionInfo cacheVersionInfo = FileVersionInfo.GetVersionInfo(cacheFilePath);
            string fileVersion = string.Empty;

            // Files without version resources have no FileVersion and are stored with an empty
            // version.
            if(cacheVersionInfo.FileVersion != null)
            {
                fileVersion = cacheVersionInfo.FileVersion;
            }

            // remove the path to the folder since that will be different per install
            // Same file different path is still 'the same' file for this purpose
            if (!ExistingFiles.ContainsKey(cacheVersionInfo.FileName))
            {
                // Cuts the folder path and one separator from the front, so C:\cache\1.0\bin\a.dll
                // under folder C:\cache\1.0 becomes bin\a.dll; this assumes the folder path has no
                // trailing separator.
                string updatedKey = cacheVersionInfo.FileName.Remove(0, path.Length+1);
                ExistingFiles[updatedKey] = fileVersion;
            }
        }
    }

    private void SafeDictAdd(Dictionary<string,string> dict, string key, string value)
    {
        // There will be duplicates that we need to avoid
        dict.TryGetValue(key, out string possibleDup);
        // A key already holding a non-empty value is left as it is, so the first value added wins.
        if (string.IsNullOrEmpty(possibleDup))
        {
            dict.Add(key, value);
        }
    }
}
