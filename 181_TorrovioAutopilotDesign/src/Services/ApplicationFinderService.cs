/*
 * Resolves a name typed by a user into something launchable: either a local executable with its
 * working directory and arguments, or a URL taken from a browser bookmarks file. Executables come
 * from a lazily built cache of shortcut data. The cache is filled from .lnk, .exe, .bat and .cmd
 * files under the Start Menu, Desktop and pinned taskbar folders, and from the machine's App Paths
 * registry entries. FindApplication first accepts a direct path to an existing .exe, then searches
 * the cache, rebuilding it once when an earlier cache gave no usable hit. Bookmark lookups reread
 * and parse the JSON file on every call and pick an exact name match or the best fuzzy match.
 */
using RaltaRix;
using RaltaRix.Utils.Extensions;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using IFileService = Torrovio.Shared.IFileService;

namespace Torrovio.Autopilot.Design.Services;

/// <inheritdoc cref="IApplicationFinderService"/>
/// <summary>
/// Implements the <see cref="IApplicationFinderService"/> interface to find applications or their install paths.
/// </summary>
[Service(typeof(IApplicationFinderService), ServiceType.Transient)]
public class ApplicationFinderService : IApplicationFinderService
{
    /// <summary>
    /// All five dependencies are only stored here; no lookup paths are computed and no cache is
    /// built until the first search.
    /// </summary>
    public ApplicationFinderService(IFuzzyMatchService fuzzyMatchService,
        ILogger logger,
        IDirectoryService directoryService,
        IFileService fileService,
        IShortcutService shortcutService)
    {
        mFuzzyMatchService = fuzzyMatchService;
        mLogger = logger;
        mDirectoryService = directoryService;
        mFileService = fileService;
        mShortcutService = shortcutService;
    }

    /// <inheritdoc cref="IApplicationFinderService.FindApplication"/>

    public ApplicationCandidate FindApplication(string userProvidedName)
    {
        // Null, empty or whitespace names throw before any lookup. The trimmed, unquoted form is
        // what gets matched and what is echoed back in UserProvidedName.
        ArgumentException.ThrowIfNullOrWhiteSpace(userProvidedName);
        userProvidedName = userProvidedName.TrimAndRemoveQuotes();

        // A name that is itself an existing file with an .exe extension, compared
        // case-insensitively, is taken as exact without consulting the cache. An existing .bat or
        // .cmd path falls through to the cache search instead.
        var couldBeExecutablePath = mFileService.FileExists(userProvidedName) &&
                                    string.Equals(mFileService.GetFileExtension(userProvidedName),
                                        EXE_EXTENSION, StringComparison.OrdinalIgnoreCase);
        if (couldBeExecutablePath)
        {
            return new ApplicationCandidate
            {
                UserProvidedName = userProvidedName,
                ExecutablePath = userProvidedName,
                WorkingDirectory = mFileService.GetDirectoryName(userProvidedName),
                Confidence = FuzzyMatchConfidence.Exact
            };
        }

        // Captured before FindInCache runs, because FindInCache builds the cache when it is null;
        // true here means the search below works on a freshly built cache.
        var firstAttempt = mShortcutCache is null;
        var result = FindInCache(userProvidedName);
        // A cached hit is only trusted if its target still exists on disk, so a program recorded
        // in an older cache whose file is gone is not returned.
        if (result.Confidence > FuzzyMatchConfidence.None &&
            mFileService.FileExists(result.ExecutablePath))
            return result;

        // Only a cache built by an earlier call can be stale, so it is rebuilt once and searched
        // again. On the first attempt the cache was just built, and a second build would find the
        // same entries.
        if (!firstAttempt)
        {
            BuildShortcutCache();
            result = FindInCache(userProvidedName);
        }

        // Whatever the retry produced, a candidate without an existing target is reported as no
        // match. Any fuzzy path, directory or arguments that pointed to a missing file are
        // dropped.
        if (string.IsNullOrWhiteSpace(result.ExecutablePath) ||
            !mFileService.FileExists(result.ExecutablePath))
        {
            return new ApplicationCandidate
                {
                    UserProvidedName = userProvidedName,
                    Confidence = FuzzyMatchConfidence.None
                };
        }

        return result;
    }

    /// <inheritdoc cref="IApplicationFinderService.FindChromeBookmark"/>
    public string? FindChromeBookmark(string fuzzyName, out string? bookmarkName,
        out FuzzyMatchConfidence confidence)
    {
        // Validates the name, then hands over to the shared bookmark search with the
        // CHROME_BOOKMARKS relative path.
        ArgumentException.ThrowIfNullOrWhiteSpace(fuzzyName);
        return FindBookmark(CHROME_BOOKMARKS, fuzzyName, out bookmarkName, out confidence);
    }

    /// <inheritdoc cref="IApplicationFinderService.FindEdgeBookmark"/>
    public string? FindEdgeBookmark(string fuzzyName, out string? bookmarkName, out FuzzyMatchConfidence confidence)
    {
        // Same flow as the other bookmark lookup, only reading the file at the EDGE_BOOKMARKS
        // relative path.
        ArgumentException.ThrowIfNullOrWhiteSpace(fuzzyName);
        return FindBookmark(EDGE_BOOKMARKS, fuzzyName, out bookmarkName, out confidence);
    }

    /// <summary>
    /// Generalizes the logic for finding bookmarks in Chrome and Edge browsers.
    /// </summary>
    /// <param name="bookmarkPath"> Path to the Chrome or Edge bookmarks file.</param>
    /// <param name="fuzzyName">The user-provided name by which an application should be found, with fuzzy matching to handle possible errors.</param>
    /// <param name="bookmarkName">Name of the retrieved browser bookmark.</param>
    /// <param name="confidence"><see cref="FuzzyMatchConfidence"/> indicating how good the match is.</param>
    /// <returns> The URL for the found application. </returns>
    private string? FindBookmark(string bookmarkPath, string fuzzyName, out string? bookmarkName,
        out FuzzyMatchConfidence confidence)
    {
        // Starts null so that a search over an empty or unreadable file leaves the outputs at null
        // and None.
        bookmarkName = null;
        var bookmarkNameToUrl = CreateBookmarkDictionary(bookmarkPath);
        string? bestUrl = null;
        var bestConfidence = FuzzyMatchConfidence.None;

        foreach (var pair in bookmarkNameToUrl)
        {
            // A case-insensitive exact name wins immediately and stops the scan, even if an
            // earlier bookmark already had a fuzzy match.
            if (fuzzyName.Equals(pair.Key, StringComparison.InvariantCultureIgnoreCase))
            {
                mLogger.LogDebug<ApplicationFinderService>(StudioLoggerConsts.AI,
                    $"Fuzzy matched '{fuzzyName}' to '{pair.Key}' with {FuzzyMatchConfidence.Exact} confidence.");
                confidence = FuzzyMatchConfidence.Exact;
                bookmarkName = pair.Key;
                return pair.Value;
            }

            // The first fuzzy hit is always taken; later hits replace it only with strictly higher
            // confidence. Among equal confidences the earliest bookmark in dictionary order stays,
            // so a weak hit followed by two equally strong hits keeps the first strong one.
            if (mFuzzyMatchService.IsFuzzyMatch(pair.Key, fuzzyName, out var currentConfidence) &&
                (bestUrl == null || currentConfidence > bestConfidence))
            {
                bookmarkName = pair.Key;
                bestUrl = pair.Value;
                bestConfidence = currentConfidence;
            }
        }

        if (bestUrl != null)
        {
            mLogger.LogDebug<ApplicationFinderService>(StudioLoggerConsts.AI,
                $"Fuzzy matched '{fuzzyName}' to '{bookmarkName}' with {bestConfidence} confidence.");
        }

        // When nothing matched, confidence is None and the method returns null. bookmarkName is
        // then null too, since it is only written together with bestUrl.
        confidence = bestConfidence;
        return bestUrl;
    }


    /// <summary>
    /// Returns a dictionary of bookmark names to their URLs.
    /// </summary>
    /// <param name="bookmarkPath"> Path to the Chrome or Edge bookmarks file.</param>
    /// <returns>A dictionary of bookmark names to their URLs.</returns>
    private Dictionary<string, string> CreateBookmarkDictionary(string bookmarkPath)
    {
        // Always returns this dictionary. It is empty when the file is absent or lacks a roots
        // object, and may be partly filled when parsing fails midway.
        Dictionary<string, string> bookmarkNameToUrl = [];

        // The relative bookmark path is appended to the local application data folder, and any
        // environment variables left in the combined string are then expanded.
        var fullPath =
            Environment.ExpandEnvironmentVariables(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), bookmarkPath));

        if (!mFileService.FileExists(fullPath))
            return bookmarkNameToUrl;

        // Read, JSON and property errors are logged and swallowed, so callers see fewer or no
        // bookmarks instead of an exception.
        try
        {
            var json = mFileService.ReadAllText(fullPath);
            using var jsonDocument = JsonDocument.Parse(json);

            if (!jsonDocument.RootElement.TryGetProperty(BOOKMARK_ROOTS_PROPERTY, out JsonElement roots))
                return bookmarkNameToUrl;

            // Each property of the roots object is a top-level folder. Only those with a children
            // array are walked, and all of them feed one dictionary.
            foreach (var root in roots.EnumerateObject())
            {
                if (root.Value.TryGetProperty(BOOKMARK_CHILDREN_PROPERTY, out JsonElement children))
                    ParseBookmarks(children, bookmarkNameToUrl);
            }
        }
        catch (Exception ex)
        {
            mLogger.LogError<ApplicationFinderService>(StudioLoggerConsts.AUTOPILOT, ex,
                "Error reading bookmarks file: " + fullPath);
        }

        return bookmarkNameToUrl;
    }

    /// <summary>
    /// Walks a children array depth-first, adding every node whose type is url and recursing into
    /// any other node that has its own children. The dictionary uses default, case-sensitive keys,
    /// so a later bookmark with the same name replaces an earlier one, while names differing only
    /// in case both stay.
    /// </summary>
    private void ParseBookmarks(JsonElement children, Dictionary<string, string> bookmarkNameToUrl)
    {
        foreach (var child in children.EnumerateArray())
        {
            // The type value is compared against the url constant, which doubles as the marker for
            // bookmark entries.
            if (child.TryGetProperty(BOOKMARK_TYPE_PROPERTY, out var type) &&
                type.GetString() == BOOKMARK_URL_PROPERTY)
            {
                // GetProperty throws when a url node lacks a name or url. That aborts the whole
                // parse, and the exception is caught and logged by CreateBookmarkDictionary.
                var name = child.GetProperty(BOOKMARK_NAME_PROPERTY).GetString();
                var url = child.GetProperty(BOOKMARK_URL_PROPERTY).GetString();
                // Entries with a null or empty name or URL are skipped.
                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(url))
                    bookmarkNameToUrl[name] = url;
            }
            else if (child.TryGetProperty(BOOKMARK_CHILDREN_PROPERTY, out var nestedChildren))
            {
                ParseBookmarks(nestedChildren, bookmarkNameToUrl);
            }
        }
    }

    /// <summary>
    /// Builds the five search roots on first use and returns the same list instance on every later
    /// call.
    /// </summary>
    private List<string> GetLookupPaths()
    {
        if (mLookupPaths == null)
        {
            mLookupPaths =
            [
                Environment.GetFolderPath(Environment.SpecialFolder.Programs), // Current user's Start Menu.
                Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), // All users' Start Menu.
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), // Current user's Desktop.
                Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), // All users' Desktop.
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), TASKBAR_PATH) // Taskbar
            ];
        }

        return mLookupPaths;
    }

    /// <summary>
    /// Searches the cache for the best candidate, building the cache first if it does not exist
    /// yet. An exact, case-insensitive match of the name against a target's file name (with or
    /// without extension) or its full path returns at once. Otherwise six fuzzy comparisons per
    /// entry are scored, and the single highest score across all entries wins. The result carries
    /// None and empty strings when nothing scored.
    /// </summary>
    private ApplicationCandidate FindInCache(string userProvidedName)
    {
        string? path = null;
        string? dir = null;
        string? args = null;
        var bestConfidence = FuzzyMatchConfidence.None;

        // Starts below any score, so the first comparison with confidence above None is always
        // accepted, whatever its score.
        int bestScore = -1;
        if (mShortcutCache == null)
        {
            BuildShortcutCache();
        }

        string bestMatchedName = null;
        // Exact matches depend on enumeration order: the first entry whose target matches is
        // returned, even if a later entry would match too.
        foreach (var pair in mShortcutCache!)
        {
            string? foundName = Path.GetFileNameWithoutExtension(pair.Value.TargetPath);
            string? fileName = Path.GetFileName(pair.Value.TargetPath);
            if (userProvidedName.Equals(foundName, StringComparison.OrdinalIgnoreCase) ||
                userProvidedName.Equals(fileName, StringComparison.OrdinalIgnoreCase) ||
                userProvidedName.Equals(pair.Value.TargetPath, StringComparison.OrdinalIgnoreCase))
            {
                mLogger.LogDebug<ApplicationFinderService>(StudioLoggerConsts.AI,
                    $"Fuzzy matched '{userProvidedName}' to '{foundName}' with {FuzzyMatchConfidence.Exact} confidence.");
                return new ApplicationCandidate
                {
                    UserProvidedName = userProvidedName,
                    ExecutablePath = pair.Value.TargetPath,
                    WorkingDirectory = pair.Value.WorkingDirectory,
                    Arguments = pair.Value.Arguments ?? string.Empty,
                    Confidence = FuzzyMatchConfidence.Exact
                };
            }

            // Compares the shortcut's own name, the target's name and the target's file name, each
            // against both the whole input and its last path segment. For example, for input
            // C:\Apps\notepad the last segment is notepad, so a shortcut named Notepad.lnk can
            // still match.
            string? foundShortcutName = Path.GetFileNameWithoutExtension(pair.Key);
            string? providedName = Path.GetFileName(userProvidedName);
            List<(string FoundName, string Provided)> comparisons =
            [
                (foundShortcutName, userProvidedName),
                (foundShortcutName, providedName),
                (foundName, userProvidedName),
                (foundName, providedName),
                (fileName, userProvidedName),
                (fileName, providedName)
            ];
            foreach (var (candidateName, providedTokenName) in comparisons)
            {
                FuzzyMatchConfidence currentConfidence =
                    mFuzzyMatchService.GetFuzzyMatchConfidence(candidateName, providedTokenName,
                        out int currentScore);
                // Only a strictly higher score replaces the current best, so ties keep the earlier
                // comparison. The stored confidence comes from the top-scoring comparison, not
                // from the highest confidence seen.
                if (currentConfidence > FuzzyMatchConfidence.None && currentScore > bestScore)
                {
                    path = pair.Value.TargetPath;
                    dir = pair.Value.WorkingDirectory;
                    args = pair.Value.Arguments;
                    bestConfidence = currentConfidence;
                    bestScore = currentScore;
                    bestMatchedName = candidateName;
                }
            }
        }

        if (!string.IsNullOrEmpty(bestMatchedName))
        {
            mLogger.LogDebug<ApplicationFinderService>(StudioLoggerConsts.AI,
                $"Fuzzy matched '{userProvidedName}' to '{bestMatchedName}' with {bestConfidence} confidence.");
        }

        return new ApplicationCandidate
        {
            UserProvidedName = userProvidedName,
            ExecutablePath = path ?? string.Empty,
            WorkingDirectory = dir ?? string.Empty,
            Arguments = args ?? string.Empty,
            Confidence = bestConfidence
        };
    }

    /// <summary>
    /// Replaces the cache with a new case-insensitive dictionary, then fills it from every lookup
    /// folder and finally from the registry App Paths key. Failures on single files or registry
    /// entries are logged and skipped, so one bad item does not stop the rest.
    /// </summary>
    private void BuildShortcutCache()
    {
        mShortcutCache = new Dictionary<string, ShortcutInfo>(StringComparer.OrdinalIgnoreCase);

        var additionalFileRegex =
            new Regex("\\.(exe|bat|cmd)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        foreach (var path in GetLookupPaths())
        {
            // The folder listing is read once and filtered twice, once for shortcuts and once for
            // runnable files.
            var allFiles = mDirectoryService.GetFiles(path, recursive: true);

            var shortcuts = allFiles.Where(f => f.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase));
            foreach (var shortcut in shortcuts)
            {
                try
                {
                    var shortcutData = mShortcutService.GetShortcut(shortcut);
                    // Shortcuts that yield no data or no non-blank target are left out, so every
                    // shortcut entry in the cache has a TargetPath.
                    if (shortcutData?.TargetPath == null || string.IsNullOrWhiteSpace(shortcutData.TargetPath))
                        continue;
                    // Shortcuts are keyed by their full path, so identical names in different
                    // folders are kept apart.
                    mShortcutCache[shortcut] = shortcutData;
                }
                catch (Exception ex)
                {
                    mLogger.LogError<ApplicationFinderService>(StudioLoggerConsts.AUTOPILOT, ex,
                        "Error reading shortcut file '" + shortcut + "'.");
                }
            }

            // .exe, .bat and .cmd files are wrapped as in-memory shortcuts whose working directory
            // is their own folder.
            var additionalFiles = allFiles.Where(f => additionalFileRegex.IsMatch(f));
            foreach (var additionalFile in additionalFiles)
            {
                try
                {
                    var fileData = mShortcutService.GetInMemoryShortcut(additionalFile, Path.GetDirectoryName(additionalFile));
                    // These entries are keyed by bare file name. A file with the same name found
                    // later, in this or a later lookup folder, replaces the earlier one.
                    mShortcutCache[Path.GetFileName(additionalFile)] = fileData;
                }
                catch (Exception ex)
                {
                    mLogger.LogError<ApplicationFinderService>(StudioLoggerConsts.AUTOPILOT, ex,
                        "Error reading data for '" + additionalFile + "'.");
                }
            }
        }

        // Registry entries are only added after all folders are scanned. If the App Paths key
        // cannot be opened, the cache keeps the folder entries alone.
        var subKeys = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(APP_PATHS_KEY);
        if (subKeys == null)
        {
            return;
        }

        try
        {
            foreach (var subKeyName in subKeys.GetSubKeyNames())
            {
                // A subkey whose name is already a cache key, such as an .exe file name added by
                // the folder pass, is skipped so the existing entry stays.
                if (mShortcutCache.Keys.Any(k => string.Equals(k, subKeyName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                using var subKey = subKeys.OpenSubKey(subKeyName);
                if (subKey == null)
                {
                    continue;
                }

                // The key's default value holds the path. Quotes are stripped, and only existing
                // .exe paths not already targeted by another entry are cached.
                var path = subKey.GetValue(null) as string;
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }

                path = path.RemoveQuotes();
                if (!path.EndsWith(EXE_EXTENSION, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                if (mShortcutCache.Values.Any(s => string.Equals(s.TargetPath, path, StringComparison.InvariantCultureIgnoreCase)))
                {
                    continue;
                }

                if (!mFileService.FileExists(path))
                {
                    continue;
                }

                try
                {
                    var appPathData = mShortcutService.GetInMemoryShortcut(path, Path.GetDirectoryName(path));
                    // Stored under the subkey name, with the executable's folder as its working
                    // directory.
                    mShortcutCache[subKeyName] = appPathData;
                }
                catch (Exception ex)
                {
                    mLogger.LogError<ApplicationFinderService>(StudioLoggerConsts.AUTOPILOT, ex,
                        "Error reading data for '" + path + "'.");
                }
            }
        }
        finally
        {
            // Disposes the App Paths key even when enumeration throws; each subkey is disposed by
            // its using declaration.
            subKeys.Dispose();
        }
    }

    private readonly IFuzzyMatchService mFuzzyMatchService;
    private readonly ILogger mLogger;
    private readonly IDirectoryService mDirectoryService;
    private readonly IFileService mFileService;
    private readonly IShortcutService mShortcutService;
    /// <summary>
    /// Filled once by GetLookupPaths and never changed afterwards.
    /// </summary>
    private List<string>? mLookupPaths;
    /// <summary>
    /// Null until the first search; afterwards each BuildShortcutCache call replaces it as a whole,
    /// and FindInCache reads it.
    /// </summary>
    private Dictionary<string, ShortcutInfo>? mShortcutCache;

    /// <summary>
    /// Relative paths; CreateBookmarkDictionary prefixes them with the local application data
    /// folder.
    /// </summary>
    private const string CHROME_BOOKMARKS = "Google\\Chrome\\User Data\\Default\\Bookmarks";
    private const string EDGE_BOOKMARKS = "Microsoft\\Edge\\User Data\\Default\\Bookmarks";
    /// <summary>
    /// Names of the JSON properties read from the bookmarks file; the url name is also the type
    /// value that marks a bookmark entry.
    /// </summary>
    private const string BOOKMARK_URL_PROPERTY = "url";
    private const string BOOKMARK_CHILDREN_PROPERTY = "children";
    private const string BOOKMARK_ROOTS_PROPERTY = "roots";
    private const string BOOKMARK_TYPE_PROPERTY = "type";
    private const string BOOKMARK_NAME_PROPERTY = "name";
    /// <summary>
    /// Relative to the roaming application data folder.
    /// </summary>
    private const string TASKBAR_PATH = "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar";
    /// <summary>
    /// Opened under the local machine registry hive.
    /// </summary>
    private const string APP_PATHS_KEY = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths";
    private const string EXE_EXTENSION = ".exe";
}
