/*
 * Finds the file a user means for a given executable. GetFileFromArguments splits a command-line
 * string into tokens and returns the first one that names an existing file. GetBestFileCandidates
 * returns the cleaned input itself when that path exists. Otherwise it walks the working
 * directory, the executable's directory, the desktop and the documents folder recursively, scoring
 * every file first by exact name, then by extension or by whether the executable can open it, and
 * finally by fuzzy confidence and ratio. It returns every file tied at the best score, along with
 * that confidence.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Autopilot.Design.Services;

[Service(typeof(IApplicationFileFinderService), ServiceType.SingletonSupportingReset)]
public class ApplicationFileFinderService(IFileService fileService, IFuzzyMatchService fuzzyMatchService, IExecutableFileMatchService executableFileMatchService) : IApplicationFileFinderService
{
    /// <summary>
    /// Each match puts its text in the "value" group: a double-quoted run is captured without its
    /// quotes, otherwise a run of non-whitespace is taken. For example, "C:\My Files\a.txt" -v
    /// yields C:\My Files\a.txt and -v.
    /// </summary>
    private static readonly Regex mArgumentTokenizer = new Regex("(?:\"(?<value>[^\"]+)\")|(?<value>\\S+)", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private readonly IFileService mFileService = fileService;
    private readonly IFuzzyMatchService mFuzzyMatchService = fuzzyMatchService;
    private readonly IExecutableFileMatchService mExecutableFileMatchService = executableFileMatchService;

    public string? GetFileFromArguments(string? arguments)
    {
        if (string.IsNullOrWhiteSpace(arguments))
        {
            return null;
        }

        // Tokens are tried left to right, and the first existing file wins even when later tokens
        // also exist.
        foreach (Match match in mArgumentTokenizer.Matches(arguments))
        {
            string argumentValue = match.Groups["value"].Value.Trim();
            if (string.IsNullOrWhiteSpace(argumentValue))
            {
                continue;
            }

            if (mFileService.FileExists(argumentValue))
            {
                return argumentValue;
            }
        }

        return null;
    }

    public IReadOnlyList<string> GetBestFileCandidates(string fileInput, string executablePath, string? workingDirectory, out FuzzyMatchConfidence bestConfidence)
    {
        // Only executablePath is validated by throwing; a blank fileInput yields an empty result
        // with confidence None instead.
        ArgumentException.ThrowIfNullOrWhiteSpace(executablePath);

        string cleanInput = fileInput.TrimAndRemoveQuotes();
        if (string.IsNullOrWhiteSpace(cleanInput))
        {
            bestConfidence = FuzzyMatchConfidence.None;
            return [];
        }

        // When the cleaned input is already an existing path, it is the single Exact candidate and
        // no directory is searched.
        if (mFileService.FileExists(cleanInput))
        {
            bestConfidence = FuzzyMatchConfidence.Exact;
            return [cleanInput];
        }

        return GetBestFileCandidatesInternal(cleanInput, executablePath, workingDirectory, out bestConfidence);
    }

    private IReadOnlyList<string> GetBestFileCandidatesInternal(string fileInput, string executablePath, string? workingDirectory, out FuzzyMatchConfidence bestConfidence)
    {
        FileMatchCriteria matchCriteria = CreateMatchCriteria(fileInput, executablePath);

        IEnumerable<string> candidateDirectories = GetCandidateDirectories(executablePath, workingDirectory);
        List<string> bestCandidates = [];
        bestConfidence = FuzzyMatchConfidence.None;
        // Starts below the ratio of 0 that an exact name match reports, so the first accepted file
        // always becomes the current best.
        int bestFuzzyRatio = -1;

        foreach (string directory in candidateDirectories)
        {
            foreach (string filePath in GetFilesRecursively(directory))
            {
                FuzzyMatchConfidence match = GetFileMatchConfidence(matchCriteria, filePath, out int fuzzyRatio);
                if (match == FuzzyMatchConfidence.None)
                {
                    continue;
                }

                // A strictly better file replaces the whole list, an exact tie is appended, and
                // anything worse is ignored. For example, files at the same confidence with ratios
                // 80 then 90 leave only the 90 file, while an Exact name match displaces every
                // fuzzy one.
                if (IsBetterFuzzyMatch(match, fuzzyRatio, bestConfidence, bestFuzzyRatio))
                {
                    bestCandidates.Clear();
                    bestCandidates.Add(filePath);
                    bestConfidence = match;
                    bestFuzzyRatio = fuzzyRatio;
                }
                else if (match == bestConfidence && fuzzyRatio == bestFuzzyRatio)
                {
                    bestCandidates.Add(filePath);
                }
            }
        }

        return bestCandidates;
    }

    private FuzzyMatchConfidence GetFileMatchConfidence(FileMatchCriteria matchCriteria, string filePath, out int fuzzyRatio)
    {
        fuzzyRatio = 0;

        // An exact name match, ignoring case, short-circuits with Exact and ratio 0 before any
        // extension or executable check runs.
        string currentFileName = mFileService.GetFileName(filePath);

        if (matchCriteria.FileName.Equals(currentFileName, StringComparison.OrdinalIgnoreCase))
        {
            return FuzzyMatchConfidence.Exact;
        }

        // If the input had an extension, only files with that same extension are scored; without
        // one, the executable-match service decides which files are eligible.
        if (!string.IsNullOrWhiteSpace(matchCriteria.Extension))
        {
            string currentFileExtension = mFileService.GetFileExtension(currentFileName);
            if (!matchCriteria.Extension.Equals(currentFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                return FuzzyMatchConfidence.None;
            }
        }
        else
        {
            if (!mExecutableFileMatchService.CanExecutableOpenFile(matchCriteria.ExecutablePath, filePath))
            {
                return FuzzyMatchConfidence.None;
            }
        }

        // Only files that passed the filter reach the fuzzy scorer, which also supplies the ratio
        // used for tie-breaking.
        return mFuzzyMatchService.GetFuzzyMatchConfidence(currentFileName, matchCriteria.FileName, out fuzzyRatio);
    }

    private bool IsBetterFuzzyMatch(
        FuzzyMatchConfidence candidateConfidence,
        int candidateRatio,
        FuzzyMatchConfidence currentBestConfidence,
        int currentBestRatio
    )
    {
        // At equal confidence the candidate must have a strictly higher ratio; an equal ratio
        // returns false so the caller treats it as a tie.
        if (candidateConfidence == currentBestConfidence)
        {
            return candidateRatio > currentBestRatio;
        }

        // Different confidences are compared by the enum's underlying order.
        return candidateConfidence > currentBestConfidence;
    }

    private IReadOnlyList<string> GetCandidateDirectories(string executablePath, string? workingDirectory)
    {
        List<string> candidateDirectories = [];

        // Skips blank entries, such as the empty string GetFolderPath returns for a missing
        // special folder, and entries already added when compared without regard to case.
        void AddDirectory(string? directory)
        {
            if (string.IsNullOrWhiteSpace(directory))
            {
                return;
            }

            if (candidateDirectories.FindIndex((d) => string.Equals(d, directory, StringComparison.OrdinalIgnoreCase)) >= 0)
            {
                return;
            }

            candidateDirectories.Add(directory);
        }

        // The order of addition sets the search order and therefore the order of tied candidates
        // in the result.
        AddDirectory(workingDirectory);
        AddDirectory(mFileService.GetDirectoryName(executablePath));
        AddDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        AddDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

        // Nested directories are dropped so that no file is enumerated twice. For example, with
        // C:\Data\Proj and C:\Data both listed, only C:\Data is kept, because its recursive walk
        // already covers Proj.
        return RemoveDirectoriesAlreadyCovered(candidateDirectories);
    }

    private static List<string> RemoveDirectoriesAlreadyCovered(List<string> directories)
    {
        List<string> filteredDirectories = [];
        foreach (string directory in directories)
        {
            bool isCovered = false;
            foreach (string otherDirectory in directories)
            {
                if (IsSubdirectoryOf(directory, otherDirectory))
                {
                    isCovered = true;
                    break;
                }
            }
            if (!isCovered)
            {
                filteredDirectories.Add(directory);
            }
        }
        return filteredDirectories;
    }

    private static bool IsSubdirectoryOf(string childPath, string parentPath)
    {
        string normalizedChild = Path.TrimEndingDirectorySeparator(childPath);
        string normalizedParent = Path.TrimEndingDirectorySeparator(parentPath);

        // A path is not its own subdirectory, so an entry never removes itself from the list.
        if (string.Equals(normalizedChild, normalizedParent, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Appending the separator stops a sibling that shares a prefix, such as C:\Data2, from
        // counting as inside C:\Data.
        return normalizedChild.StartsWith($"{normalizedParent}{Path.DirectorySeparatorChar}", StringComparison.OrdinalIgnoreCase);
    }

    private IEnumerable<string> GetFilesRecursively(string directory)
    {
        // IgnoreInaccessible skips folders that cannot be read instead of throwing partway
        // through. The returned sequence is lazy, so files are discovered only as the caller
        // iterates.
        EnumerationOptions enumerationOptions = new()
        {
            IgnoreInaccessible = true,
            RecurseSubdirectories = true,
        };

        return Directory.EnumerateFiles(directory, "*", enumerationOptions);
    }

    /// <summary>
    /// The name and extension are taken from the input, which may be a bare name or a full path.
    /// </summary>
    private FileMatchCriteria CreateMatchCriteria(string fileInput, string executablePath)
    {
        string fileName = mFileService.GetFileName(fileInput);
        string extension = mFileService.GetFileExtension(fileInput);

        return new(fileName, extension, executablePath);
    }

    private sealed record FileMatchCriteria(string FileName, string Extension, string ExecutablePath);
}
