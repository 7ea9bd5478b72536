/*
 * Reads a legacy solution file to list its non-C# projects, find one project by name, resolve a
 * project's ProjectReference entries to projects in the same solution, and collect legacy assembly
 * names. Project listing uses the MvsSln Sln reader, while assembly names come from a regular
 * expression over the raw solution text, so the two can count different sets of projects.
 * GetProjectFile and GetProjectReferences build on GetProjectFiles, so each lookup parses the
 * solution again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using net.r_eg.MvsSln;
using net.r_eg.MvsSln.Core;
using Torrovio.Tools.Services;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using System.Text.RegularExpressions;

namespace Torrovio.LegacyUpgrade.Shared.Services;

[Service(typeof(ILegacySolutionParser), ServiceType.Singleton)]
public class LegacySolutionParser : ILegacySolutionParser
{
    private const string PROJECT_REFERENCE_NODE = "ProjectReference";
    private const string INCLUDE_ATTRIBUTE = "Include";
    private const string PROJECT_EXTENSION = ".osproj";

    private readonly IConsoleLogger mConsoleLogger;
    private readonly IPersistenceService mPersistenceService;

    public LegacySolutionParser(IConsoleLogger consoleLogger, IPersistenceService persistenceService)
    {
        mConsoleLogger = consoleLogger;
        mPersistenceService = persistenceService;
    }

    public string GetProjectFile(string solutionFile, string projectName)
    {
        if (string.IsNullOrWhiteSpace(solutionFile))
        {
            throw new ArgumentNullException(nameof(solutionFile));
        }

        if (string.IsNullOrWhiteSpace(projectName))
        {
            throw new ArgumentNullException(nameof(projectName));
        }

        // Compares file names without extension and ignores case, so "marketing" finds
        // ...\Marketing.osproj. With no match the result is null; with duplicates the first in
        // solution order wins.
        var match =
            (from file in GetProjectFiles(solutionFile)
             where Path.GetFileNameWithoutExtension(file).Equals(projectName, StringComparison.OrdinalIgnoreCase)
             select file).FirstOrDefault();

        return match;
    }

    public IEnumerable<string> GetProjectFiles(string solutionFile)
    {
        if (string.IsNullOrEmpty(solutionFile))
        {
            throw new ArgumentNullException(nameof(solutionFile));
        }

        // The using declaration disposes the reader when the method returns, after the paths have
        // been copied into projectPaths.
        using var slnFile = new Sln(solutionFile, SlnItems.Env);

        if (slnFile.Result?.ProjectItems == null)
        {
            return [];
        }

        var projectPaths = new List<string>();

        foreach (var projectItem in slnFile.Result.ProjectItems)
        {
            // Only .csproj entries are excluded; every other project type in the solution, not
            // just .osproj, is returned.
            if (projectItem.fullPath.EndsWith(".csproj", StringComparison.OrdinalIgnoreCase))
            {
                mConsoleLogger.LogInformation<LegacySolutionParser>(Constants.UPGRADE_CATEGORY, $"  Found CSharp project - {projectItem.fullPath}, skipping it.");
            }
            else
            {
                projectPaths.Add(projectItem.fullPath);
            }
        }

        return projectPaths;
    }

    public IEnumerable<string> GetProjectReferences(string solutionFile, string projectFile)
    {
        if (string.IsNullOrWhiteSpace(solutionFile))
        {
            throw new ArgumentNullException(nameof(solutionFile));
        }

        if (string.IsNullOrWhiteSpace(projectFile))
        {
            throw new ArgumentNullException(nameof(projectFile));
        }

        var projectFileContent = mPersistenceService.Load(projectFile);
        var document = new XDocument().Parse(projectFileContent);

        // Deferred query: each ProjectReference Include path is reduced to its file name and
        // looked up among the solution's projects. References to projects outside the solution
        // resolve to null and are dropped. Because GetProjectFile runs for each reference during
        // enumeration, the solution is parsed again for every reference.
        var nodes =
            document?.Descendants()
                .Select(node => node.Name.LocalName.Equals(PROJECT_REFERENCE_NODE, StringComparison.OrdinalIgnoreCase) && node.Attribute(INCLUDE_ATTRIBUTE) != null
                    ? GetProjectFile(solutionFile, Path.GetFileNameWithoutExtension(node.Attribute(INCLUDE_ATTRIBUTE)?.Value))
                    : null)
                .Where(path => !string.IsNullOrWhiteSpace(path));

        return nodes;
    }

    /// <summary>
    /// Get a list of legacy project assembly names (e.g., Marketing.Upgrade, Marketing.Forms.Upgrade, etc.) for old projects included in given solution.
    /// </summary>
    /// <param name="solutionFile"></param>
    /// <returns></returns>
    public List<string> GetLegacyProjectAssemblyNames(string solutionFile)
    {
        if (string.IsNullOrEmpty(solutionFile))
        {
            throw new ArgumentNullException(nameof(solutionFile));
        }

        var legacyAssemblyNames = new List<string>();

        MatchCollection matches;
        try
        {
            string solutionFileContent = mPersistenceService.Load(solutionFile);
            // Group 1 captures the quoted path after a comma, minus the .osproj suffix; for ,
            // "Forms\Forms.osproj" it is Forms\Forms.
            matches = Regex.Matches(solutionFileContent, @",[\n\r\s]*""(.+)\.osproj""", RegexOptions.IgnoreCase);
        }
        catch (Exception e)
        {
            mConsoleLogger.LogError<LegacySolutionParser>(Constants.UPGRADE_CATEGORY, e, $"  Error parsing project file path from solution file '{solutionFile}'.");
            // If the solution cannot be loaded, the error is logged and an empty list is returned
            // instead of an exception.
            return legacyAssemblyNames;
        }

        foreach (Match match in matches)
        {
            try
            {
                var solutionDir = Path.GetDirectoryName(solutionFile);
                // The captured path is rebuilt relative to the solution's folder; if it is already
                // rooted, Path.Combine returns it unchanged.
                var path = Path.Combine(solutionDir, match.Groups[1].Value + PROJECT_EXTENSION);
                var projectContent = mPersistenceService.Load(path);
                var projectXml = new XDocument().Parse(projectContent);
                var assemblyNameElement =
                    projectXml.Root.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_NAME_NODE);

                if (assemblyNameElement != null)
                {
                    legacyAssemblyNames.Add(assemblyNameElement.Value);
                }
            }
            catch (Exception e)
            {
                // A project that cannot be loaded or parsed is logged and skipped while the
                // remaining matches still run. A project with no AssemblyName element is skipped
                // without logging.
                mConsoleLogger.LogError<LegacySolutionParser>(Constants.UPGRADE_CATEGORY, e, $"  Error parsing AssemblyName from project file: {match.Value.Trim(',', ' ')}");
            }
        }

        mConsoleLogger.LogInformation<LegacySolutionParser>(Constants.UPGRADE_CATEGORY, $"  Found {legacyAssemblyNames.Count} legacy project assembly reference(s) in solution file '{solutionFile}'.");

        return legacyAssemblyNames;
    }
}
